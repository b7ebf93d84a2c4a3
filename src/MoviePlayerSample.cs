/*
 * Plays video and audio URLs on Android by driving an android.media.MediaPlayer through JNI,
 * rendering its frames into a native surface plugin whose texture is bound to this object's
 * material. playUrl and PlayMusicUrl store the URL, stop current playback and run
 * DelayedStartVideo, which waits for the plugin and then creates the player or reuses it through
 * reset, setDataSource and prepareAsync. Java listener proxies route MediaPlayer events to
 * onPrepared, onSeekComplete, onInfo, onError and onCompletion, which start playback only if the
 * inherited CanPlayerStart gate allows it and otherwise set WaitingStart. The startedVideo and
 * videoPaused flags, shared by all control methods, are kept in step with the play button.
 */
using UnityEngine.UI;
using System;
using UnityEngine;
using System.Collections;
using System.Runtime.InteropServices;

public class MoviePlayerSample : BasePlayer
{
	/// <summary>
	/// Event ids sent to the plugin's render function by IssuePluginEvent; the int value of each
	/// member (Initialize 0, Shutdown 1, Update 2) is what the plugin receives.
	/// </summary>
	private enum MediaSurfaceEventType
	{
		Initialize,
		Shutdown,
		Update,
		Max_EventType
	};
	
	/// <summary>
	/// Codes in the form Android MediaPlayer reports in the what and extra arguments of onError and
	/// onInfo; MEDIA_ERROR_UNKNOWN and MEDIA_ERROR_IO are also passed to onError locally when
	/// starting a load throws.
	/// </summary>
	private static int MEDIA_ERROR_UNKNOWN = 1;
	
	private static int MEDIA_ERROR_SERVER_DIED = 100;
	
	private static int MEDIA_ERROR_IO = -1004;
	
	private static int MEDIA_ERROR_MALFORMED = -1007;
	
	private static int MEDIA_ERROR_UNSUPPORTED = -1010;
	
	private static int MEDIA_ERROR_TIMED_OUT = -110;
	
	private static int MEDIA_ERROR_SYSTEM = -2147483648;
	
	private static int MEDIA_INFO_UNKNOW = 1;
	
	private static int MEDIA_INFO_RENDERING_START = 3;
	
	private static int MEDIA_INFO_VIDEO_TRACK_LAGGING = 700;
	
	private static int MEDIA_INFO_BUFFERING_START = 701;
	
	private static int MEDIA_INFO_BUFFERING_END = 702;
	
	private static int MEDIA_INFO_NETWORK_BANDWIDTH = 703;
	
	private static int MEDIA_INFO_BAD_INTERLEAVING = 800;
	
	private static int MEDIA_INFO_NOT_SEEKABLE = 801;
	
	private static int MEDIA_INFO_METADATA_UPDATE = 802;
	
	private static int MEDIA_INFO_UNSUPPORTED_SUBTITLE = 901;
	
	private static int MEDIA_INFO_SUBTITLE_TIMED_OUT = 902;
	
	/// <summary>
	/// Switched between its Play and Pause states so that it shows the action the next press would
	/// take.
	/// </summary>
	public PlayPauseButton playButton;
	
	/// <summary>
	/// Shown while a video loads and hidden on the first rendered frame, on prepare, on error and
	/// on stop; it is not shown for music links.
	/// </summary>
	public GameObject WaitingCursor;
	
	public Text ErrorText;
	
	public GameObject ControlCanvas;

    /// <summary>
    /// True for audio-only playback, where the video surface and controls stay hidden and the
    /// waiting cursor is not shown.
    /// </summary>
    public bool isMusicLink { get; private set; }

    public override bool IsMusicPlayer()
    {
        return isMusicLink;
    }

	/// <summary>
	/// Set when DelayedStartVideo begins a load and cleared by Stop, ResetPlay and onError; while
	/// set, another DelayedStartVideo does nothing and PlayOrPause toggles instead of loading.
	/// </summary>
	private bool startedVideo;
	
	/// <summary>
	/// Tracks whether the player was last told to pause; Pause only acts when it is false, and
	/// endPointCheck skips its check while it is true.
	/// </summary>
	private bool videoPaused;
	
	private Texture2D nativeTexture;
	
	/// <summary>
	/// Created by StartVideoPlayerOnTextureId on the first load and then kept; later loads reuse it
	/// through reset rather than creating another.
	/// </summary>
	private AndroidJavaObject mediaPlayer;
	
