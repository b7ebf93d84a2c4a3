/*
 * Keeps Oculus Platform peer connections matching a list of user ids and carries avatar packets
 * over them. ConnectTo reconciles the peers. Only the side with the larger id dials, and the other
 * waits for a request, which it accepts only from listed ids. Update must be called regularly to
 * drain received packets, which are unwrapped and raised through OnReceiveAvatarData.
 * SendAvatarPacket wraps data and sends it to every known peer. EnableVoip picks whether
 * networking or voice callbacks are registered.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Oculus.Platform;
using Oculus.Platform.Models;
using UnityEngine;


public class P2PPeer
{
    public UInt64 ID;
    public PeerConnectionState State;
}

public class P2PManager
{
    /// <summary>
    /// First byte of every packet; ReceivePacket drops packets starting with any other byte.
    /// </summary>
    static readonly byte PACKET_FORMAT = 1;
    /// <summary>
    /// Ids allowed to connect, replaced on each ConnectTo and checked by the request callbacks.
    /// </summary>
    List<UInt64> remoteIds = new List<UInt64>();
    /// <summary>
    /// peers and IdToPeer hold the same peers; every add or remove updates both.
    /// </summary>
    List<P2PPeer> peers = new List<P2PPeer>();

    Dictionary<ulong, P2PPeer> IdToPeer = new Dictionary<ulong, P2PPeer>();

    public delegate void ReceiveAvatarDataCallback(UInt64 senderId, int seq, byte[] data);
    public event ReceiveAvatarDataCallback OnReceiveAvatarData;

    bool _enableVoip;
    /// <summary>
    /// Changing the value rebinds callbacks; setting the same value does nothing.
    /// </summary>
    public bool EnableVoip
    {
        get { return _enableVoip; }
        set {
            if (_enableVoip != value)
            {
                _enableVoip = value;
                SetupCallbacks();
            }
        }
    }

    public P2PManager(bool voip = false)
    {
        _enableVoip = voip;
        SetupCallbacks();
    }

    /// <summary>
    /// Registers only one pair: with VoIP on, voice callbacks; otherwise the networking request and
    /// state callbacks.
    /// </summary>
    void SetupCallbacks()
    {

        if(EnableVoip)
        {
            Oculus.Platform.Voip.SetVoipConnectRequestCallback(VoipConnectRequestCallback);
            Oculus.Platform.Voip.SetVoipStateChangeCallback(VoipStateChangedCallback);
        }
        else
        {
            Oculus.Platform.Net.SetPeerConnectRequestCallback(PeerConnectRequestCallback);
            Oculus.Platform.Net.SetConnectionStateChangedCallback(ConnectionStateChangedCallback);
        }
    }

    /// <summary>
    /// Outgoing sequence number, increasing by one per packet and shared by all peers.
    /// </summary>
    int PacketSequence = 0;

    /// <summary>
    /// Peers not in userIds are closed first, then unknown ids are added; ids already known keep
    /// their existing connection.
    /// </summary>
    public void ConnectTo(List<UInt64> userIds)
    {
        remoteIds = new List<UInt64>(userIds);

        // remove disconnected
        List<P2PPeer> peersToRemove = new List<P2PPeer>();
        foreach (var peer in peers)
        {
            if (!remoteIds.Contains(peer.ID))
            {
                peersToRemove.Add(peer);
            }
        }
        Disconnect(peersToRemove);

        var oculusId = LoginManager.OculusID();
        // add if not exist
        foreach (var nid in userIds) 
        {
            if (!IdToPeer.ContainsKey(nid))
            {
                var peer = new P2PPeer
                {
                    ID = nid,
                };

                peers.Add(peer);
                IdToPeer.Add(nid, peer);

                // Example: own id 5 and list {3, 9}: 9 is dialed, with VoIP started if enabled,
                // while 3 is only recorded and must dial in.
                if(nid > oculusId)
                {
                    TordelinPlugin.LogDebug("[P2PManager] connect to " + nid);
                    Net.Connect(nid);

                    if (EnableVoip)
                    {
                        Oculus.Platform.Voip.Start(nid);
                    }
                }
                else
                {
                    TordelinPlugin.LogDebug("[P2PManager] wait connection from " + nid);
                }
            }
        }
    }

    /// <summary>
    /// Closes each peer and removes it from both collections; voice stops too if VoIP is enabled at
    /// call time.
    /// </summary>
    public void Disconnect(List<P2PPeer> peersToRemove)
    {
        foreach (var peer in peersToRemove)
        {
            Net.Close(peer.ID);
            if (EnableVoip)
            {
                Voip.Stop(peer.ID);
            }
            peers.Remove(peer);
            IdToPeer.Remove(peer.ID);
        }
    }

    /// <summary>
    /// Clearing remoteIds too means every connection request is rejected until the next ConnectTo.
    /// </summary>
    public void DisconnectAll()
    {
        foreach(var peer in peers)
        {
            Net.Close(peer.ID);
            if (EnableVoip)
            {
                Voip.Stop(peer.ID);
            }
        }
        peers.Clear();
        IdToPeer.Clear();
        remoteIds.Clear();
    }

    /// <summary>
    /// Errors and requests from ids outside remoteIds are logged and left unanswered.
    /// </summary>
    void PeerConnectRequestCallback(Message<NetworkingPeer> msg)
    {
        if (msg.IsError)
        {
            var err = msg.GetError();
            TordelinPlugin.LogWarn(string.Format("[P2PManager] Error on PeerConnectRequestCallback: {0}", err));
            return;
        }
        if (remoteIds == null || !remoteIds.Contains(msg.Data.ID))
        {
            TordelinPlugin.LogDebug(string.Format("[P2PManager] Reject connection request from {0}", msg.Data.ID));
            return;
        }
        TordelinPlugin.LogDebug(string.Format("[P2PManager] Accept connection request from {0}", msg.Data.ID));
        Net.Accept(msg.Data.ID);
    }

    /// <summary>
    /// Only known peers are updated. On timeout the side with the smaller id redials, matching the
    /// ConnectTo rule. A closed peer is dropped from both collections, so the next ConnectTo
    /// listing it creates it anew.
    /// </summary>
    void ConnectionStateChangedCallback(Message<NetworkingPeer> msg)
    {
        if (msg.IsError)
        {
            var err = msg.GetError();
            TordelinPlugin.LogWarn(string.Format("[P2PManager] Error on ConnectionStateChangedCallback: {0}", err));
            return;
        }
        Debug.LogFormat("Connection state to {0} changed to {1}", msg.Data.ID, msg.Data.State);
        if (peers == null || peers.Count == 0) return;
        P2PPeer peer;
        if (IdToPeer.TryGetValue(msg.Data.ID, out peer))
        {
            peer.State = msg.Data.State;

            if (peer.State == PeerConnectionState.Timeout)
            {
                if(LoginManager.OculusID() < msg.Data.ID)
                    Net.Connect(msg.Data.ID);
            }
            else if (peer.State == PeerConnectionState.Closed)
            {
                IdToPeer.Remove(peer.ID);
                peers.Remove(peer);
            }
        }
    }

    /// <summary>
    /// Wire layout: format byte, 32-bit sequence, 32-bit length, payload. Every known peer gets it
    /// unreliably, whatever its state. With no peers, nothing is sent and the sequence doesn't
    /// advance.
    /// </summary>
    public void SendAvatarPacket(byte[] data)
    {
        if (peers == null || peers.Count == 0)
            return;

        using (var ms = new MemoryStream())
        {
            BinaryWriter formatter = new BinaryWriter(ms);
            formatter.Write(PACKET_FORMAT);
            formatter.Write(PacketSequence++);
            formatter.Write(data.Length);
            formatter.Write(data);
            byte[] packet = ms.ToArray();

            foreach (P2PPeer peer in peers)
            {
                Net.SendPacket(peer.ID, packet, SendPolicy.Unreliable);
            }
        }
    }

    /// <summary>
    /// Packets from unknown senders or with a different format byte are discarded; otherwise the
    /// SendAvatarPacket layout is read back and raised with the sender id.
    /// </summary>
    void ReceivePacket(Packet packet)
    {
        if (!IdToPeer.ContainsKey(packet.SenderID))
        {
            TordelinPlugin.LogDebug("Ignore packet from unknown peer: " + packet.SenderID);
            return;
        }
        byte[] bytes = new byte[packet.Size];
        packet.ReadBytes(bytes);
        using (var ms = new MemoryStream(bytes))
        {
            BinaryReader formatter = new BinaryReader(ms);
            byte format = formatter.ReadByte();
            if (format != PACKET_FORMAT)
            {
                TordelinPlugin.LogDebug("Invalid packet type: " + format + " packet size: " + packet.Size);
                return;
            }
            int seq = formatter.ReadInt32();
            int dataLen = formatter.ReadInt32();
            byte[] data = formatter.ReadBytes(dataLen);
            OnReceiveAvatarData(packet.SenderID, seq, data);
        }
    }

    /// <summary>
    /// Reads until the platform queue returns null, so every packet pending this frame is handled.
    /// </summary>
    public void Update()
    {
        Packet packet;
        while ((packet = Net.ReadPacket()) != null)
        {
            ReceivePacket(packet);
        }
    }

    /// <summary>
    /// Voice requests are accepted only while VoIP is enabled and only from listed ids.
    /// </summary>
    void VoipConnectRequestCallback(Message<NetworkingPeer> msg)
    {
        if (msg.IsError)
        {
            var err = msg.GetError();
            TordelinPlugin.LogWarn(string.Format("[P2PManager] Error on VoipConnectRequestCallback: {0}", err));
            return;
        }
        if (!EnableVoip || remoteIds == null || !remoteIds.Contains(msg.Data.ID))
        {
            TordelinPlugin.LogDebug(String.Format("Voip: Reject connection request from {0}", msg.Data.ID));
            return;
        }
        Voip.Accept(msg.Data.ID);
        TordelinPlugin.LogDebug(String.Format("Voip: Accept connection request from {0}", msg.Data.ID));
    }

    /// <summary>
    /// Any voice state other than Connected stops voice for that peer; while VoIP is off, changes
    /// are only logged.
    /// </summary>
    void VoipStateChangedCallback(Message<NetworkingPeer> msg)
    {
        if (msg.IsError)
        {
            var err = msg.GetError();
            TordelinPlugin.LogWarn(string.Format("[P2PManager] Error on VoipStateChangedCallback: {0}", err));
            return;
        }

        TordelinPlugin.LogDebug(string.Format("VOIP: peer {0} is in state {1}", msg.Data.ID, msg.Data.State));
        if (!EnableVoip)
        {
            return;
        }

        if (msg.Data.State != PeerConnectionState.Connected)
        {
            Voip.Stop(msg.Data.ID);
        }
    }
}
