/*
 * Drives a panorama viewer. A DataSourceExplorer acts as a cursor over the current source, and
 * navigation (next/prev, jumps, slide show, recommendations, back button) is turned into
 * LoadPanoItem calls. Local PanoImageFiles go straight to the PanoLoader, while MediaDataEntry
 * files are downloaded first. When the loader reports the texture named by pendingDisplayFile, the
 * double-buffered TexData is swapped and shown on the cubemap or the sphere, and the predicted
 * next item is preloaded. displayedItem and displayedSourceExplorer record what is actually on
 * screen, apart from Explorer, so the back button can put the cursor back on it. Awake wires every
 * callback and creates panoLoader, so the other members rely on it having run.
 */
using UnityEngine;
using UnityEngine.UI;
using Evmeria.Tordelin;
using Evmeria.Tordelin.Api;
using Evmeria.Tordelin.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using Fabric.Crashlytics;

public class PhotoShpereBase : MonoBehaviour
{
	/// <summary>
	/// Eye indices 0 and 1; EYE_MAX is the number of eyes.
	/// </summary>
	public static int EYE_LEFT = 0;
	public static int EYE_RIGHT = 1;
	public static int EYE_MAX = 2;

	public SphereController sphere;
	public DataSourceExplorer Explorer;

	public delegate void AlbumChangeCallback(AlbumDataEntry album);

	public delegate void MediaChangeCallback(MediaDataEntry media);

	public event AlbumChangeCallback OnAlbumChanged = delegate {};
	public event MediaChangeCallback OnMediaChanged = delegate {};
	public event Action<MediaDataEntry> OnMediaDisplayed;
	public event Action<MediaDataEntry> OnPreloadedMedia;
	public event Action<IPanoImageItem> OnItemChanged;
	public event Action<IPanoImageItem> OnItemDisplayed;

	public SceneCanvas SceneCanvasRef;
	/// <summary>
	/// File whose texture is awaited for display. OnTextureLoaded ignores any other file, such as a
	/// finished preload. It is cleared in OnTextureUploadFinished, and BlackScreen_OnDisplayChanged
	/// reads null as "nothing loading".
	/// </summary>
	private PanoImageFile pendingDisplayFile;
	/// <summary>
	/// Item expected to be shown next. It is preloaded once the current item is displayed, and a
	/// finished preload download is used only if this still points at the same entry.
	/// </summary>
	private IPanoImageItem predictionNextItem;

	/// <summary>
	/// Two texture buffers: the loader fills the load buffer and Swap makes it the render buffer.
	/// </summary>
	public DoubleBufferedTextureData TexData = new DoubleBufferedTextureData();
	public GameObject DownloadingIndicator;
	public InfoCanvas InfoCanvasRef;
	private PanoLoader panoLoader;

	/// <summary>
	/// Item really on screen. It can lag Explorer.CurrentItem while a download or texture load is
	/// pending.
	/// </summary>
	private IPanoImageItem displayedItem;
	private DataSourceExplorer displayedSourceExplorer;

	public CubemapController cubemapController;
	/// <summary>
	/// Chooses cubemapController or sphere for display and focus changes; reset from each displayed
	/// file's isCubemap.
	/// </summary>
	private bool displayAsCubemap;

	public static readonly string PREFS_PREMIUM_BUY_ALBUM_ID_KEY = "PREFS_PREMIUM_BUY_ALBUM_ID_KEY";
	public static readonly string PREFS_PREMIUM_BUY_MEDIA_ID_KEY = "PREFS_PREMIUM_BUY_MEDIA_ID_KEY";

	PhotoSlide slide;
	public AlbumRecommend recommend;
	public GuideController guide;
	public TipUI tip;
	public RemoveHeadsetTipUI removeHeadsetUI;
	/// <summary>
	/// True means the next time the end of an album is reached, the info canvas is shown instead of
	/// moving on.
	/// </summary>
	private bool shouldShowNextPageTip = true;

	public PlaybackManager playback;
	public BlackScreenTips blackScreen;

	protected virtual void Awake ()
	{
		TordelinPlugin.LogDebug("system: " + Application.platform);
		TordelinPlugin.LogDebug ("scene ref: " + this.SceneCanvasRef);
		// Starting on an empty source gives Explorer and displayedSourceExplorer non-null values
		// before any real source is chosen.
		Explorer = new DataSourceExplorer (DataSourceManager.Instance.EmptySource ());
		displayedSourceExplorer = Explorer;

		ApiCentral.Init ();
		LoginManager.Init ();
		if (!LoginManager.isLogin) {
			TordelinPlugin.LogDebug ("TODO: Cross app communication to access shared account information.");
			string sharedData = null;
			if (sharedData != null && sharedData.Length > 0)
				LoginManager.LoginWithSharedData (sharedData);
		} else {
			LoginManager.RefreshMainUser ();
		}

		FlurryInUnity.LogEvent (FlurryInUnity.EVENT_APP_STARTED);
		ApiLocalStorage.LoadData ();

		slide = GetComponent<PhotoSlide> ();
		slide.OnChangeCallback += OnSlideChange;
		recommend.OnTapAlbumRecommend += OnTapAlbumRecommend;
		playback.Player.CompletionCallback += OnPlayingCompletion;
		playback.PreventStart += PreventAudioStart;
		InfoCanvasRef.OnVisibiltyChanged += OnInfoCanvasVisibiltyChanged;
		InfoCanvasRef.OnCanvasWillShown += OnInfoCanvasWillShown;

		// The loader writes decoded textures into TexData, and its OnTextureLoaded event drives
		// the whole display path below.
		panoLoader = new PanoLoader (TexData);
		panoLoader.OnTextureLoaded += OnTextureLoaded;

		blackScreen.OnDisplayChanged += BlackScreen_OnDisplayChanged;
		displayAsCubemap = true;
	}