	private Renderer mediaRenderer;
	
	[DllImport("OculusMediaSurface")]
	private static extern void OVR_Media_Surface_Init();
	
	[DllImport("OculusMediaSurface")]
	private static extern void OVR_Media_Surface_SetEventBase(int eventBase);
	
	[DllImport("OculusMediaSurface")]
	private static extern IntPtr OVR_Media_Surface_GetObject();
	
	[DllImport("OculusMediaSurface")]
	private static extern IntPtr OVR_Media_Surface_GetNativeTexture();
	
	[DllImport("OculusMediaSurface")]
	private static extern void OVR_Media_Surface_SetTextureParms(int texWidth, int texHeight);
	
	[DllImport("OculusMediaSurface")]
	private static extern bool OVR_Media_Surface_IsFrameAvailable();
	
	[DllImport("OculusMediaSurface")]
	private static extern bool OVR_Plugin_IsInitialized();
	
	[DllImport("OculusMediaSurface")]
	private static extern IntPtr OVR_Media_Surface_GetRenderFunc();
	
	/// <summary>
	/// Native texture handle returned by the plugin after its Initialize event, wrapped as
	/// nativeTexture.
	/// </summary>
	private IntPtr nativeTexId = IntPtr.Zero;
	
	/// <summary>
	/// Size of the surface buffer and the external texture, 640 by 360; StartVideoPlayerOnTextureId
	/// gives these fields to the plugin and DelayedStartVideo uses them for the Texture2D, so the
	/// two match.
	/// </summary>
	private int textureWidth = 640;
	
	private int textureHeight = 360;

    /// <summary>
    /// GL.IssuePluginEvent queues the plugin's render function to run on Unity's render thread with
    /// the event id, so the effects of an event are not available as soon as this returns.
    /// </summary>
    private static void IssuePluginEvent(MediaSurfaceEventType eventType)
	{
		GL.IssuePluginEvent(OVR_Media_Surface_GetRenderFunc(), (int)eventType);
	}
	
	/// <summary>
	/// Playback window in seconds; 0 means no seek for startPoint and no end check for endPoint.
	/// </summary>
	private int startPoint;
	
	private int endPoint;
	
	public override void playUrl(string url, int start, int end)
	{
		startPoint = start;
		endPoint = end;
		isMusicLink = false;
        this.enabled = true;
		this.mediaFullPath = url;
        // Stop runs before the coroutine so startedVideo is false and DelayedStartVideo loads the
        // new URL rather than returning early.
        this.Stop();
        StartCoroutine(this.DelayedStartVideo());
        playButton.ChangeToState(PlayPauseButton.ePlayPauseType.Pause);
	}
	
	public void PlayMusicUrl(string url, int start, int end)
	{
		// The window is cleared for music, so onPrepared starts from the beginning and schedules
		// no endPointCheck.
		startPoint = 0;
		endPoint = 0;
		GetComponent<MeshRenderer>().enabled = false;
		ControlCanvas.SetActive(false);
		isMusicLink = true;
		ErrorText.gameObject.SetActive(false);
		WaitingCursor.SetActive(false);
        this.enabled = true;
		this.mediaFullPath = url;
		this.Stop();
        StartCoroutine(this.DelayedStartVideo());
        playButton.ChangeToState(PlayPauseButton.ePlayPauseType.Pause);
    }
	
	/// <summary>
	/// Puts the component into music mode and stops playback without loading anything.
	/// </summary>
	public void HideForMusic()
	{
		startPoint = 0;
		endPoint = 0;
		GetComponent<MeshRenderer>().enabled = false;
		ControlCanvas.SetActive(false);
		isMusicLink = true;
		ErrorText.gameObject.SetActive(false);
		WaitingCursor.SetActive(false);
        this.enabled = true;
        this.Stop();
	}
	
	public void HideUI()
	{
		GetComponent<MeshRenderer>().enabled = false;
		ControlCanvas.SetActive(false);
		ErrorText.gameObject.SetActive(false);
		WaitingCursor.SetActive(false);
	}
	
	public void ShowUI()
	{
		// Makes the video surface visible again while keeping the control canvas, error text and
		// waiting cursor hidden.
		GetComponent<MeshRenderer>().enabled = true;
		ControlCanvas.SetActive(false);
		ErrorText.gameObject.SetActive(false);
		WaitingCursor.SetActive(false);
	}
	
