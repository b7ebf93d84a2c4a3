// Stand-in for the Oculus Avatar SDK (OvrAvatar, its remote driver, Oculus.Avatar.CAPI packets): avatars draw nothing; a packet is real bytes (duration, head position) that round-trip through Write/Read.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Oculus.Avatar;

namespace Oculus.Avatar
{
	[Flags] public enum ovrAvatarCapabilities { Base = 1, All = 7 }

	public static class CAPI
	{
		static readonly Dictionary<IntPtr, byte[]> packets = new Dictionary<IntPtr, byte[]>();
		static long last;
		internal static IntPtr Make(byte[] b) { lock (packets) { var p = new IntPtr(++last); packets[p] = b; return p; } }
		internal static byte[] Bytes(IntPtr p) { lock (packets) { byte[] b; return packets.TryGetValue(p, out b) ? b : new byte[0]; } }
		internal static void Free(IntPtr p) { lock (packets) packets.Remove(p); }
		// A packet's first 4 bytes hold its duration in seconds.
		internal static float Duration(IntPtr p) { var b = Bytes(p); return b.Length >= 4 ? BitConverter.ToSingle(b, 0) : 0; }
		public static uint ovrAvatarPacket_GetSize(IntPtr packet) { return (uint)Bytes(packet).Length; }
		public static void ovrAvatarPacket_Write(IntPtr packet, uint size, byte[] buffer) { var b = Bytes(packet); Array.Copy(b, buffer, Math.Min(b.Length, (int)size)); }
		public static IntPtr ovrAvatarPacket_Read(uint size, byte[] buffer) { var b = new byte[size]; Array.Copy(buffer, b, size); return Make(b); }
	}
}

public class OvrAvatarPacket { public IntPtr ovrNativePacket; }

public class OvrAvatar : MonoBehaviour
{
	public static bool blendOVROverlay;
	public ulong oculusUserID;
	public bool RecordPackets, CombineMeshes;
	public ovrAvatarCapabilities Capabilities = ovrAvatarCapabilities.All;
	public UnityEvent AssetsDoneLoading = new UnityEvent();
	public class PacketEventArgs : EventArgs
	{
		public readonly OvrAvatarPacket Packet;
		public PacketEventArgs(OvrAvatarPacket p) { Packet = p; }
	}
	public event EventHandler<PacketEventArgs> PacketRecorded;
	// The avatar's driver component; a remote driver is added when it has none.
	public OvrAvatarRemoteDriver Driver { get { var d = GetComponent<OvrAvatarRemoteDriver>(); return d != null ? d : gameObject.AddComponent<OvrAvatarRemoteDriver>(); } }
	float since;

	void Start() { AssetsDoneLoading.Invoke(); }

	// While recording, every 1/30 s: one packet of duration and the head (main camera) position.
	void Update()
	{
		if (!RecordPackets) { since = 0; return; }
		if ((since += Time.deltaTime) < 1f / 30) return;
		var cam = Camera.main;
		var head = cam != null ? cam.transform : transform;
		Vector3 p = head.position;
		var f = new float[] { since, p.x, p.y, p.z };
		var b = new byte[f.Length * 4];
		Buffer.BlockCopy(f, 0, b, 0, b.Length);
		since = 0;
		var packet = new OvrAvatarPacket { ovrNativePacket = CAPI.Make(b) };
		if (PacketRecorded != null) PacketRecorded(this, new PacketEventArgs(packet));
		CAPI.Free(packet.ovrNativePacket);
	}
}

// Plays queued packets in sequence, each for its duration, keeping the last head position.
public class OvrAvatarRemoteDriver : MonoBehaviour
{
	public int CurrentSequence = -1;
	public Vector3 HeadPosition { get; private set; }
	readonly Queue<IntPtr> queue = new Queue<IntPtr>();
	float wait;

	public void QueuePacket(int sequence, OvrAvatarPacket packet)
	{
		if (sequence <= CurrentSequence) { CAPI.Free(packet.ovrNativePacket); return; }
		CurrentSequence = sequence;
		queue.Enqueue(packet.ovrNativePacket);
	}

	void Update()
	{
		wait -= Time.deltaTime;
		while (wait <= 0 && queue.Count > 0)
		{
			var p = queue.Dequeue();
			var b = CAPI.Bytes(p);
			if (b.Length >= 16)
			{
				var f = new float[4];
				Buffer.BlockCopy(b, 0, f, 0, 16);
				HeadPosition = new Vector3(f[1], f[2], f[3]);
			}
			float d = CAPI.Duration(p);
			wait += d > 0 ? Math.Min(d, 1f) : 0;
			CAPI.Free(p);
		}
		if (queue.Count == 0 && wait < 0) wait = 0;
	}

	void OnDestroy() { while (queue.Count > 0) CAPI.Free(queue.Dequeue()); }
}
