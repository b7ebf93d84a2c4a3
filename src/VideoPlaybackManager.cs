/*
 * Drives a MediaPlayer for the current pano item. Album VideoItem entries have their link decoded,
 * are opened or reused, seeked to the media start point and stopped at the end point. YoutubeItem
 * entries are resolved by a YoutubeDecodeTask and opened with autoplay. Item and album changes
 * arrive through the PanoComponent overrides, and player events arrive through OnMediaPlayerEvent.
 * Decoding, opening and seeking all finish later, so each callback rechecks that the album and
 * item are still current and that the player's path matches the decoded link before it plays.
 */
using UnityEngine;
using System.Collections;
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using Evmeria.Tordelin.Models;
using RenderHeads.Media.AVProVideo;

public class VideoPlaybackManager : PanoComponent
{
	public MediaPlayer mp;
	public PlayerController playerController;

	private YoutubeItem ytbItem = null;

	/// <summary>
	/// Set while a link decode or YouTube resolve is running; cleared when it finishes or when the
	/// player reports ready.
	/// </summary>
	private bool Loading = false;
	/// <summary>
	/// Marks a seek started by DelayReady, so that only this seek's completion leads to Play.
	/// </summary>
	private bool waitingSeekAndPlay = false;
	/// <summary>
	/// Clip bounds in seconds from the media entry, where 0 means no bound; the player's seek takes
	/// milliseconds, hence the multiplications by 1000.
	/// </summary>
	private int startPoint = 0;
	private int endPoint = 0;

	void Start ()
	{
		mp.Events.AddListener (OnMediaPlayerEvent);
		PhotoSphere.InfoCanvasRef.OnVisibiltyChanged += InfoCanvasRef_OnVisibiltyChanged;
	}

	private void OnMediaPlayerEvent (MediaPlayer player, MediaPlayerEvent.EventType type, ErrorCode errCode)
	{
		switch (type) {
		case MediaPlayerEvent.EventType.ReadyToPlay:
			VideoPlayerPrepared ();
			break;
		case MediaPlayerEvent.EventType.Started:
			UnityVideoPlayer_Started ();
			break;
		case MediaPlayerEvent.EventType.MetaDataReady:
			break;
		case MediaPlayerEvent.EventType.FirstFrameReady:
			break;
		case MediaPlayerEvent.EventType.FinishedPlaying:
			// Rewinds to the start, then PlaybackDone moves to the next pano unless the item is a
			// YouTube item.
			player.Rewind (false);
			PlaybackDone ();
			break;
		case MediaPlayerEvent.EventType.Closing:
			break;
		case MediaPlayerEvent.EventType.Error:
			UnityVideoPlayer_ErrorReceived (errCode.ToString ());
			break;
		case MediaPlayerEvent.EventType.Stalled:
			break;
		case MediaPlayerEvent.EventType.Unstalled:
			break;
		case MediaPlayerEvent.EventType.SubtitleChange:
			break;
		}
	}

	/// <summary>
	/// Hides the sphere and cubemap so only the video mesh is seen, then resolves the page URL on
	/// the concurrent executor; the callback either opens the resolved URL with autoplay or shows
	/// the error in the loading label.
	/// </summary>
	public void ShowYoutubeItem (YoutubeItem item)
	{
		ytbItem = item;
		Loading = true;
		playerController.ShowLoading ("Loading...");
		ShowVideoUI ();
		PhotoSphere.sphere.Hide ();
		PhotoSphere.cubemapController.Hide ();
		YoutubeDecodeTask task = new YoutubeDecodeTask (item.webUrl, (YoutubeDecodeTask obj) => {
			Loading = false;
			if (!obj.Success) {
				playerController.ShowLoading (obj.error);
			} else {
				playerController.HideLoading ();
				mp.OpenVideoFromFile (MediaPlayer.FileLocation.AbsolutePathOrURL, obj.ResultUrl, true);
			}
		});
		AsyncTaskExecutor.ConcurrentExecutor ().EnqueueTask (task);
	}

	public override void OnAlbumChanged (AlbumDataEntry album)
	{
		base.OnAlbumChanged (album);
		// A null album means leaving the album, so playback pauses and the video UI hides. For a
		// YouTube item the base item is reset directly, which skips this class's own OnItemChanged
		// dispatch.
		if (album == null) {
			StopVideo ();
			HideVideoUI ();
			if (Item is YoutubeItem) {
				base.OnItemChanged (null);
			}
		}
	}

	public override void OnItemChanged (IPanoImageItem obj)
	{
		base.OnItemChanged (obj);
		// This is an exact type match, so subclasses of VideoItem fall through to the YoutubeItem
		// test or to the pause branch.
		if (obj.GetType () == typeof(VideoItem)) {
			PrepareVideo ();
		} else if (obj is YoutubeItem) {
			PrepareYoutubeVideo ();
		} else {
			PauseVideo ();
			HideVideoUI ();
		}
	}