	private void Awake()
	{
		Debug.Log("MovieSample Awake");
		// The plugin is set up first and its Initialize event issued at the end of Awake, so the
		// surface texture can exist by the time DelayedStartVideo asks for it.
		OVR_Media_Surface_Init();

		mediaRenderer = GetComponent<Renderer>();
		// A missing material or main texture is only logged; DelayedStartVideo later assigns the
		// external texture to sharedMaterial, which every renderer using that material shares.
		if (mediaRenderer.sharedMaterial == null || mediaRenderer.sharedMaterial.mainTexture == null)
		{
			Debug.LogError("No material for movie surface");
		}

		IssuePluginEvent(MediaSurfaceEventType.Initialize);
	}
	
	private IEnumerator DelayedStartVideo()
	{
		// Waits one frame and then polls each frame until the plugin reports it is initialized,
		// since the Initialize event only runs on the render thread after Awake returns.
		yield return null;
		while (!OVR_Plugin_IsInitialized())
		{
			yield return null;
		}
		
		// A load already in progress makes this call do nothing after the wait.
		if (!startedVideo)
		{
            Debug.Log("Mediasurface DelayedStartVideo");
			startedVideo = true;
			videoPaused = false;
			WaitingCursor.SetActive(!isMusicLink);
			ErrorText.gameObject.SetActive(false);
			// The first load creates the player and binds the external texture; later loads keep
			// both and only change the data source.
			if(mediaPlayer == null) {
				mediaPlayer = this.StartVideoPlayerOnTextureId(textureWidth, textureHeight, mediaFullPath);
				// The surface's texture, made by the plugin's Initialize event, wrapped once.
				nativeTexId = OVR_Media_Surface_GetNativeTexture();
				nativeTexture = Texture2D.CreateExternalTexture(textureWidth, textureHeight, TextureFormat.RGBA32, true, false, nativeTexId);
				mediaRenderer.sharedMaterial.mainTexture = this.nativeTexture;
			} else {
				try	{	
					// reset returns the Android player to its idle state, from which setDataSource
					// is allowed; prepareAsync then leads to onPrepared or onError.
					mediaPlayer.Call("reset", new object[0]);
					mediaPlayer.Call("setDataSource", new object[] {mediaFullPath});
					mediaPlayer.Call("prepareAsync", new object[0]);
				} catch(Exception e) {
					Debug.Log("Failed to start mediaPlayer with message " + e.Message);
					// A thrown call is reported as an IO error, so the user sees what 1, extra
					// -1004 and the label IO, the same as a real IO failure.
					onError(mediaPlayer, MEDIA_ERROR_UNKNOWN, MEDIA_ERROR_IO);
				}
			}
		}
	}
	
	private void Start()
	{
		Debug.Log("MovieSample Start");
	}
	
	private void Update()
	{
	}
	
	public override void Stop()
	{
        startedVideo = false;
		WaitingCursor.SetActive(false);
        // Cancels the repeating end point check so a stopped video cannot trigger another Stop.
        CancelInvoke("endPointCheck");
		// Without a player only the flags and UI change; with one, videoPaused is set so a
		// following Pause sends no second pause.
		if(mediaPlayer != null) {
			videoPaused = true;
			startedVideo = false;
			try	{	
				mediaPlayer.Call("stop", new object[0]);
			} catch(Exception e) {
				Debug.Log("Failed to stop mediaPlayer with message " + e.Message);
			}
		}
        playButton.ChangeToState(PlayPauseButton.ePlayPauseType.Play);
	}
	
	public override void PlayOrPause()
	{
		WaitingCursor.SetActive(false);
		ErrorText.gameObject.SetActive(false);
		// Before any load a press starts one instead of toggling; startedVideo separates the two
		// cases.
		if (!startedVideo)
		{
			StartCoroutine(this.DelayedStartVideo());
            playButton.ChangeToState(PlayPauseButton.ePlayPauseType.Pause);
			return;
		}
		
		if(mediaPlayer != null) {
			videoPaused = !videoPaused;
			// Toggling clears WaitingStart, so StartPlayMediaIfCan no longer starts a player the
			// user has already acted on.
			WaitingStart = false;
			try	{	
				string methodName = videoPaused ? "pause" : "start";
				mediaPlayer.Call(methodName, new object[0]);
			} catch(Exception e) {
				Debug.Log("Failed to start/pause mediaPlayer with message " + e.Message);
			}
			playButton.ChangeToState(videoPaused ? PlayPauseButton.ePlayPauseType.Play : PlayPauseButton.ePlayPauseType.Pause);
		}
	}

