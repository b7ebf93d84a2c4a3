/*
 * Puts the viewer into a shared virtual room while an album is open. Every five seconds it posts
 * the user's watching status. The reply's room seats become remote avatars placed around the
 * viewer, and P2PManager opens peer connections to those users. Local avatar packets leave through
 * SendPacketData, either to peers or, while recording, into an in-memory stream that is saved per
 * media item to the app cache. Start must run before Update and the callbacks, because it creates
 * the avatar dictionary and the P2PManager they use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Evmeria.Tordelin.Api;
using Evmeria.Tordelin.Models;
using BestHTTP;
using Newtonsoft.Json;
using Oculus.Avatar;
using Oculus.Platform;
using Oculus.Platform.Models;
using UnityEngine;

public class AlbumRoomManager : MonoBehaviour
{
    /// <summary>
    /// Raised only after SetRoomSettings accepts new settings.
    /// </summary>
    public static event System.Action OnRoomSettingsChanged;
    /// <summary>
    /// Settings are replaced only when they name a room management strategy; null or strategy-less
    /// settings are ignored without raising the event, so the previous settings stay in effect.
    /// </summary>
    public static void SetRoomSettings(VirtualRoomSettings s)
    {
        if (s != null && !string.IsNullOrEmpty(s.roomManagementStrategy))
        {
            roomSettings = s;
            if (AlbumRoomManager.OnRoomSettingsChanged != null) AlbumRoomManager.OnRoomSettingsChanged();
        }
    }

    /// <summary>
    /// An album has a room only when its id is listed in the current settings; the default list is
    /// empty, so every album returns false until SetRoomSettings supplies ids.
    /// </summary>
    public static bool IsVirtualRoomEnabled(AlbumDataEntry album)
    {
        if (roomSettings == null)
            return false;

        var enabled = roomSettings.virtualRoomEnabledObjectIds.Contains(album.id);
        return enabled;
    }

    private PhotoShpereBase Photoshpere;
    private Fader uiFader;
    public TipUI tip;
    /// <summary>
    /// Off the Oculus platform the component disables itself, so Unity never runs its Start or
    /// Update.
    /// </summary>
    void Awake()
    {
        if (!VRSDKManager.IsOculusPlatform) this.enabled = false;
    }

    AlbumDataEntry _album;
    MediaDataEntry _media;

    /// <summary>
    /// Minimum gap in seconds between status posts in StateUpdate.
    /// </summary>
    private static float Status_Post_Interval = 5f;
    /// <summary>
    /// Defaults allow three members and enable no album; being static, they are shared by every
    /// instance.
    /// </summary>
    private static VirtualRoomSettings roomSettings = new VirtualRoomSettings {
        virtualRoomMaxMembers = 3,
        virtualRoomEnabledObjectIds = new List<string>()
    };

    /// <summary>
    /// Null or false means the current album has no room and StateUpdate returns at once; true
    /// enables the periodic status posts.
    /// </summary>
    bool? ConfirmSocialFeature = null;

    // Use this for initialization
    void Start()
    {
        // Expects a PhotoShpereBase and a TourPlayer on the same object and a Fader on the info
        // canvas; missing ones fail here or on first use.
        Photoshpere = GetComponent<PhotoShpereBase>();
        Photoshpere.OnAlbumChanged += OnAlbumChanged;
        Photoshpere.OnMediaChanged += OnMediaChanged;
        uiFader = Photoshpere.InfoCanvasRef.GetComponent<Fader>();
        Photoshpere.InfoCanvasRef.OnCanvasWillShown += OnUIWillShown;

        avatarDict = new Dictionary<ulong, OvrAvatar>();

        // The manager rebinds its platform callbacks whenever StateUpdate later pushes a changed
        // EnableVoip value.
        _p2pManager = new P2PManager(EnableVoip);
        _p2pManager.OnReceiveAvatarData += OnReceiveAvatarData;

        // Every packet the local avatar records is serialized and routed through SendPacketData;
        // LocalAvatar.RecordPackets switches capture on and off.
        LocalAvatar.PacketRecorded += OnLocalAvatarPacketRecorded;

        // disable avatar base
        LocalAvatar.Capabilities &= ~ovrAvatarCapabilities.Base;

        _tourPlayer = GetComponent<TourPlayer>();
    }

    private bool HideAvatar = false;
    private void OnUIWillShown()
    {

    }

    /// <summary>
    /// Applies HideAvatar to every remote avatar; Update calls it once the info canvas has faded
    /// out.
    /// </summary>
    private void UpdateAvatarVisibilty()
    {
        foreach (var entry in avatarDict)
        {
            var avatar = entry.Value;
            avatar.gameObject.SetActive(!this.HideAvatar);
        }
    }

    /// <summary>
    /// The native size is read first so the buffer matches the packet exactly before it is copied
    /// out.
    /// </summary>
    void OnLocalAvatarPacketRecorded(object sender, OvrAvatar.PacketEventArgs args)
    {
        uint size = CAPI.ovrAvatarPacket_GetSize(args.Packet.ovrNativePacket);
        byte[] data = new byte[size];
        CAPI.ovrAvatarPacket_Write(args.Packet.ovrNativePacket, size, data);
        SendPacketData(data);
    }

    private float lastCheckTime = 0;

    MemoryStream RecoredStream;
    BinaryWriter Writer;
    int PacketSequence = 0;
    byte RECORD_PACKET_FORMAT;

    /// <summary>
    /// While recording, packets go only to the local stream and peers receive nothing.
    /// </summary>
    void SendPacketData(byte[] data)
    {
        if (Recording)
        {
            WriteAvatarPacket(data);
        }
        else
        {
            this._p2pManager.SendAvatarPacket(data);
        }
    }

    /// <summary>
    /// Packets are dropped while avatars are hidden or when no avatar exists for the sender yet;
    /// otherwise they are queued on that avatar's remote driver with their sequence number.
    /// </summary>
    void OnReceiveAvatarData(ulong senderId, int seq, byte[] data)
    {
        if (this.HideAvatar) return;
        var remotePacket = CAPI.ovrAvatarPacket_Read((uint)data.Length, data);
        OvrAvatar avatar;
        if (avatarDict.TryGetValue(senderId, out avatar))
        {
            (avatar.Driver as OvrAvatarRemoteDriver).QueuePacket(seq, new OvrAvatarPacket { ovrNativePacket = remotePacket });
        }
    }

    /// <summary>
    /// The album is stored before the login check, so status replies are compared against it even
    /// when the reset below is skipped.
    /// </summary>
    void OnAlbumChanged(AlbumDataEntry album)
    {
        TordelinPlugin.LogDebug("OnAlbumChanged");
        _album = album;

        if (!LoginManager.isLogin)
        {
            return;
        }
        var gala_userid = LoginManager.MainUser.id;
        var oculus_id = LoginManager.OculusID();

        // clean
        var avatars = avatarDict.Values.ToList();
        // A copy of the values is iterated because the dictionary is cleared next; StateUpdate
        // recreates avatars from the next room status.
        foreach (var avatar in avatars)
        {
            Destroy(avatar.gameObject);
        }
        avatarDict.Clear();

        // Leaving an album stops recording and capture, closes all peers and reports the browsing
        // state; the reply is ignored.
        if (album == null)
        {
            if (Recording) StopRecordAvatar();
            LocalAvatar.RecordPackets = false;

            // Zeroing the timer lets the next album post on its first StateUpdate instead of
            // waiting a full interval.
            lastCheckTime = 0;

            _p2pManager.DisconnectAll();

            // user not watch any album
            ConfirmSocialFeature = null;
            ApiCentral.SendUserStatusUpdateRequest(gala_userid, oculus_id.ToString(),
                VrAppUserState.Browsing_Feed, null, null, delegate(HTTPRequest req, HTTPResponse resp, VirtualRoomStatus status)
                {
                 });
        }
        else
        {
            // Capture starts for any album, but SendAvatarPacket sends nothing until StateUpdate
            // has connected peers.
            LocalAvatar.RecordPackets = true;
            if (IsVirtualRoomEnabled(album))
            {
                ConfirmSocialFeature = true;
            }
            else
            {
                ConfirmSocialFeature = null;
            }
        }
    }

    /// <summary>
    /// Recording is stopped before _media changes, so the saved file is named after the media that
    /// was playing.
    /// </summary>
    void OnMediaChanged(MediaDataEntry media)
    {
        if (Recording) StopRecordAvatar();
        _media = media;
    }

    /// <summary>
    /// Remote avatars keyed by Oculus user id; added by avatarForOculusId, removed by
    /// CleanLeavedUsers or an album change.
    /// </summary>
    Dictionary<ulong, OvrAvatar> avatarDict;
    public GameObject AvatarPrefab;
    public OvrAvatar LocalAvatar;
    bool EnableVoip = false;
    P2PManager _p2pManager;
    /// <summary>
    /// While true, local packets go to RecoredStream instead of peers.
    /// </summary>
    public bool Recording = false;
    List<OvrAvatar> testAvatars;
    TourPlayer _tourPlayer;

    /// <summary>
    /// Returns the existing avatar or instantiates one from AvatarPrefab, which must carry
    /// OvrAvatar and AvatarNameLabel. Voice playback is attached only when EnableVoip is set at
    /// creation, so later toggles leave existing avatars unchanged.
    /// </summary>
    OvrAvatar avatarForOculusId(ulong oid)
    {
        OvrAvatar avatar = null;
        if (!avatarDict.TryGetValue(oid, out avatar))
        {
            var go = Instantiate(AvatarPrefab, Vector3.zero, Quaternion.identity);
            avatar = go.GetComponent<OvrAvatar>();
            avatar.CombineMeshes = true;

            avatar.oculusUserID = oid;
            var label = go.GetComponent<AvatarNameLabel>();
            label.SetOculusId(oid);

            VoipAudioSourceHiLevel voip = null;
            if (EnableVoip)
            {
                voip = go.AddComponent<VoipAudioSourceHiLevel>();
                voip.senderID = oid;
                voip.audioSource.spatialize = true;
            }

            // hide avatar base unless enabled for debugging.
            bool EnableAvatarBase = false;
            // The avatar base stays visible only in debug mode with the debug flag on.
            if (DebugManager.isDebugMode)
                EnableAvatarBase = DebugManager.EnableAvatarBase;
            
            if (!EnableAvatarBase)
                avatar.Capabilities &= ~ovrAvatarCapabilities.Base;

            TordelinPlugin.LogDebug("add avatar for " + oid);
            avatarDict.Add(oid, avatar);
        }

        if(avatar == null)
        {
            TordelinPlugin.LogWarn("null avatar for " + oid);
        }

        return avatar;
    }

    /// <summary>
    /// Slots 0–3 form a 2 by 2 square with 2 m spacing, 1.7 m below the origin, then rotated −45°
    /// about Y; other slots stay at the origin. Example: slot 3 (2, −1.7, 2) rotates to about (0,
    /// −1.7, 2.83), slot 1 to (1.41, −1.7, 1.41).
    /// </summary>
    Vector3 positionForSlot(int slot)
    {
        var offset = Vector3.zero;
        var btmY = -1.7f;
        var dis = 2.0f;
        switch (slot)
        {
            case 0: // left-top
                offset = new Vector3(0, btmY, 0);
                break;
            case 1: // right-top
                offset = new Vector3(dis, btmY, 0);
                break;
            case 2: // left-bottom
                offset = new Vector3(0, btmY, dis);
                break;
            case 3: // right-bottom
                offset = new Vector3(dis, btmY, dis);
                break;
        }
        offset = Quaternion.Euler(0, -45, 0) * offset;
        return offset;
    }

    /// <summary>
    /// Places the remote slot relative to the viewer's slot. Example: mySlot 0 and remoteSlot 3
    /// give (0, −1.7, 2.83). A mySlot of −1, for an unseated user, falls through the switch to the
    /// origin.
    /// </summary>
    public Vector3 positionForSlot(int remoteSlot, int mySlot)
    {
        var remote = positionForSlot(remoteSlot);
        var my = positionForSlot(mySlot);
        // Only the horizontal offset is subtracted, so remote avatars keep the 1.7 m drop below
        // the origin.
        my.y = 0;
        return remote - my;
    }

    /// <summary>
    /// Ids are collected first because the dictionary can't change while its keys are enumerated.
    /// They are compared as decimal strings with the status's online platform ids.
    /// </summary>
    void CleanLeavedUsers(VirtualRoomStatus state)
    {
        var idsToRemove = new List<ulong>();
        foreach (var oid in avatarDict.Keys)
        {
            var oidStr = oid.ToString();
            if (!state.onlineUsersPlatformIds.Contains(oidStr))
            {
                idsToRemove.Add(oid);
                TordelinPlugin.LogDebug("mark remove leaved user: " + oid);
            }
        }

        foreach (var oid in idsToRemove)
        {
            OvrAvatar avatar;
            avatarDict.TryGetValue(oid, out avatar);
            avatarDict.Remove(oid);
            Destroy(avatar.gameObject);
        }
    }

    /// <summary>
    /// Runs every frame but posts at most once per Status_Post_Interval, and only for albums with
    /// the room feature. The reply rebuilds the room: departed users are removed, seated users get
    /// avatars placed relative to the viewer's seat, and peer connections are reconciled.
    /// </summary>
    void StateUpdate(AlbumDataEntry album)
    {
        if (!ConfirmSocialFeature.HasValue || ConfirmSocialFeature.Value == false)
        {
            return;
        }

        var now = Time.realtimeSinceStartup;
        if (now - lastCheckTime < Status_Post_Interval)
            return;
        // The timer resets before the request, so a slow or failed request does not trigger
        // repeated posts.
        lastCheckTime = Time.realtimeSinceStartup;

        var gala_userid = LoginManager.MainUser.id;
        var oculus_id = LoginManager.OculusID();
        // Posting waits until both ids are known; the next try comes one interval later.
        if (gala_userid == null || oculus_id == 0)
            return;

        var mediaId = _media != null ? _media.id : null;

        ApiCentral.SendUserStatusUpdateRequest(gala_userid, oculus_id.ToString(),
            VrAppUserState.Watching_Album, album.id, mediaId, delegate (HTTPRequest req, HTTPResponse resp, VirtualRoomStatus status)
            {
                // A reply can arrive after an album switch; comparing with the album captured at
                // request time drops such stale replies.
                if (_album != album)
                {
                    // reponse for older album
                    return;
                }

                if (status == null)
                    return;

                TordelinPlugin.LogDebug("virtual room:" + status);
                TordelinPlugin.LogDebug("rooms: " + status.Rooms);
                TordelinPlugin.LogDebug("users: " + status.Users);
                if (!status.IsInRoom)
                {
                    return;
                }

                CleanLeavedUsers(status);

                var room = status.Room;
                var mySeatId = room.SeatIdForUser(gala_userid);
                // The viewer's slot is their seat's index in room.seatIds, and this order decides
                // every avatar's position.
                var mySlotIdx = room.seatIds.IndexOf(mySeatId);

                var remoteIds = new List<ulong>();

                // create avatars
                var idx = 0;
                // idx counts every seat, empty or not, so each user's position follows their seat
                // index.
                foreach (var seatId in room.seatIds)
                {
                    string user_id = null;
                    room.seats.TryGetValue(seatId, out user_id);
                    // Seats whose user id is empty or shorter than 16 characters are treated as
                    // vacant.
                    if (!string.IsNullOrEmpty(user_id) && user_id.Length >= 16)
                    {
                        var state = status.Users[user_id];
                        // The viewer's own seat gets no avatar and no peer connection.
                        if (!state.userId.Equals(gala_userid))
                        {
                            var avatar = avatarForOculusId(state.OculusId);
                            avatar.transform.localPosition = positionForSlot(idx, mySlotIdx);
                            avatar.gameObject.SetActive(!HideAvatar);

                            remoteIds.Add(state.OculusId);
                        }
                    }
                    idx++;
                }
                // The VoIP flag is pushed before connecting so new peers use the current setting;
                // ConnectTo also closes peers no longer seated.
                _p2pManager.EnableVoip = EnableVoip;
                _p2pManager.ConnectTo(remoteIds);
            });
    }

    // Update is called once per frame
    void Update()
    {
        // In debug mode the VoIP flag follows the debug setting; it reaches the P2PManager on the
        // next status reply.
        if(DebugManager.isDebugMode)
        {
            EnableVoip = DebugManager.EnableVOIP;
        }

        // Incoming packets are drained every frame, whether or not an album is open.
        _p2pManager.Update();
        if (_album != null)
        {
            StateUpdate(_album);
        }

        // Hidden avatars reappear once the info canvas is fully faded out and not fading in.
        if (uiFader.FadeState != Fader.eFadeState.FADE_IN && uiFader.FadeAlpha <= 0 && HideAvatar)
        {
            this.HideAvatar = false;
            UpdateAvatarVisibilty();
        }
    }

    /// <summary>
    /// Builds placeholder avatars for every slot except mySlotIdx, all with user id 0 and labelled
    /// by slot index, placed as StateUpdate places real users. They are not added to avatarDict.
    /// </summary>
    public List<OvrAvatar> test_create_avatars(int mySlotIdx, int numUsers = 4)
    {
        var avatars = new List<OvrAvatar>();
        var userIds = new List<ulong>();
        for (int i = 0; i < numUsers; i++)
        {
            userIds.Add(0);
        }

        var idx = 0;
        foreach (var user_id in userIds)
        {
            if (mySlotIdx != idx)
            {
                var go = Instantiate(AvatarPrefab, Vector3.zero, Quaternion.identity);
                var avatar = go.GetComponent<OvrAvatar>();
                avatar.CombineMeshes = true;
                avatar.oculusUserID = user_id;
                var label = go.GetComponent<AvatarNameLabel>();
                label.SetText("TestUser" + idx);
                avatar.transform.localPosition = positionForSlot(idx, mySlotIdx);
                avatar.Capabilities &= ~ovrAvatarCapabilities.Base;

                avatars.Add(avatar);
            }
            idx++;
        }

        return avatars;
    }

    private void clean_test_avatar()
    {
        // Repeated calls do nothing because the list is cleared after destroying.
        if (testAvatars == null) return;
        foreach (var avatar in testAvatars)
        {
            Destroy(avatar.gameObject);
        }
        testAvatars = null;
    }

    public void TapRecordingButton(LabeledStateButton b)
    {
        RecordOrStop();
    }
    void RecordOrStop()
    {
        if (Recording)
        {
            StopRecordAvatar();
        }
        else
        {
            StartRecordAvatar();
        }
    }

    /// <summary>
    /// Stops tour playback, adds placeholders around slot 3 and opens a fresh stream whose first
    /// byte is the record format; packets then arrive through SendPacketData.
    /// </summary>
    public void StartRecordAvatar()
    {
        if (Recording) return;

        _tourPlayer.StopPlay();

        Recording = true;
        testAvatars = test_create_avatars(3, 4);
        RecoredStream = new MemoryStream();
        Writer = new BinaryWriter(RecoredStream);
        Writer.Write(RECORD_PACKET_FORMAT);
        LocalAvatar.RecordPackets = true;
    }
    /// <summary>
    /// Capture is switched off before saving, so no packet reaches the stream that SaveRecordData
    /// releases.
    /// </summary>
    public void StopRecordAvatar()
    {
        if (!Recording) return;

        Recording = false;
        LocalAvatar.RecordPackets = false;

        SaveRecordData();

        clean_test_avatar();
    }

    /// <summary>
    /// One file per media id in the app cache; with no media the name has no id part, so such
    /// recordings share one file.
    /// </summary>
    private string RecordedDataPath()
    {
        var mid = string.Empty;
        if (_media != null)
        {
            mid = _media.id;
        }

        return Path.Combine(TordelinPluginBase.AppCachePath, "avatar_recorded_" + mid + ".bin");
    }
    /// <summary>
    /// An existing file is deleted first, so each recording replaces the last one for that media.
    /// The whole stream, format byte included, is copied out, then dropped along with its writer.
    /// </summary>
    void SaveRecordData()
    {
        var path = RecordedDataPath();
        if (File.Exists(path))
        {
            File.Delete(path);
        }
        using (var fs = new FileStream(path, FileMode.OpenOrCreate))
        {
            RecoredStream.Seek(0, SeekOrigin.Begin);
            RecoredStream.WriteTo(fs);
            fs.Flush();

            TordelinPlugin.LogDebug("memory avatar data size: " + RecoredStream.Length);
            TordelinPlugin.LogDebug("write avatar data size: " + fs.Length);
        }

        RecoredStream = null;
        Writer = null;
    }

    /// <summary>
    /// Each record holds a sequence number, the payload length as a 32-bit int, then the payload.
    /// Once Writer is null, writes are ignored.
    /// </summary>
    void WriteAvatarPacket(byte[] data)
    {
        if (Writer == null) return;
        Writer.Write(PacketSequence++);
        Writer.Write(data.Length);
        Writer.Write(data);
    }
}