	private void InfoCanvasRef_OnVisibiltyChanged (bool visible)
	{
		// When the info canvas closes over a video or YouTube item, its text is cleared, the menu
		// is repositioned and the video controls are shown again.
		if (!visible) {
			if (Album != null && videoItem != null) {
				PhotoSphere.InfoCanvasRef.BodyText.text = string.Empty;
				PhotoSphere.InfoCanvasRef.Title.text = string.Empty;
				MenuNavigator.Reposition ();
				ShowVideoUI ();
			}
			if (Item is YoutubeItem) {
				PhotoSphere.InfoCanvasRef.BodyText.text = string.Empty;
				PhotoSphere.InfoCanvasRef.Title.text = string.Empty;
				MenuNavigator.Reposition ();
				ShowVideoUI ();
			}
		}
		if (visible) {
			if (Album != null && videoItem != null) {
				PhotoSphere.InfoCanvasRef.CancelDelayHidden ();
			}
		}
	}

	VideoItem videoItem {
		get {
			return Item as VideoItem;
		}
	}

	void HideVideoUI ()
	{
		mp.GetComponent<MeshRenderer> ().enabled = false;
		playerController.mainControllerUi.SetActive (false);
	}

	void ShowVideoUI ()
	{
		mp.GetComponent<MeshRenderer> ().enabled = true;
		playerController.mainControllerUi.SetActive (true);
		// The swipe tip is shown for album videos and hidden for YouTube items.
		playerController.SwipTipObject.SetActive (!(Item is YoutubeItem));
	}

	void StopVideo ()
	{
		mp.Pause ();
	}

	void PauseVideo ()
	{
		mp.Pause ();
	}

	void PrepareVideo ()
	{
		if (videoItem == null) {
			return;
		}
		Loading = true;
		playerController.ShowLoading ("Loading...");
		// The decode finishes later, in VideoLinkDecoded.
		videoItem.taglink.GetDecodedLink (VideoLinkDecoded);
		PhotoSphere.InfoCanvasRef.CancelDelayHidden ();
	}

	void PrepareYoutubeVideo ()
	{
		if (!(Item is YoutubeItem)) {
			return;
		}
		YoutubeItem item = Item as YoutubeItem;
		Loading = true;
		// A clip's end point from an earlier album video does not apply here.
		endPoint = 0;
		playerController.ShowLoading ("Loading...");
		PhotoSphere.InfoCanvasRef.CancelDelayHidden ();
		YoutubeDecodeTask task = new YoutubeDecodeTask (item.webUrl, (YoutubeDecodeTask obj) => {
			Loading = false;
			PhotoSphere.InfoCanvasRef.HideAnimated ();
			if (obj.Success == false || !string.IsNullOrEmpty (obj.error)) {
				playerController.ShowLoading (string.Format ("Error\n{0}", obj.error));
			} else {
				playerController.HideLoading ();
				mp.OpenVideoFromFile (MediaPlayer.FileLocation.AbsolutePathOrURL, obj.ResultUrl, true);
			}
		});
		AsyncTaskExecutor.ConcurrentExecutor ().EnqueueTask (task);
	}

	private void VideoLinkDecoded (string link, string error)
	{
		// An error is shown in the loading label, and the checks below still decide whether to go
		// on.
		if (!string.IsNullOrEmpty (error)) {
			playerController.ShowLoading (error);
		}

		if (videoItem == null || Album == null) {
			return;
		}
		// Drops a result whose link is no longer the current item's decoded link, as happens when
		// the user has moved to another item.
		if (videoItem.taglink.decodedLink == null || !videoItem.taglink.decodedLink.Equals (link)) {
			return;
		}
		if (string.IsNullOrEmpty (link)) {
			return;
		}

		StartCoroutine (DelayReady ());
	}