	private void Start()
	{
		StartCoroutine(repositionMenu());
	}

	/// <summary>
	/// Waits for the next fixed-update step before repositioning the scene canvas, so it runs after
	/// Start has returned.
	/// </summary>
	private IEnumerator repositionMenu(){
		yield return new WaitForFixedUpdate();
		this.SceneCanvasRef.Reposition();
	}

	public void SetDataSource (IPanoImageItemDataSource source)
	{
		// Only replaces the cursor: nothing is loaded and displayedSourceExplorer keeps the old
		// explorer.
		Explorer = new DataSourceExplorer (source);
	}

	/// <summary>
	/// Uses exact type comparison, so subclasses of the two handled types, or any other item type,
	/// give null.
	/// </summary>
	protected string CurrentItemFilePath ()
	{
		IPanoImageItem item = Explorer.CurrentItem ();
		if (item == null)
			return null;
		if (item.GetType () == typeof(PanoImageFile)) {
			return ((PanoImageFile)item).Path;
		} else if (item.GetType () == typeof(MediaDataEntry)) {
			return ((MediaDataEntry)item).MediaFileForShpere().file.CachedFilePath;
		}
		return null;
	}

	private void OnInfoCanvasVisibiltyChanged (bool visible)
	{
		// Returns to the full stereo view only when the label has fully faded, the displayed item
		// is stereo and the scene menu is hidden.
		if (InfoCanvasRef.FadeAlpha == 0 && this.isStereo() && SceneCanvasRef.CanvasVisible == SceneCanvas.Visibility.Hidden) {
			if (displayAsCubemap) {
				cubemapController.Show ();
				cubemapController.FocusMono = false;
			} else {
				sphere.Show ();
				sphere.FocusMono = false;
			}
		}
	}

	private bool isStereo()
	{
		MediaDataEntry mda = displayedItem as MediaDataEntry;
		return mda != null && mda.IsStereo();
	}

	/// <summary>
	/// While the label is visible over a stereo item, the active surface is switched to FocusMono.
	/// If the canvas starts showing from fully faded, the recommendation panel is refreshed.
	/// </summary>
	private void OnInfoCanvasWillShown ()
	{
		if (this.isStereo()) {
			if (displayAsCubemap) {
				cubemapController.FocusMono = true;
			} else {
				sphere.FocusMono = true;
			}
		}
		if (InfoCanvasRef.FadeAlpha == 0f) {
			ShowRecommendIfOnLast ();
		}
	}

	public void LoadPrevPano ()
	{
		FlurryInUnity.LogEvent (FlurryInUnity.EVENT_PREV_PANO);
		IPanoImageItem item = Explorer.PrevItem ();
		if (item == null)
			return;

		// PrevItem has already moved the cursor onto a folder, so it is moved forward again and no
		// folder is ever displayed from here.
		if (item.GetType () == typeof(PanoFolder)) {
			Explorer.NextItem ();
			return;
		}

		ShowLikePanel (false);

		LoadPanoItem (item);

		// Predicts that the user keeps browsing backwards, so the item before this one is
		// preloaded.
		predictionNextItem = Explorer.GetPrevItem ();
	}

	/// <summary>
	/// Only PanoImageFile and MediaDataEntry (exact types) are preloaded; videos and other items
	/// are ignored.
	/// </summary>
	protected void PreloadItem (IPanoImageItem item)
	{
		if (item.GetType () == typeof(PanoImageFile)) {
			TordelinPlugin.LogDebug ("preloading pano photo: " + item.LocalPath ());
			this.PreLoadPano (item as PanoImageFile);
		} else if (item.GetType () == typeof(MediaDataEntry)) {
			this.PreloadMediaData (item as MediaDataEntry);
		}
	}

	/// <summary>
	/// Goes through LoadPanoAtIdx, which does nothing if the cursor is already at index 0; a
	/// one-item album is therefore not reloaded.
	/// </summary>
	private void LoadFirstPano ()
	{
		LoadPanoAtIdx (0);
		predictionNextItem = Explorer.GetNextItem ();
	}

	public void JumpToItem (IPanoImageItem item, float yaw)
	{
		// The yaw is set before loading so the new pano appears at that heading; the orientation
		// component is optional.
		var orientation = GetComponent<PanoOrientation> ();
		if (orientation != null) {
			orientation.PanoYaw = yaw;
		}

		Explorer.GotoItem (item);
		LoadPanoItem (item);
	}

	public void JumpToMediaId (string id, float yaw)
	{
		// Does nothing for non-album sources or an unknown id; the first media with a matching id
		// wins.
		AlbumDataEntry album = Explorer.DataSource as AlbumDataEntry;
		if (album != null) {
			foreach (MediaDataEntry m in album.medias) {
				if (m.id.Equals (id)) {
					JumpToItem (m, yaw);
					break;
				}
			}
		}
	}

	public bool CanLoadNextPano ()
	{
		// Navigation is blocked while an in-app purchase runs, and non-premium users stay on
		// premium content.
		if (IapProcess.Instance.Working || Explorer == null || Explorer.CurrentItem () == null) {
			return false;
		}
		IPanoImageItem item = Explorer.CurrentItem ();
		if (item.GetType () == typeof(MediaDataEntry)) {
			MediaDataEntry mda = item as MediaDataEntry;
			if (mda.IsPremiumContent && !LoginManager.IsPremium) {
				return false;
			}
		}
		return true;
	}

