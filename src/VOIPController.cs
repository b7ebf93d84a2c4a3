using System.Collections.Generic;
using UnityEngine;
using Oculus.Platform;
using Oculus.Platform.Models;

/// <summary>
/// After about 600 frames, starts a voice session with a fixed test peer and gives each peer its
/// own spatialized audio source.
/// </summary>
public class VOIPController : MonoBehaviour {

    /// <summary>
    /// Keyed by Oculus user ID. Entries are never removed, so Count also picks the next VOIP_Peer
    /// object.
    /// </summary>
    Dictionary<long, ReusableAudioSource> activeAudios = new Dictionary<long, ReusableAudioSource>();

  private bool runOnce = false;

  public class ReusableAudioSource {
    public long ocUserId;
    public VoipAudioSourceHiLevel ocAudioSrc;
    public bool diconnected = false;
    public int peerGameObjIdx;
  }

  // Use this for initialization
  void Start () {
    Debug.Log("attacehd to game object: " + gameObject);
  }
	
	// Update is called once per frame
	void Update () {
        // Runs once only. A start that returns early for lack of a platform user is not attempted
        // again.
        if (Time.frameCount > 600 && !runOnce) {
            runOnce = true;
            startVoipSessession();
            registerVoipListener();
        }
    }

    /// <summary>
    /// Returns the entry for this user, creating it and attaching a voice audio source on first
    /// use; an entry found marked disconnected is marked connected again.
    /// </summary>
    private ReusableAudioSource initAudioSource(long ocUserId) {
        ReusableAudioSource audioSrc = null;

        if (activeAudios.ContainsKey(ocUserId)) {
            audioSrc = activeAudios[ocUserId];
        }

        if (audioSrc == null) {
            audioSrc = new ReusableAudioSource();
            audioSrc.ocUserId = ocUserId;

            // The first peer uses VOIP_Peer0, the second VOIP_Peer1, and so on.
            int audioGOIdx = activeAudios.Count;

            GameObject peerAudioGO = GameObject.Find("VOIP_Peer" + audioGOIdx);
            if (peerAudioGO == null) {
                TordelinPlugin.LogDebug("VOIP: no avaible game object, max 4 for the moment, using self instead, will not work correctly!");
                // With this fallback, several peers can share one object and its position.
                peerAudioGO = gameObject;
            }

            TordelinPlugin.LogDebug("VOIP: using object for spatial sound: " + peerAudioGO);

            audioSrc.ocAudioSrc = peerAudioGO.AddComponent<VoipAudioSourceHiLevel>();
            audioSrc.ocAudioSrc.senderID = (ulong)ocUserId; //at this point we should also indicate that the peer is valid, otherwies we get "setPosition:not found!" error from OC
            audioSrc.ocAudioSrc.audioSource.spatialize = true;
            activeAudios.Add(ocUserId, audioSrc);
        }
        else if (audioSrc.diconnected) {
            audioSrc.diconnected = false;
        }

        return audioSrc;
    }

  //establish callback for new peers
  void registerVoipListener() {
    Oculus.Platform.Voip.SetVoipConnectRequestCallback (
      delegate(Message<NetworkingPeer> msg){
        Oculus.Platform.Voip.Accept(msg.Data.ID);
        TordelinPlugin.LogDebug("VOIP: one peer connected: " + msg.Data.ID);
        // The entry may already exist if it was created when the session started.
        initAudioSource((long)msg.Data.ID);
      });

    Oculus.Platform.Voip.SetVoipStateChangeCallback ((Message<NetworkingPeer> msg) => {
      TordelinPlugin.LogDebug(string.Format("VOIP: peer {0} is in state {1}", msg.Data.ID, msg.Data.State));
      // Any state other than Connected stops voice with the peer. The entry stays in the map, so
      // its object index is not reused.
      if(msg.Data.State != PeerConnectionState.Connected){
        var audioSrc = initAudioSource((long)msg.Data.ID);
        audioSrc.diconnected = true;
        Oculus.Platform.Voip.Stop(msg.Data.ID);
      }
    });
  }

  //start a debug session with test peer account
  void startVoipSessession() {
    if (GearVRManager.PlatformUser() == null) {
      TordelinPlugin.LogDebug("VOIP: OC platform not inited yet.");
      return;
    }

   // Skips the session when the signed-in user is the test peer itself.
   if(GearVRManager.PlatformUser().ID != 1469719256402389) {
      Oculus.Platform.Voip.Start(1469719256402389); //the Mate 10 test user defined in OC web interface
      // Creating the audio source before any connect callback ties the sender ID to this peer
      // early.
      initAudioSource(1469719256402389);
      TordelinPlugin.LogDebug("VOIP: connecting to test peer, OC ID: " +1469719256402389);
    }
  }
}