    public override void Pause()
    {
        // Acts only when the player is not already marked paused; repeated calls leave the player
        // and button unchanged.
        if (videoPaused == false)
        {
			TordelinPlugin.LogDebug("movie player pause");
            videoPaused = true;
            playButton.ChangeToState(PlayPauseButton.ePlayPauseType.Play);
            if (mediaPlayer != null)
            {
                try
                {
                    mediaPlayer.Call("pause", new object[0]);
                }
                catch (System.Exception e)
                {
                    Debug.Log("Failed to start/pause mediaPlayer with message " + e.Message);
                }
            }
        }
    }
    public override void Play()
    {
        // Starts a prepared video whether it is paused, held by the start gate or completed.
        if (startedVideo)
        {
			TordelinPlugin.LogDebug("movie player start");
            videoPaused = false;
			// Clearing WaitingStart keeps StartPlayMediaIfCan from starting the player a second
			// time.
			WaitingStart = false;
            playButton.ChangeToState(PlayPauseButton.ePlayPauseType.Pause);
            
            if (mediaPlayer != null)
            {
                try
                {
                    mediaPlayer.Call("start", new object[0]);
                }
                catch (System.Exception e)
                {
                    Debug.Log("Failed to start mediaPlayer with message " + e.Message);
                }
            }
        }
    }
    public override void ResetPlay()
    {
		TordelinPlugin.LogDebug("MoviePlayer reset");
		// stop then reset leaves the Android player idle but alive, so the next DelayedStartVideo
		// takes the reuse branch; the error text is emptied as well as hidden.
		if(mediaPlayer != null) {
			try	{	
				mediaPlayer.Call("stop", new object[0]);
				mediaPlayer.Call("reset", new object[0]);
			} catch(Exception e) {
				Debug.Log("Failed to stop & reset mediaPlayer with message " + e.Message);
			}
		}
		videoPaused = true;
		startedVideo = false;
		WaitingStart = false;
		ErrorText.text = String.Empty;
		ErrorText.gameObject.SetActive(false);
		playButton.ChangeToState(PlayPauseButton.ePlayPauseType.Play);
    }
	
	private void OnApplicationPause(bool wasPaused)
	{
		Debug.Log("OnApplicationPause: " + wasPaused);
		// Mirrors the application pause state onto the player: pausing the app pauses playback and
		// resuming calls start.
		if(mediaPlayer != null) {
			videoPaused = wasPaused;
			try	{	
				string methodName = videoPaused ? "pause" : "start";
				mediaPlayer.Call(methodName, new object[0]);
			} catch(Exception e) {
				Debug.Log("Failed to start/pause mediaPlayer with message " + e.Message);
			}
		}
	}
	
	/// <summary>
	/// Returns the position in whole seconds, truncating milliseconds (61900 gives 61), or -1 with
	/// no player or when the call throws.
	/// </summary>
	private int getCurrentPosition() {
		if(mediaPlayer != null) {		//Get current position
			try	{
				int pos = mediaPlayer.Call<int>("getCurrentPosition", new object[0]);
				return pos / 1000;
			} catch(Exception e) {
				TordelinPlugin.LogDebug("Failed to getCurrentPosition of mediaPlayer with message " + e.Message);
			}
		}
		TordelinPlugin.LogDebug("getCurrentPosition failed");
		return -1;
	}
	