	public void LoadNextPano ()
	{
		if (Explorer == null)
			return;

		if (!CanLoadNextPano ()) {
			return;
		}

		FlurryInUnity.LogEvent (FlurryInUnity.EVENT_NEXT_PANO);
		var album = Explorer.DataSource as AlbumDataEntry;

		// NextItem advances the cursor and returns null when there is no next item.
		IPanoImageItem item = Explorer.NextItem ();

		// end of album
		if (item == null && Explorer.NumberOfItems () >= 1) {
			// Non-album sources stop here. Albums show the tip once. After that, Cardboard returns
			// to the menu and other devices wrap to the first item.
			if (album == null)
				return;

			if (shouldShowNextPageTip) {
				shouldShowNextPageTip = false;
				InfoCanvasRef.ShowAnimated ();
				ShowLikePanel (true);
				recommend.gameObject.SetActive (false);
				InfoCanvasRef.CancelDelayHidden ();
			} else if (VRSDKManager.IsCardboardDevice) {
                HandleBackButtonShortPress();
            } else {
				LoadFirstPano ();
				ShowLikePanel (false);
			}
			return;
		}

		// Any ordinary move re-arms the tip, except for non-album sources and hotspot albums. For
		// example, moving from item 2 to 3 of a plain album arms it, so reaching the end then
		// shows the info canvas.
		shouldShowNextPageTip = true;
		if (album == null || (album != null && album.HasHotspot)) {
			shouldShowNextPageTip = false;
		}

		ShowLikePanel (false);

		// NextItem landed on a folder, so the cursor is stepped back and nothing loads.
		if (item.GetType () == typeof(PanoFolder)) {
			Explorer.PrevItem ();
			return;
		}

		TordelinPlugin.LogDebug ("loading next pano photo: " + item.LocalPath ());

		LoadPanoItem (item);
		predictionNextItem = Explorer.GetNextItem ();
	}

	public void LoadPanoAtIdx (int idx)
	{
		// Already at idx means no reload; an out-of-range idx gives null and nothing happens.
		if (Explorer.CurrentItemIndex () == idx) {
			return;
		}

		var item = Explorer.GotoItemAtIndex (idx);
		if (item == null) {
			return;
		}

		LoadPanoItem (item);
	}

	private void DidLoadLastItem ()
	{
	}

	private bool isAlbumSource ()
	{
		return Explorer.DataSource.GetType () == typeof(AlbumDataEntry);
	}

	private bool isLastItem ()
	{
		return Explorer.GetNextItem () == null;
	}

	bool SlideWaitingAudioFinish = false;

	public void LoadPanoItem (IPanoImageItem item)
	{
		// The slide is paused for every load. TextureUpdateDone or the black-screen handler turns
		// it back on.
		slide.enabled = false;
		SlideWaitingAudioFinish = false;

		// Start time read by StereoDelayTextureDone to limit how long a stereo label stays up.
		loadItemStartTime = Time.time;

		// Albums and folders are containers, not displayable; the slide stays disabled.
		if (item.GetType () == typeof(AlbumDataEntry) || item.GetType () == typeof(PanoFolder)) {
			return;
		}

		// The recommendation panel stays only for a remote source on its last item.
		if (Explorer.IsLocalSource () || Explorer.CurrentItemIndex () < Explorer.NumberOfItems () - 1) {
			recommend.gameObject.SetActive (false);
		}

		if (!InfoCanvasRef.CanSeenByMainCamera ()) {
			InfoCanvasRef.Reposition ();
		}

		// The label is shown by default. Off Cardboard, a media entry needs a non-empty title, no
		// earlier display and mono content. For example, a titled mono entry shows its label the
		// first time, but after LoadDownloadedFile sets DisplayOnce, reloading it does not.
		bool shownlabel = true;

		if (!VRSDKManager.IsCardboardDevice) {
			if (item.GetType () == typeof(MediaDataEntry)) {
				MediaDataEntry mda = item as MediaDataEntry;
				shownlabel = (mda.Title ().Length > 0) && !mda.DisplayOnce && !mda.IsStereo ();
			}
		}
		if (shownlabel) {
			InfoCanvasRef.ShowAnimated ();
		}

		if (item.GetType () == typeof(PanoImageFile)) {
			PanoImageFile pif = item as PanoImageFile;
			// Stereo content fades in and fills the info canvas up front, before the texture is
			// ready.
			if (pif.isStereoPanoType ()) {
				Fader.Instance.StartFadeIn (null);
				InfoCanvasRef.UpdateWithItem (item);
			}

			// A local file counts as displayed at once, while a media entry sets displayedItem
			// only in LoadDownloadedFile after its download.
			displayedItem = pif;
			displayedSourceExplorer = Explorer;
			this.LoadPanoFile (item as PanoImageFile);
		} else if (item.GetType () == typeof(MediaDataEntry)) {
			MediaDataEntry ent = item as MediaDataEntry;
			if (ent.IsStereo ()) {
				Fader.Instance.StartFadeIn (null);
				InfoCanvasRef.UpdateWithItem (item);
			}

			this.LoadMediaData (item as MediaDataEntry);
		} else if (item.GetType () == typeof(VideoItem) || item.GetType () == typeof(YoutubeItem)) {
			InfoCanvasRef.UpdateWithItem (item);
			displayedItem = item;

			sphere.Hide();
			cubemapController.Hide();
		}
		// Fires for every non-container item as soon as loading starts, not when it is shown.
		if (OnItemChanged != null) {
			OnItemChanged.Invoke (item);
		}
	}