	IEnumerator DelayReady ()
	{
		if (videoItem == null || Album == null) {
			TordelinPlugin.LogDebug (string.Format ("[Video] Abort due to video item:{0} album:{1}", videoItem, Album));
		} else {
			string videoPath = mp.m_VideoPath;
			var control = mp.Control;

			startPoint = videoItem.taglink.Media.StartPoint ();
			endPoint = videoItem.taglink.Media.EndPoint ();
            lastUserSeekPoint = 0;

			// A player that already holds this link is reused. With start 10 and end 30, a current
			// time of 5 s or 40 s seeks to 10000 ms and plays once the seek ends, while 20 s plays
			// straight away.
			if (!string.IsNullOrEmpty (videoPath) && videoPath.Equals (videoItem.taglink.decodedLink)) {
				PhotoSphere.InfoCanvasRef.HideAnimated ();
				float current = control.GetCurrentTimeMs ();
				float currentSec = current / 1000f;
				TordelinPlugin.LogDebug (string.Format ("[Video] current:{0} start:{1} end:{2}", currentSec, startPoint, endPoint));
				bool needSeek = (startPoint > 0 && currentSec < startPoint) || (endPoint > 0 && currentSec > endPoint);
				if (needSeek) {
					waitingSeekAndPlay = true;
					control.Seek (startPoint * 1000);
					TordelinPlugin.LogDebug ("[Video] seek to:" + startPoint);
					StartCoroutine(seekAndPlay());
				} else {
					TordelinPlugin.LogDebug ("[Video] play");
					playerController.HideLoading ();
					mp.Play ();
				}
			} else {
				// A different or empty path is opened without autoplay; the ReadyToPlay event then
				// runs VideoPlayerPrepared, which does the seek and the play.
				mp.OpenVideoFromFile (MediaPlayer.FileLocation.AbsolutePathOrURL, videoItem.taglink.decodedLink, false);
			}
		}
		yield break;
	}

	IEnumerator seekAndPlay ()
	{
		// Polls once per frame until the player stops seeking.
		while (mp.Control.IsSeeking ()) {
			yield return null;
		}
		UnityVideoPlayer_SeekCompleted ();
	}

    public float lastUserSeekPoint { get; set; }
    void Update()
    {
        // Once a user seek reaches or passes endPoint, this stop is skipped. The end must hold for
        // more than ten frames in a row: reachedCount starts at 0, so the twelfth such frame
        // rewinds, pauses and calls PlaybackDone.
        if (endPoint > 0 && lastUserSeekPoint < endPoint&&mp.Control.IsPlaying () && !mp.Control.IsSeeking ()) {
			float currentSec = mp.Control.GetCurrentTimeMs() / 1000f;
			if (currentSec >= endPoint) {
				if (reachedCount > 10) {
					TordelinPlugin.LogDebug ("[Video] endPoint reached. pause..");
				mp.Rewind (true);
				PlaybackDone ();
				}
				reachedCount++;
				return;
			}
		}
		// Any frame that is not playing at or past the end point resets the count.
		reachedCount = 0;
    }
	int reachedCount = 0;

    bool videoPrepared = false;
	private void VideoPlayerPrepared ()
	{
		// YouTube media is opened with autoplay, so its ready event needs no seek or play here.
		if (Item is YoutubeItem) {
			return;
		}
		TordelinPlugin.LogDebug ("[Video] prepared");
        videoPrepared = true;
		Loading = false;
		string videoPath = mp.m_VideoPath;
		if (videoItem == null || Album==null) {
			return;
		}
		// Ignores the ready event of a path that is not the current item's decoded link.
		if (videoItem.taglink.decodedLink == null || !videoItem.taglink.decodedLink.Equals (videoPath)) {
			return;
		}
		PhotoSphere.InfoCanvasRef.HideAnimated ();
		if (startPoint > 0) {
			mp.Control.Seek (startPoint * 1000.0f);
		}
		Play ();
	}
	
	private void Play ()
	{
		playerController.HideLoading ();
		StartCoroutine (WaitAndPlay ());
	}
	
	private IEnumerator WaitAndPlay ()
	{
		// Waits for any start-point seek to finish, then rechecks the album and item, because they
		// may have changed while waiting.
		while (mp.Control.IsSeeking()) {
			yield return null;
		}
		if (Album == null||videoItem==null) {
			yield break;
		}
		TordelinPlugin.LogDebug ("[Video] play");
		mp.Play ();
	}
	
	private void UnityVideoPlayer_Started ()
	{
		TordelinPlugin.LogDebug ("[Video] video started");
	}
	
	private void UnityVideoPlayer_ErrorReceived (string message)
	{
		TordelinPlugin.LogWarn ("[Video] video error: " + message);
	}
	
	private void UnityVideoPlayer_SeekCompleted ()
	{
		TordelinPlugin.LogDebug ("[Video] video seek completed ");
		// Seek completions not started by DelayReady are ignored; the flag is cleared before the
		// checks, so a later unrelated seek does not trigger Play.
		if (!waitingSeekAndPlay) {
			return;
		}
		waitingSeekAndPlay = false;
		if (videoItem == null || Album == null) {
			return;
		}
		string videoPath = mp.m_VideoPath;
		if (videoItem.taglink.decodedLink == null || !videoItem.taglink.decodedLink.Equals (videoPath)) {
			return;
		}
		PhotoSphere.InfoCanvasRef.HideAnimated ();
		Play ();
	}
	
	
	private void PlaybackDone ()
	{
		if (Item is YoutubeItem) {
			return;
		}
		// Go to next pano if finished all video
			PhotoSphere.LoadNextPano ();
	}
}
