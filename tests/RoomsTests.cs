using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Evmeria.Tordelin.Api;
using Evmeria.Tordelin.Models;
using Oculus.Platform;
using UnityEngine;
using Xunit;

public class RoomsTests : SceneTest
{
	static readonly ulong Me = Core.CurrentUserID;
	readonly StringWriter log = new StringWriter();
	AlbumRoomManager Room => Sphere.GetComponent<AlbumRoomManager>();
	static OvrAvatar[] Avatars(string label) => UnityEngine.Object.FindObjectsOfType<OvrAvatar>().Where(a => a.GetComponent<TextMesh>()?.text == label).ToArray();
	string Current => (Sphere.Explorer.CurrentItem() as MediaDataEntry)?.id;

	// Another headset: registers with the server, posts its own status and peers with the app through its own P2PManager.
	class Other
	{
		public readonly ulong Id;
		public P2PManager P2P;
		public readonly List<byte[]> Got = new List<byte[]>();
		ServiceUserAuth auth;
		public Other(ulong id)
		{
			Id = id;
			As(() => P2P = new P2PManager { EnableVoip = true }); // as the app: data callbacks first, then voice
			P2P.OnReceiveAvatarData += (s, seq, d) => Got.Add(d);
			var reg = Call<RegistrationResult>(cb => ApiCentral.SendOculusRegisterRequest(id.ToString(), new Dictionary<string, string> { { "oculus_id", "user" + id } }, cb)).result;
			auth = new ServiceUserAuth(reg.user.id, reg.securityHash);
		}
		public void As(Action a) { var me = Core.CurrentUserID; Core.CurrentUserID = Id; try { a(); } finally { Core.CurrentUserID = me; } }
		public void Post(VrAppUserState state, string album)
		{
			var me = ApiCentral.ServiceUser;
			ApiCentral.ServiceUser = auth;
			VirtualRoomStatus got = null;
			ApiCentral.SendUserStatusUpdateRequest(auth.UserId, Id.ToString(), state, album, null, (q, r, s) => got = s);
			ApiCentral.ServiceUser = me;
			Assert.True(Until(() => got != null));
			if (state == VrAppUserState.Watching_Album) As(() => P2P.ConnectTo(new List<ulong> { Me }));
		}
		// One frame of this headset: read one packet, send one head packet.
		public void Frame() => As(() => { P2P.Update(); P2P.SendAvatarPacket(BitConverter.GetBytes(1f / 30).Concat(new byte[28]).ToArray()); });
	}

	public RoomsTests() { StandIn.Log = log; }
	static bool Until(Func<bool> done, int frames = 1500) => RunUntil(done, frames);
	static bool Run(Other o, Func<bool> done, int frames = 1500) => RunUntil(() => { o.Frame(); return done(); }, frames);

	// Debug mode (and voice) on from an earlier run's settings.
	void StartDebug(bool voip) => Start(() => { StandIn.SetDataFolder(Data); PlayerPrefs.SetInt("DEBUG", 1); PlayerPrefs.SetInt("DEBUG_VOIP_ENABLE", voip ? 1 : 0); });

	// The app signed in (the steps after the refused entitlement), with room settings from the server.
	void StartSignedIn(bool voip = false)
	{
		if (voip) StartDebug(true); else Start();
		Assert.True(Until(() => AlbumRoomManager.IsVirtualRoomEnabled(new AlbumDataEntry { id = "a1" })));
		LoginManager.AutoRegisterWithOculusId(Me.ToString(), "me", "", "proof", null);
		Assert.True(Until(() => LoginManager.OculusID() == Me));
	}

	public override void Dispose() { LoginManager.Logout(); base.Dispose(); }

	[Fact]
	public void WatchedRoomAlbumSeatsOtherUserWithNamedAvatarAndPacketsAndVoiceFlow()
	{
		StartSignedIn(true);
		var other = new Other(Me + 1000);
		other.Post(VrAppUserState.Watching_Album, "a4");
		Sphere.ShowAlbumWithId("a4");

		Assert.True(Run(other, () => Avatars("user" + other.Id).Length == 1));
		var avatar = Avatars("user" + other.Id)[0];
		Assert.Equal(other.Id, avatar.oculusUserID);
		Assert.Equal(other.Id, avatar.GetComponent<VoipAudioSourceHiLevel>().senderID);
		var driver = (OvrAvatarRemoteDriver)avatar.Driver;
		Assert.True(Run(other, () => other.Got.Count > 3 && driver.CurrentSequence > 3));
		Assert.Contains("VOIP: peer " + Me + " is in state Connected", log.ToString());
		// Packets that queued meanwhile are all read in one update.
		Host.Frames(10);
		int before = other.Got.Count;
		other.As(() => other.P2P.Update());
		Assert.True(other.Got.Count - before > 1);

		// An album without rooms posts no status of the app's own.
		Sphere.ShowAlbumWithId("a3");
		Assert.True(Until(() => Current == "m31"));
		int at = log.ToString().Length;
		Run(other, () => false, 400);
		Assert.DoesNotContain("virtual room:", log.ToString().Substring(at));
	}