	/// <summary>
	/// Warms the loader with the file of a likely next entry. Non-album sources and files already
	/// downloading are skipped.
	/// </summary>
	public void PreloadMediaData (MediaDataEntry entry)
	{
		MediaFileEntry mf = entry.MediaFileForShpere ();
		AlbumDataEntry album = Explorer.DataSource as AlbumDataEntry;
		if (album == null)
			return;
		if (mf.isDownloading) {
			return;
		}
		PanoImageFile pif = mf.panoImage (entry);
		if (!mf.isDownloaded ()) {
			mf.Download (album.id, (MediaFileEntry obj, string err) => {
				// The download can finish after the user moved elsewhere, so it is preloaded only
				// if it is still the predicted item.
				if (this.predictionNextItem == entry) {
					PreLoadPano (pif);
				}
			});
		} else {
			PreLoadPano (pif);
		}
		// Raised when the preload starts, before any download has finished.
		if (OnPreloadedMedia != null)
			OnPreloadedMedia (entry);
	}

	/// <summary>
	/// Shows a media entry whose file is on disk. It marks it as shown, sets the premium buy
	/// button, makes it displayedItem and loads its pano. It then sends a view counter, and only a
	/// successful response increments the album's local viewCount.
	/// </summary>
	protected void LoadDownloadedFile (MediaFileEntry mf, MediaDataEntry entry)
	{
		entry.DisplayOnce = true;
		DownloadingIndicator.SetActive (false);

		var userHasPremium = LoginManager.IsPremium;
		bool needShowBuyPremiumButton = entry.IsPremiumContent && !userHasPremium;
		InfoCanvasRef.ShowPremiumBuy (needShowBuyPremiumButton);

		var pano = mf.panoImage(entry);
		TordelinPlugin.LogDebug ("will load " + pano.Path);
		displayedItem = entry;
		displayedSourceExplorer = Explorer;
		LoadPanoFile(pano);

		MediaDataEntry media = entry;
		ApiCentral.SendCounterBatchRequest (true, media.Album.id, media.id, (req, resp, success) => {
			TordelinPlugin.LogDebug ("SendCounterBatchRequest done");
			if (success) {
				media.Album.viewCount++;
			}
		});
	}

	/// <summary>
	/// OnMediaChanged fires first, before any download. A downloaded file displays at once.
	/// Otherwise the label and indicator are shown while the file downloads, and the result is
	/// shown only after decoding.
	/// </summary>
	public void LoadMediaData (MediaDataEntry entry)
	{
		OnMediaChanged (entry);

		MediaFileEntry mf = entry.MediaFileForShpere ();
		AlbumDataEntry album = Explorer.DataSource as AlbumDataEntry;
		if (mf.isDownloaded ()) {
			DownloadingIndicator.SetActive (false);
			this.LoadDownloadedFile (mf, entry);
		} else {
			TordelinPlugin.LogDebug ("will download " + mf.file.id);

			DownloadingIndicator.SetActive (true);
			this.InfoCanvasRef.ShowAnimated ();
			this.InfoCanvasRef.CancelDelayHidden ();
			mf.Download (album.id, (obj, err) => {
				// A stale download is dropped if the cursor has moved to another item or the menu
				// has been opened since.
				if (Explorer.CurrentItem() != entry)
				{
					return;
				}
				if (SceneCanvasRef.IsVisible()) {
					return;
				}
				// download failed
				if (!obj.isDownloaded())
				{
					DownloadingIndicator.SetActive (false);
					// A failed download with an empty error message only hides the indicator.
					if (!String.IsNullOrEmpty(err)) {
						this.ShowError(err);
					}
					return;
				}
				// successfully downloaded file
				mf.panoImage(entry).Decode(p=>{
					DownloadingIndicator.SetActive (false);
					this.LoadDownloadedFile(mf, entry);
				});
			});
		}
	}

	/// <summary>
	/// The error replaces the label title text, so the next UpdateWithItem overwrites it.
	/// </summary>
	private void ShowError (string err)
	{
		TordelinPlugin.LogDebug ("show error");
		InfoCanvasRef.Title.text = err;
		InfoCanvasRef.ShowAnimated ();
	}

	//==============================================
	public void LoadPanoForSourceAtIdx (IPanoImageItemDataSource source, int idx)
	{
		// With a new source, a fresh explorer is built, the item at idx is loaded, the next item
		// is predicted and the canvas is switched to album or local mode. With the same source,
		// the current index only re-raises events through Reenter, and any other index loads
		// normally.
		if (source is AlbumDataEntry) {
			guide.showSwipeGuide ();
		}
		TordelinPlugin.LogDebug ("LoadPanoForSourceAtIdx" + source + " idx:" + idx);
		TordelinPlugin.LogDebug ("origin: " + Explorer.DataSource + " new: " + source);

		if (source != Explorer.DataSource) {
			TordelinPlugin.LogDebug ("change to data source " + source);
			TordelinPlugin.LogDebug ("count:" + source.Count ());
			// displayedSourceExplorer still points at the old explorer until a file from this
			// source is displayed, so the back button can restore it.
			Explorer = new DataSourceExplorer (source);

			if (source.GetType () == typeof(AlbumDataEntry)) {
				OnAlbumChanged (source as AlbumDataEntry);
			}

			IPanoImageItem item = Explorer.GotoItemAtIndex (idx);
			if (item != null) {
				TordelinPlugin.LogDebug ("will load item " + item);
				LoadPanoItem (item);
				predictionNextItem = Explorer.GetNextItem ();
			}

			if (source.GetType () == typeof(AlbumDataEntry)) {
				var album = source as AlbumDataEntry;

				InfoCanvasRef.UpdateForAlbum ();
				recommend.SetRecommendForAlbum (album);
				recommend.gameObject.SetActive (false);
			} else {
				InfoCanvasRef.UpdateForLocalFile ();
				recommend.gameObject.SetActive (false);
			}
		} else {
			TordelinPlugin.LogDebug ("data source not changed, load idx:" + idx);
			recommend.gameObject.SetActive (false);
			if (source.GetType () == typeof(AlbumDataEntry)) {
				OnAlbumChanged (source as AlbumDataEntry);
			}
			if (Explorer.CurrentItemIndex () == idx) {
				this.Reenter ();
			} else {
				LoadPanoAtIdx (idx);
			}
		}
	}