	bool onError(AndroidJavaObject mp, int what, int extra) {
		TordelinPlugin.LogDebug("MediaPlayer OnError: what: " + what + " extra: " + extra);
		// Every error ends the run: the flags are cleared, the cursor hidden and the error text
		// shown, and returning true tells Android the error was handled so it does not go on to
		// onCompletion.
		startedVideo = false;
		WaitingCursor.SetActive(false);
		ErrorText.gameObject.SetActive(true);
		String extraString = String.Empty;
		// Only the listed extra codes get a label; any other leaves the third line empty. For what
		// 1 and extra -1004 the text reads Error, then what:1 extra:-1004, then IO.
		switch(extra) {
		case -1000: extraString = "Already Connected";
			break;
		case -1001: extraString = "Not Connected";
			break;
		case -1002: extraString = "Unknown Host";
			break;
		case -1003: extraString = "Cannot Connect";
			break;
		case -1004: extraString = "IO";
			break;
		case -1005: extraString = "Connection Lost";
			break;
		case -1007: extraString = "Malformed";
			break;
		case -1008: extraString = "Out Of Range";
			break;
		case -1009: extraString = "Buffer Too Small";
			break;
		case -1010: extraString = "Unsupported";
			break;
		case -1011: extraString = "End Of Stream";
			break;
		}
		ErrorText.text = String.Format("Error\nwhat:{0} extra:{1}\n{2}", what, extra, extraString);
		videoPaused = true;
		playButton.ChangeToState(PlayPauseButton.ePlayPauseType.Play);
		return true;
    }
	void onPrepared(AndroidJavaObject mp) {
		WaitingCursor.SetActive(false);
		TordelinPlugin.LogDebug("MediaPlayer OnPrepared");
		// With a start point the player seeks first and onSeekComplete applies the start gate;
		// otherwise the gate is applied here, and a refusal leaves the prepared player in
		// WaitingStart until Play is called.
		if(startPoint > 0) {
			seekTo(startPoint);
		} else {
			if(this.CanPlayerStart == null || this.CanPlayerStart(this)) {
				mp.Call("start", new object[0]);
				playButton.ChangeToState(PlayPauseButton.ePlayPauseType.Pause);
			} else {
				TordelinPlugin.LogDebug("[MediaPlayer] on waiting start");
				WaitingStart = true;
			}
		}
		if(endPoint > 0) {
			// The first check fires after the window length and then each second; for start 30 and
			// end 90 it begins 60 seconds after prepare.
			InvokeRepeating("endPointCheck", endPoint - startPoint, 1f);
		}
	}
	
	void endPointCheck() {
		if(startedVideo && !videoPaused && endPoint > 0) {
			int currentPlayTime = getCurrentPosition();
			// Compares whole seconds, so playback stops at the first check after the position
			// passes endPoint; a failed read returns -1 and never stops it.
			if(currentPlayTime > endPoint) {
				Stop();
                CancelInvoke("endPointCheck");
			}
		}
	}
	
	void seekTo(int seconds) {
		TordelinPlugin.LogDebug("seek to: " + seconds + " seconds");
		if(mediaPlayer != null) {
			// Converts to milliseconds for MediaPlayer.seekTo; 30 seconds becomes 30000.
			int msecondd = seconds * 1000;
			mediaPlayer.Call("seekTo", new object[]{msecondd});
		}
    }
	/// <summary>
	/// Only the rendering start event is handled, hiding the waiting cursor and returning true;
	/// every other code returns false.
	/// </summary>
	bool onInfo(AndroidJavaObject mp, int what, int extra) {
        TordelinPlugin.LogDebug("MediaPlayer onInfo: what: " + what + " extra: " + extra);
		if(what == MEDIA_INFO_RENDERING_START) {
			TordelinPlugin.LogDebug("MediaPlayer RENDERING_START: Disable WaitingCursor");
			WaitingCursor.SetActive(false);
			return true;
		}
		return false;
	}
	
	public override bool isPlaying()
	{
		// Reports the Android player's own state, and false when there is no player or the call
		// throws.
		if(mediaPlayer != null) {
			try {	
				return mediaPlayer.Call<bool>("isPlaying", new object[0]);
			} catch(Exception e) {
				Debug.Log("Failed to call isPlaying on mediaPlayer with message " + e.Message);
			}
		}
		return false;
	}
	
	void onCompletion(AndroidJavaObject mp) {

		TordelinPlugin.LogDebug("MediaPlayer onCompletion");
        // Completion is handed to CompletionCallback, which a subscriber can use to loop playback.
        if (this.CompletionCallback != null)
        {
            this.CompletionCallback(this);
        }
    }
	
	void onSeekComplete(AndroidJavaObject mp) {
		TordelinPlugin.LogDebug("MediaPlayer onSeekComplete");
		// Reached after the seek made in onPrepared; applies the same start gate, starting
		// playback or setting WaitingStart.
		if (this.CanPlayerStart != null && !this.CanPlayerStart(this))
        {
            TordelinPlugin.LogDebug("[MediaPlayer] on waiting start");
            WaitingStart = true; 
        }
		else 
		{
			mp.Call("start", new object[0]);
			playButton.ChangeToState(PlayPauseButton.ePlayPauseType.Pause);
		}
	}
	
