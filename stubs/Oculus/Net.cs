// Stand-in for Oculus.Platform Net and Voip: peer-to-peer between users inside this process (a registry keyed by user id); events go through Callback.RunCallbacks().
using System.Collections.Generic;
using Oculus.Platform.Models;

namespace Oculus.Platform
{
	// One kind of link (data or voice) between in-process users; a peer that never acts stays "connecting".
	class Channel
	{
		class Side
		{
			public Message<NetworkingPeer>.Callback request, state;
			public readonly Dictionary<ulong, bool> links = new Dictionary<ulong, bool>(); // peer -> connected (false: asked, not yet accepted)
			public readonly Queue<Packet> inbox = new Queue<Packet>();
		}
		readonly Dictionary<ulong, Side> sides = new Dictionary<ulong, Side>();
		Side Of(ulong id) { Side s; if (!sides.TryGetValue(id, out s)) sides[id] = s = new Side(); return s; }
		static ulong Me { get { return Core.CurrentUserID; } }

		void Fire(ulong owner, bool isRequest, ulong peer, PeerConnectionState st)
		{
			Callback.Post(owner, () => {
				var s = Of(owner);
				var cb = isRequest ? s.request : s.state;
				if (cb != null) cb(new Message<NetworkingPeer>(new NetworkingPeer(peer, st)));
			});
		}
		public void SetRequest(Message<NetworkingPeer>.Callback cb) { Of(Me).request = cb; }
		public void SetState(Message<NetworkingPeer>.Callback cb) { Of(Me).state = cb; }
		public void Connect(ulong to)
		{
			var me = Me;
			if (Of(me).links.ContainsKey(to)) return;
			Of(me).links[to] = false;
			Fire(to, true, me, PeerConnectionState.Unknown);
		}
		public void Accept(ulong from)
		{
			var me = Me;
			bool c;
			if (!Of(from).links.TryGetValue(me, out c) || c) return;
			Of(from).links[me] = Of(me).links[from] = true;
			Fire(from, false, me, PeerConnectionState.Connected);
			Fire(me, false, from, PeerConnectionState.Connected);
		}
		public void Close(ulong peer)
		{
			var me = Me;
			bool a = Of(me).links.Remove(peer), b = Of(peer).links.Remove(me);
			if (!a && !b) return;
			Fire(me, false, peer, PeerConnectionState.Closed);
			Fire(peer, false, me, PeerConnectionState.Closed);
		}
		public bool Send(ulong to, byte[] bytes)
		{
			bool c;
			if (!Of(Me).links.TryGetValue(to, out c) || !c) return false;
			Of(to).inbox.Enqueue(new Packet(Me, (byte[])bytes.Clone()));
			return true;
		}
		public Packet Read() { var q = Of(Me).inbox; return q.Count > 0 ? q.Dequeue() : null; }
	}

	public static class Net
	{
		static readonly Channel ch = new Channel();
		public static void SetPeerConnectRequestCallback(Message<NetworkingPeer>.Callback cb) { ch.SetRequest(cb); }
		public static void SetConnectionStateChangedCallback(Message<NetworkingPeer>.Callback cb) { ch.SetState(cb); }
		public static void Connect(ulong peerId) { ch.Connect(peerId); }
		public static void Accept(ulong peerId) { ch.Accept(peerId); }
		public static void Close(ulong peerId) { ch.Close(peerId); }
		/// <summary>
		/// The send policy is ignored. Every packet is kept and read in send order, so an
		/// unreliable send never drops a packet as it can on the Oculus platform.
		/// </summary>
		public static bool SendPacket(ulong peerId, byte[] bytes, SendPolicy policy) { return ch.Send(peerId, bytes); }
		public static Packet ReadPacket() { return ch.Read(); }
	}

	// Voice links only: no audio is captured or played.
	public static class Voip
	{
		static readonly Channel ch = new Channel();
		public static void SetVoipConnectRequestCallback(Message<NetworkingPeer>.Callback cb) { ch.SetRequest(cb); }
		public static void SetVoipStateChangeCallback(Message<NetworkingPeer>.Callback cb) { ch.SetState(cb); }
		public static void Start(ulong peerId) { ch.Connect(peerId); }
		public static void Accept(ulong peerId) { ch.Accept(peerId); }
		public static void Stop(ulong peerId) { ch.Close(peerId); }
	}
}