	/// <summary>
	/// Re-raises the change events for the current item without reloading its texture. The media
	/// events fire only when the source is an album.
	/// </summary>
	public void Reenter ()
	{
		var item = Explorer.CurrentItem ();
		if (item != null && OnItemChanged != null) {
			OnItemChanged.Invoke (item);
		}
		if (Explorer.DataSource.GetType () != typeof(AlbumDataEntry)) {
			return;
		}
		MediaDataEntry mda = item as MediaDataEntry;
		if (mda != null) {
			OnMediaChanged (mda);
			if (OnMediaDisplayed != null) {
				OnMediaDisplayed (mda);
			}
		}
	}

	/// <summary>
	/// Audio is held back while the black screen shows, or while the album's first media file is
	/// not yet downloaded.
	/// </summary>
	private bool PreventAudioStart()
	{
		if (blackScreen.display)
		{
			return true;
		}

		AlbumDataEntry album = Explorer.DataSource as AlbumDataEntry;
		if (album != null)
		{
			MediaDataEntry md = album.PanoImageItemAt(0) as MediaDataEntry;
			if (md != null && !md.MediaFileForShpere().isDownloaded())
			{
				return true;
			}
		}
		return false;
	}

	protected void PreLoadPano (PanoImageFile pi)
	{
		this.panoLoader.LoadFile (pi);
	}

	private void PreloadPendingItem ()
	{
		if (predictionNextItem != null) {
			PreloadItem (predictionNextItem);
		}
	}

	/// <summary>
	/// Shows the surface that matches displayAsCubemap, hiding the other. It hides labels with no
	/// title or stereo content, then preloads the predicted item. Next it fades out, re-enables the
	/// slide unless the black screen shows, and raises the displayed events.
	/// </summary>
	private void TextureUpdateDone ()
	{
		if (displayAsCubemap) {
			sphere.Hide ();
			cubemapController.FocusMono = false;
			cubemapController.Show();
		} else {
			cubemapController.Hide ();
			sphere.Show ();
			sphere.FocusMono = false;
		}

		MediaDataEntry mda = displayedItem as MediaDataEntry;
		if (mda != null) {
			// audio track with no display text or stereo, hide label
			if (mda.Title ().Length == 0 || mda.IsStereo()) {
				InfoCanvasRef.HideAnimated ();
			}
		}

		PreloadPendingItem ();

		Fader.Instance.StartFadeOut ((fader, finish) => {

		});
		slide.enabled = !this.blackScreen.display;
		// Calls DidLoadLastItem when no item follows the current one.
		if (Explorer.GetNextItem () == null) {
			DidLoadLastItem ();
		}
		if (OnItemDisplayed != null) {
			OnItemDisplayed (displayedItem);
		}
		if (OnMediaDisplayed != null && mda != null) {
			OnMediaDisplayed (mda);
		}
	}

	/// <summary>
	/// There are three cases. If the loader already holds this file and has finished, for example a
	/// preloaded next item, it is displayed synchronously. If the load is still running, the file
	/// waits for OnTextureLoaded. Otherwise a new load starts with the indicator shown.
	/// </summary>
	protected void LoadPanoFile (PanoImageFile pi)
	{
		TordelinPlugin.LogDebug ("will load pano file: " + pi.LocalPath ());
		this.pendingDisplayFile = pi;
		if (this.panoLoader.content == pi) {
			if (!this.panoLoader.Loading) {
				this.OnTextureLoaded (this.panoLoader, pi);
			} else {
				InfoCanvasRef.ShowAnimated ();
			}
		} else {
			DownloadingIndicator.SetActive (true);
			this.InfoCanvasRef.ShowAnimated ();
			this.panoLoader.LoadFile (pi);
		}
	}

	private void OnTextureLoaded (PanoLoader loader, PanoImageFile content)
	{
		// Textures for files other than the awaited one, such as preloads, are ignored here.
		if (this.pendingDisplayFile == content) {
			DownloadingIndicator.SetActive (false);

			MediaDataEntry mda = displayedItem as MediaDataEntry;
			// Stereo items with a title keep their label up for a while before the view switches.
			if (isStereo () && mda != null && mda.Title ().Length > 0) {
				InfoCanvasRef.ShowAnimated ();
				StartCoroutine (StereoDelayTextureDone (content));
			} else {
				this.OnTextureUploadFinished (content);
			}
		}
	}

	private float loadItemStartTime;

	/// <summary>
	/// Waits one frame, then until the label has faded or 3.5 s have passed since
	/// loadItemStartTime. For example, with a load at t=10.0 and the label still visible at t=13.5,
	/// the label is hidden and the texture is shown.
	/// </summary>
	private IEnumerator StereoDelayTextureDone (PanoImageFile content)
	{
		if (this.pendingDisplayFile != content) {
			// some new manipulation happened
			yield break;
		}

		yield return null;
		float timePassed = Time.time - loadItemStartTime;
		// we should hide the info canvas if displayed more than 3.5 seconds
		while (InfoCanvasRef.FadeAlpha > 0.0001 && timePassed < 3.5f) {
			yield return null;
			timePassed = Time.time - loadItemStartTime;
		}
		if (InfoCanvasRef.FadeAlpha > 0.0001) {
			InfoCanvasRef.HideAnimated ();
		}
		// Another item was asked for during the wait; its own load displays it.
		if (this.pendingDisplayFile != content) {
			yield break;
		}
		this.OnTextureUploadFinished (content);
	}