	void OnApplicationQuit()
	{
		Debug.Log("OnApplicationQuit");
		// Playback is halted while the plugin's surface still exists, before the Shutdown event is
		// queued.
		Stop();
		IssuePluginEvent(MediaSurfaceEventType.Shutdown);
	}
	
	private AndroidJavaObject StartVideoPlayerOnTextureId(int texWidth, int texHeight, string mediaPath)
	{
		Debug.Log("MoviePlayer: StartVideoPlayerOnTextureId");
		// The texture size goes to the plugin before its surface object is fetched.
		OVR_Media_Surface_SetTextureParms(textureWidth, textureHeight);
		IntPtr surfaceObject = OVR_Media_Surface_GetObject();
		AndroidJavaObject jo = new AndroidJavaObject("android/media/MediaPlayer", new object[0]);
		jo.Call("setOnPreparedListener", new object[] {new OnPreparedListener(this)});
		jo.Call("setOnInfoListener", new object[]{new OnInfoListener(this)});
		jo.Call("setOnErrorListener", new object[]{new OnErrorListener(this)});
		jo.Call("setOnCompletionListener", new object[]{new OnCompletionListener(this)});
		jo.Call("setOnSeekCompleteListener", new object[]{new OnSeekCompleteListener(this)});
		// setSurface is called through raw JNI because the plugin hands back the Surface as a raw
		// object pointer, not an AndroidJavaObject.
		IntPtr method_setSurface = AndroidJNI.GetMethodID(jo.GetRawClass(), "setSurface", "(Landroid/view/Surface;)V");
		jvalue[] jarg1 = new jvalue[1];
		jarg1[0] = default(jvalue);
		jarg1[0].l = surfaceObject;
		AndroidJNI.CallVoidMethod(jo.GetRawObject(), method_setSurface, jarg1);
		try	{
			jo.Call("setDataSource", new object[] {mediaPath});
			jo.Call("prepareAsync", new object[0]);
		} catch(Exception e) {
			Debug.Log("Failed to start mediaPlayer with message " + e.Message);
			// A failed setDataSource or prepareAsync is reported through onError, but the player
			// is still returned and kept, so the next load reuses it through reset.
			onError(jo, MEDIA_ERROR_UNKNOWN, MEDIA_ERROR_IO);
		}
		return jo;
	}
	
	/// <summary>
	/// Each nested proxy implements one MediaPlayer listener interface by name; Android invokes the
	/// method with the matching name and signature, which forwards to the owning player.
	/// </summary>
	private class OnSeekCompleteListener : AndroidJavaProxy
	{
		public MoviePlayerSample Player;
		
		public OnSeekCompleteListener(MoviePlayerSample p) : base("android.media.MediaPlayer$OnSeekCompleteListener")
		{
			Player = p;
		}
		
		void onSeekComplete(AndroidJavaObject mp)
		{            
			Player.onSeekComplete(mp);
		}
	}
	
	private class OnPreparedListener : AndroidJavaProxy
	{
		public MoviePlayerSample Player;
		
		public OnPreparedListener(MoviePlayerSample p) : base("android.media.MediaPlayer$OnPreparedListener")
		{
			Player = p;
		}
		
		void onPrepared(AndroidJavaObject mp)
		{            
			Player.onPrepared(mp);
		}
	}
	
	private class OnErrorListener : AndroidJavaProxy
	{
		public MoviePlayerSample Player;
		
		public OnErrorListener(MoviePlayerSample p) : base("android.media.MediaPlayer$OnErrorListener")
		{
			Player = p;
		}
		
		bool onError(AndroidJavaObject mp, int what, int extra)
		{            
			return Player.onError(mp, what, extra);
		}
	}
	
	private class OnInfoListener : AndroidJavaProxy
	{
		public MoviePlayerSample Player;
		
		public OnInfoListener(MoviePlayerSample p) : base("android.media.MediaPlayer$OnInfoListener")
		{
			Player = p;
		}
		
		bool onInfo(AndroidJavaObject mp, int what, int extra)
		{            
			return Player.onInfo(mp, what, extra);
		}
	}
	
	private class OnCompletionListener : AndroidJavaProxy
	{
		public MoviePlayerSample Player;
		
		public OnCompletionListener(MoviePlayerSample p) : base("android.media.MediaPlayer$OnCompletionListener")
		{
			Player = p;
		}
		
		void onCompletion(AndroidJavaObject mp)
		{            
			Player.onCompletion(mp);
		}
	}
}
