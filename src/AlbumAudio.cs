/*
 * Plays a music tag link through a uAudioPlayer. It loads the file, then starts playback one frame
 * later if the base-class CanPlayerStart check allows it. A STOP state reported by the player is
 * passed on as CompletionCallback. Losing VR focus pauses the player only if it was playing, so
 * regaining focus resumes only what focus loss paused.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using uAudio;
using Evmeria.Tordelin.Models;


public class AlbumAudio : BasePlayer
{
    public uAudioPlayer player;

    /// <summary>
    /// These subscriptions are how completion and VR focus changes reach this component.
    /// </summary>
    void Start () {
        player.sendPlaybackState += send_data;
        OVRManager.VrFocusAcquired += VrFocusAcquired;
        OVRManager.VrFocusLost += VrFocusLost;
    }
    /// <summary>
    /// Set only when VrFocusLost paused a playing player, so VrFocusAcquired never starts playback
    /// that was already paused or stopped.
    /// </summary>
    private bool lostFocusPaused;

    /// <summary>
    /// Only STOP counts as completion; every other playback state is ignored.
    /// </summary>
    public void send_data(uAudio.uAudio_backend.PlayBackState songState){
        if (songState == uAudio.uAudio_backend.PlayBackState.STOP){
            if(CompletionCallback != null)
                CompletionCallback(this);
        }
    }

    public void Play(TagLinkDataEntry data)
    {
        // Entries whose media is not Music are dropped silently, so this player only ever handles
        // music.
        if(data.Media.SourceType != AtmSourceType.Music)
            return ;
        var filePath = data.decodedLink;
        var start = data.Media.StartPoint();
        var end = data.Media.EndPoint();

        Play(filePath, start, end);
    }

    public void Play(string url, int start, int end)
    {
        // The current track is stopped before the new file is loaded into the same player.
        Stop ();
        mediaFullPath = url;
        TordelinPlugin.LogDebug ("will play url");
        player.LoadFile(url) ;
        TordelinPlugin.LogDebug ("load file done");
        StartCoroutine(delayedPlay());
        TordelinPlugin.LogDebug ("done play()");
    }

    /// <summary>
    /// Waits one frame and then asks CanPlayerStart. If it refuses, WaitingStart stays set until
    /// the parameterless Play override clears it and starts playback.
    /// </summary>
    IEnumerator delayedPlay()
    {
        yield return null;
        if(CanPlayerStart == null || CanPlayerStart(this))
            player.Play();
        else
            WaitingStart = true;
    }
    void VrFocusAcquired()
    {
        TordelinPlugin.LogDebug("VrFocusAcquired");
        if(lostFocusPaused)
        {
            player.Play();
            lostFocusPaused = false;
        }
    }

    void VrFocusLost()
    {
        TordelinPlugin.LogDebug("VrFocusLost");
        if(player.IsPlaying)
        {
            player.Pause();
            lostFocusPaused = true;
        }
    }

    public override void Play(){
        WaitingStart = false;
        player.Play();
    }
    public override void Pause(){
        player.Pause();
    }
    public override void Stop(){
        player.Stop();
    }
    public override bool isPlaying(){
		return player.IsPlaying;
	}
    /// <summary>
    /// Base reset state is cleared first, then the player itself is stopped.
    /// </summary>
    public override void ResetPlay() {
        base.ResetPlay();
        player.Stop();
    }

    public override bool IsMusicPlayer()
    {
        return true;
    }
}