	private void OnTextureUploadFinished (PanoImageFile p)
	{
		// The loaded file is recorded on the load buffer before Swap turns it into the render
		// buffer.
		PanoTextureData loadTextureData = this.TexData.GetLoadTextureData ();
		loadTextureData.content = p;

		// Clearing this first means a later OnTextureLoaded for the same file is ignored and the
		// black-screen handler may restart the slide.
		pendingDisplayFile = null;
		this.TexData.Swap ();

		this.displayAsCubemap = p.isCubemap;
		// On Oculus the avatar overlay blending follows cubemap mode.
		if (VRSDKManager.IsOculusPlatform) {
			OvrAvatar.blendOVROverlay = displayAsCubemap;
		}
		var debugMode = DebugManager.isDebugMode;
		// In debug mode both surfaces keep their textures.
		if (p.isCubemap) {
			// gala_360 colud not release texture while displaying spheremap
			// so we must release the texture to avoid texture memory overhead
			if (!debugMode) {
				sphere.SetTextureData (null);
			}
			this.cubemapController.SetTextureData (this.TexData.GetRenderTextureData ());
		} else {
			if (!debugMode) {
				// see comment above
				cubemapController.SetTextureData (null);
			}
			sphere.SetTextureData (loadTextureData);
		}
		// UpdateWithItem refreshes the label for the item now on screen.
		this.InfoCanvasRef.UpdateWithItem(this.displayedItem);

		this.TextureUpdateDone ();
	}

	// 0 ~ 360
	public void SetRotation (float rotation)
	{
		TordelinPlugin.LogDebug ("set rotation:" + rotation);
		// Both surfaces are rotated so the inactive one matches when display switches between
		// them.
		cubemapController.SetRotation (rotation);
		sphere.SetRotation (rotation);
	}

	// -180 ~ 180
	public void SetYaw (float yaw)
	{
		// The -180..180 value is passed through unchanged.
		this.SetRotation (yaw);
	}

	/// <summary>
	/// Switches the current media entry to another file and reloads it through LoadMediaData; other
	/// item types are ignored.
	/// </summary>
	public void ChangePhotoResolution (bool reversed)
	{
		var item = Explorer.CurrentItem ();
		if (item.GetType () == typeof(MediaDataEntry)) {
			MediaDataEntry mda = item as MediaDataEntry;
			mda.ChangeShpereMediaFile (reversed);

			this.InfoCanvasRef.UpdateWithItem (item);
			this.LoadMediaData (item as MediaDataEntry);
		}
	}

	public void ChangeToPhotoResolution (MediaResourceSubType type, bool cubemap)
	{
		var item = Explorer.CurrentItem ();
		if (item.GetType () == typeof(MediaDataEntry)) {
			MediaDataEntry mda = item as MediaDataEntry;
			mda.ChangeShpereMediaFile (type, cubemap);

			this.InfoCanvasRef.UpdateWithItem (item);
			this.LoadMediaData (item as MediaDataEntry);
		}
	}

	/// <summary>
	/// Opens the scene menu. It returns false when blocked (purchase running, black screen) or when
	/// the menu is already visible, and true without acting when the canvas cannot fade in yet.
	/// Otherwise it restores the cursor to the displayed item, shows the surface behind the menu,
	/// hides labels, fades in the menu and clears the album.
	/// </summary>
	public bool HandleBackButtonShortPress ()
	{
		if (IapProcess.Instance.Working || BlackScreenTips.Instance.display) {
			return false;
		}
		if (SceneCanvasRef.IsVisible ()) {
			return false;
		}

		if (!SceneCanvasRef.CanFadeIn ()) {
			return true;
		}

		DownloadingIndicator.SetActive (false);

		// If the user moved to an item that never finished displaying, the explorer and cursor
		// return to the one on screen so the menu selection matches it.
		if (displayedItem != Explorer.CurrentItem ()) {
			if (displayedSourceExplorer != Explorer) {
				Explorer = displayedSourceExplorer;
			}
			if (displayedItem != null) {
				Explorer.GotoItem (displayedItem);	
				InfoCanvasRef.UpdateWithItem (displayedItem);
			}
		}
        
        // Album sources highlight the album cell; other sources highlight the displayed item.
        if (Explorer.DataSource.GetType() == typeof(AlbumDataEntry)) {
            SceneCanvasRef.UpdateCellSelection (Explorer.DataSource as IPanoImageItem);
        } else {
            SceneCanvasRef.UpdateCellSelection (displayedItem);
        }

        if (this.isStereo ()) {
			if (displayAsCubemap) {
				cubemapController.FocusMono = true;
			} else {
				sphere.FocusMono = true;
			}
		}
		if (displayAsCubemap) {
			cubemapController.Show();
		} else {
			sphere.Show ();
		}

		InfoCanvasRef.ShowLikePanel (false);
		InfoCanvasRef.ShowPremiumBuy (false);
		this.SlideWaitingAudioFinish = false;

		InfoCanvasRef.HideAnimated ();
		SceneCanvasRef.FadeIn ();

		// Null tells listeners that no album is active while the menu is open.
		this.OnAlbumChanged (null);

		Dictionary<string, string> flurryParameters = new Dictionary<string, string> ();
		flurryParameters.Add ("from", "back key");
		FlurryInUnity.LogEvent (FlurryInUnity.EVENT_VIEW_MAIN_MENU, flurryParameters, true);
		this.slide.enabled = false;

		return true;
	}