	// The other user has the lower id, so it connects to the app: the app accepts only users seated with it.
	[Fact]
	public void DroppedPeerRejoinsAndLeavingUserIsDisconnected()
	{
		StartSignedIn();
		var other = new Other(Me - 1000);
		Action connect = () => other.As(() => { other.P2P.ConnectTo(new List<ulong> { Me }); Net.Connect(Me); });
		other.Post(VrAppUserState.Watching_Album, "a1");
		new Other(Me + 2000).Post(VrAppUserState.Watching_Album, "a1"); // a third user who stays
		Sphere.ShowAlbumWithId("a1");
		Assert.True(Run(other, () => Avatars("user" + other.Id).Length == 1));
		connect();
		Assert.True(Run(other, () => other.Got.Count > 0));

		// Its link drops and it connects again while still seated: the app's state callback must not throw.
		other.As(() => Net.Close(Me));
		Host.Frames(5);
		connect();
		int got = other.Got.Count;
		Assert.True(Run(other, () => other.Got.Count > got + 3));
		Assert.DoesNotContain(StandIn.Exceptions, e => e is KeyNotFoundException);

		// It leaves the album: the app closes the link, sends no more and refuses its late request.
		other.Post(VrAppUserState.Browsing_Feed, null);
		Assert.True(Run(other, () => Avatars("user" + other.Id).Length == 0));
		Run(other, () => false, 10);
		got = other.Got.Count;
		Run(other, () => false, 30);
		Assert.Equal(got, other.Got.Count);
		connect();
		Run(other, () => false, 10);
		Assert.Contains("Reject connection request from " + other.Id, log.ToString());
	}

	[Fact]
	public void TourIsSavedUnderItsMediaAndPlaysBackOnTheTourist()
	{
		Start();
		Sphere.ShowAlbumWithId("a3");
		Assert.True(Until(() => Current == "m31"));
		var head = (Camera.main != null ? Camera.main.transform : Room.LocalAvatar.transform);
		head.position = new Vector3(1, 2, 3);
		Room.TapRecordingButton(null);
		Host.Frames(20);
		Sphere.JumpToMediaId("m32", 0);
		Assert.True(Until(() => Current == "m32"));
		Assert.False(Room.Recording);
		Assert.True(new FileInfo(Cached("avatar_recorded_m31.bin")).Length > 100);
		Assert.False(File.Exists(Cached("avatar_recorded_m32.bin")));

		Sphere.JumpToMediaId("m31", 0);
		Assert.True(Until(() => Current == "m31"));
		var player = Sphere.GetComponent<TourPlayer>();
		player.TapPlayButton(null);
		Assert.True(player.Playing);
		var tourist = Avatars("Tourist").Single();
		Assert.True(Until(() => ((OvrAvatarRemoteDriver)tourist.Driver).HeadPosition == head.position, 60));
	}

	[Fact]
	public void PortalPerHotspotIsEditedWithDiscOpenAndJumpsOnTap()
	{
		StartDebug(false);
		Assert.True(Until(() => GameObject.Find("SceneCanvas/MainContent/PageView/Cell2/text")?.GetComponent<UnityEngine.UI.Text>().text == "Old Town Tour"));
		Host.Command("tap SceneCanvas/MainContent/PageView/Cell2");
		var walk = Sphere.GetComponent<WalkAround>();
		Assert.True(Until(() => walk.portals.Count == 1 && walk.portals[0].hotspot.destPanoId == "m32"));
		const string arrow = "tap PhotoSphere/Portal(Clone)/Arrow";
		// Disc closed: the tap jumps to the target media, turned to the target yaw.
		Host.Command(arrow);
		// Yaw 180 turns the sphere by 0, not by the 180 of a first view.
		Assert.True(Until(() => Current == "m32" && Math.Abs(Sphere.transform.localRotation.eulerAngles.y - 180) > 179));
		Assert.True(Until(() => walk.portals.Count == 1 && walk.portals[0].hotspot.destPanoId == "m33"));
		var portal = walk.portals[0];

		// Disc open: a tap selects the portal; the Portal panel's Depth cell (stick) and Yaw cell (dpad, not the pano's Prev) move it.
		Host.Command("button PrimaryThumbstick");
		Host.Command(arrow);
		Assert.Same(portal, PortalDebugPanel.EditingPortal);
		Host.Command("button One");
		OVRInput.SetAxis(OVRInput.Axis2D.PrimaryThumbstick, new Vector2(1, 0));
		Host.Frames(10);
		OVRInput.SetAxis(OVRInput.Axis2D.PrimaryThumbstick, Vector2.zero);
		Assert.True(portal.hotspot.srcDepth > 3.5f);
		Assert.Equal(portal.hotspot.srcDepth, portal.transform.parent.localPosition.magnitude, 3);
		Host.Command("button DpadDown");
		Host.Command("button DpadDown");
		Host.Command("button DpadRight");
		Host.Frames(30);
		Assert.Equal(120.1f, portal.hotspot.srcYaw, 3);
		Assert.Equal("m32", Current);
		Assert.Same(portal, PortalDebugPanel.EditingPortal);
		// A touch let go while another cell was selected is not held on once the Yaw cell is back.
		OVRInput.SetAxis(OVRInput.Axis2D.PrimaryTouchpad, new Vector2(0.5f, 0));
		OVRInput.SetDown(OVRInput.Touch.PrimaryTouchpad);
		Host.Frames(2);
		Host.Command("button DpadDown");
		OVRInput.SetUp(OVRInput.Touch.PrimaryTouchpad);
		OVRInput.SetAxis(OVRInput.Axis2D.PrimaryTouchpad, Vector2.zero);
		Host.Frames(2);
		Host.Command("button DpadUp");
		Host.Frames(30);
		Assert.Equal(120.1f, portal.hotspot.srcYaw, 3);

		Host.Command("button PrimaryThumbstick");
		Host.Command(arrow);
		Assert.True(Until(() => Current == "m33"));
	}
}