	public void OnPrevPanoButtonTap ()
	{
		this.LoadPrevPano ();
	}

	public void OnBackButtonTap ()
	{
		this.HandleBackButtonShortPress();
	}

	private void BlackScreen_OnDisplayChanged(bool display)
	{
		// The slide is resumed only if no texture is still pending display.
		if (!display && pendingDisplayFile == null)
		{
			slide.enabled = true;
		}
	}

	#region PlaybackManager
	private void OnPlayingCompletion (BasePlayer mp)
	{
		// Completes a slide step deferred by OnSlideChange until the playing audio ended.
		if (this.SlideWaitingAudioFinish) {
			TordelinPlugin.LogDebug ("music done, resume slide change");
			this.SlideWaitingAudioFinish = false;
			this.slideDoNextPano ();
		}
	}
	#endregion

	#region Slide

	private void slideDoNextPano ()
	{
		TordelinPlugin.LogDebug ("slide load next pano");
		FlurryInUnity.LogEvent (FlurryInUnity.EVENT_SLIDE_AUTO_NEXT_PANO);
		this.LoadNextPano ();
	}

	public bool CanAudioRestart ()
	{
		return !SlideWaitingAudioFinish;
	}

	/// <summary>
	/// Advances the slide show. Videos and hotspot albums are skipped, and nothing happens on the
	/// last item (no wrap). If the next media has audio content while audio is playing, the step is
	/// deferred to OnPlayingCompletion.
	/// </summary>
	public void OnSlideChange (PhotoSlide s)
	{
		VideoItem video = Explorer.CurrentItem () as VideoItem;
		if (video != null) {
			return;
		}

		YoutubeItem yt = Explorer.CurrentItem () as YoutubeItem;
		if (yt != null) {
			return;
		}

		AlbumDataEntry album = Explorer.DataSource as AlbumDataEntry;
		if (album != null && album.ContainsTaglinkWithType(TagLinkObjectType.Pano_Hotspot)) {
			return;
		}

		IPanoImageItem next = Explorer.GetNextItem ();
		MediaDataEntry nextMda = next as MediaDataEntry;
		if (next != null) {
			if (nextMda != null && nextMda.hasTaglinkBinContent && playback.isPlaying ()) {
				if (!this.SlideWaitingAudioFinish) {
					TordelinPlugin.LogDebug ("[slide] audio playing & next pano has audio. waiting current audio finish.");
				}
				this.SlideWaitingAudioFinish = true;
				return;
			}
			this.SlideWaitingAudioFinish = false;
			this.slideDoNextPano ();
		}
	}

	public void SlideButtonTapped (LabeledStateButton b)
	{
		Dictionary<string, string> flurryParameters = new Dictionary<string, string> ();
		// Logs YES when the slide is stopped, that is when this tap starts it.
		flurryParameters.Add ("enable", PhotoSlide.IsStopped ? "YES" : "NO");
		FlurryInUnity.LogEvent (FlurryInUnity.EVENT_SLIDE_BUTTON, flurryParameters, false);

		InfoCanvasRef.DelayHidden ();

		if (PhotoSlide.IsStopped) {
			TordelinPlugin.LogDebug ("play slide");
			this.slide.Play ();
			b.State = PhotoSlide.ButtonStatePause;
		} else {
			TordelinPlugin.LogDebug ("stop slide");
			this.slide.Stop ();
			// Stopping clears the deferred step so audio completion does not advance.
			SlideWaitingAudioFinish = false;
			b.State = PhotoSlide.ButtonStatePlay;
		}
	}

	#endregion

	#region Album Recommend

	public void HomeButtonPressed ()
	{
		FlurryInUnity.LogEvent (FlurryInUnity.EVENT_MORE_RECOMMEND_BUTTON);
		HandleBackButtonShortPress();
	}

	void OnTapAlbumRecommend (RecommendAlbumDataEntry ra)
	{
		Dictionary<string, string> flurryParameters = new Dictionary<string, string> ();
		flurryParameters.Add ("album", ra.id);
		FlurryInUnity.LogEvent (FlurryInUnity.EVENT_RECOMMEND_BUTTON, flurryParameters, false);
		ShowAlbumWithId (ra.id);
	}

	/// <summary>
	/// An unknown album, or one without loaded media, is fetched first. After its media tag links
	/// are queried it opens at index 0. A known album with media opens at once; the two branches
	/// never both run.
	/// </summary>
	public void ShowAlbumWithId (string albumId)
	{
		AlbumDataEntry album = DataSourceManager.FindAlbumWithId (albumId);

		if (album == null || !album.MediaLoaded) {
			DownloadingIndicator.SetActive (true);
			InfoCanvasRef.CancelDelayHidden ();

			ApiCentral.SendGetAlbumRequest (albumId, (BestHTTP.HTTPRequest req, BestHTTP.HTTPResponse resp, AlbumDataEntry anAlbum)=>{
				if (anAlbum != null) {
				    anAlbum.QueryMediaTagLink(obj =>{
                        DownloadingIndicator.SetActive (false);
                        this.LoadPanoForSourceAtIdx (anAlbum, 0);
                    });
				} else {
					DownloadingIndicator.SetActive (false);
				}
			}, true);
		}

		if (album != null && album.MediaLoaded) {
			this.LoadPanoForSourceAtIdx (album, 0);
		}
	}

	public bool ShouldShownRecommend ()
	{
		// True only for a remote source on its last item.
		return !Explorer.IsLocalSource () && Explorer.CurrentItemIndex () == Explorer.NumberOfItems () - 1;
	}

	#endregion

	#region Emoji

	public void LikeButtonTapped (Button b)
	{
		InfoCanvasRef.CancelDelayHidden ();
		ShowLikePanel (true);
	}

	/// <summary>
	/// Only works for logged-in users on album sources. The emoji is stored on the album and the
	/// fav button is updated at once, without waiting for the request.
	/// </summary>
	public void SendLikeRequest (string stickerName)
	{
		AlbumDataEntry album = Explorer.DataSource as AlbumDataEntry;
		if (LoginManager.isLogin && album != null) {
			string emojiChars = EmojiItem.EmojiForStickerName (stickerName);
			album.favEmojiChars = emojiChars;
			TordelinPlugin.LogDebug (string.Format ("send album fav with id:{0} emoji:{1}", album.id, emojiChars));
			ApiCentral.SendAlbumFavRequest (album.id, emojiChars, (BestHTTP.HTTPRequest req, BestHTTP.HTTPResponse resp, FavDataEntry favData) => {
				if (favData != null) {
					TordelinPlugin.LogDebug (string.Format ("fav result:\n\tfavedAccId:{0}\n\ttargetAlbumId:{1}\n\tfavOrder:{2}\n\temojiChars:{3} ", favData.favedAccId, favData.targetAlbumId, favData.favOrder, favData.emojiChars));
				}
			});
			InfoCanvasRef.UpdateFavButton(album);
		}
	}

	public void ShowLikePanel(bool shown)
	{
		InfoCanvasRef.ShowLikePanel(shown);
	}

	public void OnTapEmojiLikeButton (Button button)
	{
		ShowLikePanel (false);
		InfoCanvasRef.DelayHidden ();
		ShowRecommendIfOnLast ();

		// The fav button takes the tapped emoji's sprite and states. The button must carry an
		// EmojiItem for its sticker name.
		InfoCanvasRef.FavButton.State1Normal = button.image.sprite;
		InfoCanvasRef.FavButton.State1Sprites = button.spriteState;
		InfoCanvasRef.FavButton.State = LabeledStateButton.ButtonState.Tapped;
		InfoCanvasRef.FavButton.Label.text = "liked";
		EmojiItem item = button.gameObject.GetComponent<EmojiItem> ();
		SendLikeRequest (item.StickerName);
	}

	private void ShowRecommendIfOnLast() {

		AlbumDataEntry album = Explorer.DataSource as AlbumDataEntry;

		// The recommendation panel appears only on the last item of a remote album without
		// hotspots.
		if (!Explorer.IsLocalSource () && Explorer.CurrentItemIndex() == Explorer.NumberOfItems()-1 
		    && album != null && !album.HasHotspot) {
			recommend.gameObject.SetActive(true);

		} else {
			recommend.gameObject.SetActive(false);
		}
	}

	#endregion

	#region Premium

	public void TapSixMonthsIAP ()
	{
		FlurryInUnity.LogEvent (FlurryInUnity.EVENT_IAP_BUTTON);
		DoIap ();
	}

	public void DoIap ()
	{
		// Stores the current album and media ids under the two PREFS keys. A failure, for example
		// a non-album source, is logged and reported, and checkout still proceeds.
		try {
			var media = Explorer.CurrentItem() as MediaDataEntry;
			var album = Explorer.DataSource as AlbumDataEntry;
			PlayerPrefs.SetString (PREFS_PREMIUM_BUY_ALBUM_ID_KEY, album.id);
			PlayerPrefs.SetString (PREFS_PREMIUM_BUY_MEDIA_ID_KEY, media.id);
		} catch (Exception e) {
			Debug.LogError("DoIap exception:"+e.StackTrace);
			Crashlytics.RecordCustomException("Save_premium_album_media_id", "exception on Save_premium_album_media_id", e.StackTrace);
		}

		InfoCanvasRef.HideAnimated ();

		// On Cardboard, checkout starts only after the remove-headset prompt calls back.
		if (VRSDKManager.IsCardboardDevice) {
			removeHeadsetUI.Show (() => {
				IapProcess.Instance.LaunchCheckoutFlow ();
			});
		} else {
			try {
				IapProcess.Instance.LaunchCheckoutFlow ();
			} catch (Exception e) {
				Crashlytics.RecordCustomException("LaunchCheckoutFlow Failed", "exception on LaunchCheckoutFlow", e.StackTrace);
			}
		}
	}

	public void TapRestoreSubscription ()
	{
		// Runs the same purchase flow as TapSixMonthsIAP; only the logged event differs.
		FlurryInUnity.LogEvent ("tap_restore_subscription");
		DoIap ();
	}

	private void ReloadCurrentItem ()
	{
		this.LoadPanoItem (Explorer.CurrentItem ());
	}

	/// <summary>
	/// Hides the buy button. For albums, it refreshes the album, reloads the current item and then
	/// reloads the scene feed; other sources only reload the feed. The callback runs after the feed
	/// reload.
	/// </summary>
	public void RefreshPremiumAlbum (Action callback)
	{
		TordelinPlugin.LogDebug ("RefreshPremiumAlbum");
		InfoCanvasRef.ShowPremiumBuy (false);
		AlbumDataEntry aAlbum = Explorer.DataSource as AlbumDataEntry;
		if (aAlbum != null) {
			aAlbum.Refresh (obj => {
				TordelinPlugin.LogDebug (" reload current album ");
				ReloadCurrentItem ();

				TordelinPlugin.LogDebug (" will reload current feed ");
				SceneCanvasRef.FocusReload (fobj => {
					TordelinPlugin.LogDebug (" reload current feed done ");
					callback ();
				});
			});
		} else {
			SceneCanvasRef.FocusReload (fobj => {
				TordelinPlugin.LogDebug (" reload current feed done ");
				callback ();
			});
		}
	}

	#endregion
}
