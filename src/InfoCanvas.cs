/*
 * Drives an info overlay for the item being viewed. Start hides the canvas and clears its texts,
 * and the UpdateWith methods fill the title, credit, index and like state according to the item's
 * type. ShowAnimated and HideAnimated fade the canvas through the Fader, and ShowAnimated can
 * schedule HideAnimated by name with Invoke, a timer that DelayHidden restarts and
 * CancelDelayHidden drops. Raycasting turns on only after a fade-in finishes and off after a
 * fade-out, and OnVisibiltyChanged fires from those fade callbacks.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Evmeria.Tordelin.Models;

[RequireComponent(typeof(Fader))]
public class InfoCanvas : Menu
{
	//UI Text
	public Text Title;          // title
	public Text PhotoIdx; // photo position (x/N)
	public Text ViewCount; // view count
	public Text FavCount; // like count
	public Text BodyText;   // body text

	public LabeledStateButton FavButton;
	public LabeledStateButton SlideButton;
	public LabeledStateButton BackButton;
	public LabeledStateButton PrevButton;
	public LabeledStateButton DebugButton;
	public HorizontalLayoutGroup buttonLayout;

	public EmojiLikePanel LikePanel;
	public GameObject InfoPanel;
	public PremiumBuyPanel BuyPanel;
	public Text PremiumSixMonthButtonText;

	/// <summary>
	/// Default liked-state sprites of FavButton, captured in Start so UpdateFavButton can restore
	/// them when no sticker button matches the album's emoji.
	/// </summary>
	private Sprite FavState1Normal;
	private SpriteState FavState1Sprites;

	// components
	private Fader fader;
	private Canvas _canvas;
	private CanvasGroup _canvasGroup;
	private CylinderGraphicRaycaster _raycaster;

	private bool premiumContent = false;

	/// <summary>
	/// Invoke and CancelInvoke look the method up by this string, so it must stay equal to
	/// HideAnimated's name.
	/// </summary>
	const string MethodName_Hide = "HideAnimated";
	/// <summary>
	/// Seconds the canvas stays up before the automatic hide; ShowAnimated adds the fade duration
	/// to it, DelayHidden does not.
	/// </summary>
	const float InfoCanvasVisiableDuration = 5.0f;

	public event Action OnCanvasWillShown;

	/// <summary>
	/// Called with true after a fade-in completes and with false after a fade-out completes, not
	/// when the fade starts.
	/// </summary>
	public Action<bool> OnVisibiltyChanged;

	// UnityEngine event methods //

	private void Start()
	{
		fader = gameObject.GetComponent<Fader>();
		if (fader == null)
			TordelinPlugin.LogError("Couldn't found required component: Fader");

		_canvas = GetComponent<Canvas>();
		_canvasGroup = GetComponent<CanvasGroup>();
		_raycaster = GetComponent<CylinderGraphicRaycaster>();

		_canvas.enabled = false;
		_canvasGroup.alpha = 0;


		ViewCount.text = string.Empty;
		FavCount.text = string.Empty;
		Title.text = string.Empty;
		BodyText.text = string.Empty;
		PhotoIdx.text = string.Empty;

		// Starts in the local-file layout, with body, index, like count, view count and slide
		// button hidden until UpdateForAlbum runs.
		UpdateForLocalFile ();

		SlideButton.State = (PhotoSlide.IsStopped) ? (PhotoSlide.ButtonStatePlay) : (PhotoSlide.ButtonStatePause);

		// Show / Hide back button.
		Transform backParent = BackButton.transform.parent;
		// The back and prev buttons are toggled through their parent objects, so the whole slot
		// leaves the layout; they show only on a Cardboard device.
		backParent.gameObject.SetActive (VRSDKManager.IsCardboardDevice);

		//Show / Hide prev button.
		Transform prevParent = PrevButton.transform.parent;
		prevParent.gameObject.SetActive (VRSDKManager.IsCardboardDevice);


		buttonLayout.spacing = VRSDKManager.IsCardboardDevice ? 35.0f : 64.0f;


		Transform debugParent = DebugButton.transform.parent;
		debugParent.gameObject.SetActive (DebugManager.isDebugMode);


		FavState1Normal = FavButton.State1Normal;
		FavState1Sprites = FavButton.State1Sprites;


	}

	void SetButtonsActive(bool active)
	{
		buttonLayout.gameObject.SetActive (active);
	}

	public void UpdateForLocalFile()
	{
		BodyText.gameObject.SetActive (false);

		setInfoElementActive (PhotoIdx, false);
		setElementActive (FavCount, false);
		setInfoElementActive (ViewCount, false);

		SlideButton.transform.parent.gameObject.SetActive (false);
	}

	/// <summary>
	/// Hides the text's grandparent, one level above what setInfoElementActive toggles; only
	/// FavCount is handled this way.
	/// </summary>
	void setElementActive(Text t, bool active)
	{
		t.transform.parent.parent.gameObject.SetActive (active);
	}

	void setInfoElementActive(Text t, bool active)
	{
		t.transform.parent.gameObject.SetActive (active);
	}

	public void UpdateForAlbum()
	{
		BodyText.gameObject.SetActive (true);

		setInfoElementActive (PhotoIdx, true);
		setElementActive (FavCount, true);
		setInfoElementActive (ViewCount, true);

		SlideButton.transform.parent.gameObject.SetActive (true);

	}

	/// <summary>
	/// The title is the media title plus its description, unless that is null or a single dash.
	/// Example: the third of ten entries in album.medias gives PhotoIdx "3/10"; a media missing
	/// from the list gets IndexOf -1 and so "0/10".
	/// </summary>
	public void UpdateWithAlbum(AlbumDataEntry album, MediaDataEntry media)
	{
		SetButtonsActive (true);

		string str = media.Title ();
		if (media.mediaDesc != null && !media.mediaDesc.Equals ("-")) {
			str += string.Format ("\n{0}", media.mediaDesc);
		}

		Title.SetEmojiText (str);
		string credit = string.Empty;

		// debug info
		if (DebugManager.isDebugMode) {

			// In debug mode the credit starts with the sphere file's layout tag, [Sphere] or
			// [Cubemap], and its pixel size; other component types add only the size.
			MediaFileEntry f = media.MediaFileForShpere ();
			switch (f.ComponentType) {
			case MediaComponentType.VR_JPG:
			case MediaComponentType.LEFT_EYE:
				credit += "[Sphere]";
				break;
			case MediaComponentType.CUBE_VSTRIP:
			case MediaComponentType.LEFT_EYE_CUBE_VSTRIP:
				credit += "[Cubemap]";
				break;
			}


			credit += string.Format ("image size:[{0}x{1}]\n", f.file.imageWidth, f.file.imageHeight);

		}

		// The photographer falls back in order: album credit authors, media credit authors, media
		// creator's user name, album creator's user name. With empty album credits and media
		// credits "A", the credit ends "| A".
		string photo_by = string.IsNullOrEmpty (album.creditAuthors) ? media.creditAuthors : album.creditAuthors;

		if(string.IsNullOrEmpty(photo_by)) {
			photo_by = media.createdBy.userName;
		}

		if(string.IsNullOrEmpty(photo_by)) {
			photo_by = album.createdBy.userName;
		}


		credit += string.Format ("{0} | {1}", album.Title (),  photo_by);

		BodyText.SetEmojiText(credit); 
		int idx = album.medias.IndexOf (media);
		PhotoIdx.text = string.Format ("{0}/{1}", idx +1, album.medias.Count);
		ViewCount.text = album.viewCount.ToString ();

		UpdateFavButton (album);

		// Albums with a panorama hotspot tag link hide the slide button, overriding
		// UpdateForAlbum.
		bool isHasHotspotTaglink = album.ContainsTaglinkWithType (TagLinkObjectType.Pano_Hotspot);
		SlideButton.transform.parent.gameObject.SetActive(!isHasHotspotTaglink);

		UnityEngine.UI.LayoutRebuilder.MarkLayoutForRebuild(this.buttonLayout.transform as RectTransform);
	}

	/// <summary>
	/// The liked state shows only when the user is logged in and the album has a fav emoji. Its
	/// sprite comes from the like panel button whose sticker name matches the emoji, else from the
	/// defaults saved in Start. Otherwise the button goes back to Normal and the count text is
	/// cleared.
	/// </summary>
	public void UpdateFavButton(AlbumDataEntry album)
	{
		int favCount = album.favCount;

		if (LoginManager.isLogin && string.IsNullOrEmpty (album.favEmojiChars) == false) {
			string sn = EmojiItem.StickerNameForEmoji (album.favEmojiChars);
			TordelinPlugin.LogDebug("configure fav button");
			TordelinPlugin.LogDebug("emoji:"+album.favEmojiChars);
			TordelinPlugin.LogDebug("sticker name:"+sn);
			var button = LikePanel.buttonWithStickerName (sn);
			TordelinPlugin.LogDebug("button:"+button);
			if (button != null) {
				FavButton.State1Normal = button.image.sprite;
				FavButton.State1Sprites = button.spriteState;
			} else {
				FavButton.State1Normal = FavState1Normal;
				FavButton.State1Sprites = FavState1Sprites;
			}
			FavButton.State = LabeledStateButton.ButtonState.Tapped; //Like

			FavCount.text = "liked";
		}
		else {
			FavButton.State = LabeledStateButton.ButtonState.Normal; //No Like

			FavCount.text = string.Empty;
		}
	}

	/// <summary>
	/// Files, YouTube items and videos hide the button row and clear the counters; only the title,
	/// and for videos the credit, is filled.
	/// </summary>
	public void UpdateWithFile(PanoImageFile file)
	{
		SetButtonsActive (false);


		Title.SetEmojiText(string.Format ("{0}",file.Title ()));
		PhotoIdx.text = string.Empty;
		ViewCount.text = string.Empty;
		FavCount.text = string.Empty;
		BodyText.text = string.Empty;
	}

	public void UpdateWithYoutubeItem(YoutubeItem item)
	{
		SetButtonsActive (false);
		Title.SetEmojiText (item.title);
		PhotoIdx.text = string.Empty;
		ViewCount.text = string.Empty;
		FavCount.text = string.Empty;
		BodyText.text = string.Empty;
	}

	public void UpdateWithVideo(VideoItem video)
	{
		SetButtonsActive (false);

		TagLinkMedia media = video.taglink.Media;


		string str = string.Empty;
		if (!string.IsNullOrEmpty (media.atm_album_desc)) {
			str += media.atm_album_desc;
		}

		Title.SetEmojiText (str);
		PhotoIdx.text = string.Empty;
		ViewCount.text = string.Empty;
		FavCount.text = string.Empty;

		AlbumDataEntry album = video.Album;

		string photo_by = album.creditAuthors;

		if(string.IsNullOrEmpty(photo_by)) {
			photo_by = album.createdBy.userName;
		}

		string credit = string.Empty;

		credit += string.Format ("{0} | {1}", album.Title (),  photo_by);

		BodyText.SetEmojiText(credit); 

	}

	/// <summary>
	/// Dispatches on the exact runtime type, so a subclass of these types matches no branch and
	/// leaves the canvas unchanged. Only album media reach ShowPremiumBuy, which shows the buy
	/// panel when the media is premium and the user is not.
	/// </summary>
	public void UpdateWithItem(IPanoImageItem item)
	{
		if (item.GetType () == typeof(PanoImageFile)) {
			UpdateWithFile (item as PanoImageFile);
		} else if(item.GetType() == typeof(MediaDataEntry)) {
			MediaDataEntry media = item as MediaDataEntry;
			UpdateWithAlbum (media.Album, item as MediaDataEntry);

			bool premium_content = (media.IsPremiumContent && LoginManager.IsPremium == false);
			ShowPremiumBuy (premium_content);
		} else if(item.GetType() == typeof(VideoItem)) {
			UpdateWithVideo (item as VideoItem);
		} else if(item.GetType() == typeof(YoutubeItem)) {
			UpdateWithYoutubeItem (item as YoutubeItem);

		}
	}

	/// <summary>
	/// True only when the fader is fully opaque and the canvas position is inside the main camera's
	/// viewport and in front of it; a viewport z below zero means the canvas is behind the camera.
	/// </summary>
	public bool CanSeenByMainCamera() {

		var f = gameObject.GetComponent<Fader>();
		Vector3 viewportPoint = Camera.main.WorldToViewportPoint( transform.position );

		if ( f.FadeAlpha < 1.0f || viewportPoint.z < 0f || viewportPoint.x < 0f || viewportPoint.x > 1f || viewportPoint.y < 0f || viewportPoint.y > 1f ) {
			return false;
		}

		return true;
	}

	public void OnPrevPhotoButtonTapped() {
	}
	public void OnNextPhotoButtonTapped() {
	}

	public void OnHomeButtonTapped() {
	}

	// public void methods

	public void ShowLikePanel(bool show)
	{
		// The like panel's group is reset to opaque and interactive each time. When the like panel
		// hides, premiumContent chooses between the info panel and the buy panel.
		LikePanel.gameObject.SetActive (show);
		var g = LikePanel.GetComponent<CanvasGroup> ();
		g.alpha = 1.0f;
		g.interactable = true;
		g.blocksRaycasts = true;


		InfoPanel.SetActive(!show && !premiumContent);
		BuyPanel.gameObject.SetActive(!show && premiumContent);
	}


	//-----------------------------------------------------------------------
	//	buy panel
	//-----------------------------------------------------------------------

	public void ShowPremiumBuy(bool show)
	{
		premiumContent = show;
		if(show) {
			var product= GearVRManager.ProductWithSku(GearVRManager.ACTIVE_SKU);
		}


		BuyPanel.gameObject.SetActive (show);
		InfoPanel.SetActive( !show );
	}

	// animate
	public void ShowAnimated()
	{		
		CancelInvoke( MethodName_Hide );	// cancel previous hiding

		// Auto-hide is scheduled only while the info panel is active. With a fade duration of 0.5
		// the hide runs 5.5 seconds after this call.
		if(shouldAutoHide()) {
			Invoke( MethodName_Hide, InfoCanvasVisiableDuration + fader.FadeDuration ); // setup hiding after the visible duration and the fade.
		}

		if(OnCanvasWillShown != null) {
			OnCanvasWillShown();
		}


		// The canvas is enabled before the fade-in so it draws while fading; raycasting waits for
		// the fade-in callback.
		_canvas.enabled = true;
		fader.StartFadeIn(delegate(Fader f, bool finish) {
			_raycaster.enabled = true;
			fader.Group.blocksRaycasts = true;

			_NotifyVisibiltyChanged(true);
			} );
	}
	// public
	public void HideAnimated()
	{
		fader.StartFadeOut(delegate(Fader f, bool finish) {
			fader.Group.blocksRaycasts = false;
			_canvas.enabled = false;
			_raycaster.enabled = false;

			_NotifyVisibiltyChanged(false);
		} );
	}



	private void _NotifyVisibiltyChanged(bool visible)
	{
		if(OnVisibiltyChanged!=null) {
			OnVisibiltyChanged(visible);
		}
	}

	// public
	public void CancelDelayHidden()
	{
		CancelInvoke( MethodName_Hide );
	}

	// public
	public void ShowHide()
	{
		// Taps during a fade are ignored. A fully faded-in canvas hides; any other state
		// repositions and shows it.
		if (!Fading) {
			if (FadeAlpha >= 1) {
				HideAnimated ();
			} else {
				Reposition ();
				ShowAnimated ();
			}
		}
	}

	/// <summary>
	/// Restarts the auto-hide timer for the bare visible duration, without the fade time
	/// ShowAnimated adds.
	/// </summary>
	public void DelayHidden()
	{
		CancelInvoke( MethodName_Hide );
		Invoke( MethodName_Hide, InfoCanvasVisiableDuration );
	}

	//
	//	properties
	//

	public bool Fading	{ get { return (fader.FadeState != Fader.eFadeState.FADE_NONE); } }
	public float FadeAlpha { get { return fader.FadeAlpha; } }

	public float Alpha { get { return _canvasGroup.alpha; } }



	bool shouldAutoHide()
	{
		return InfoPanel.activeSelf;
	}

	bool canHide()
	{
		return true;

	}

	//
	// debugging
	//

	enum BackgroundMode
	{
		Transprant,
		HalfBlack,
		Black,
		LargeBlack
	};

	private BackgroundMode debugBackgroundMode = BackgroundMode.Transprant;
	public void DebugButtonTap(LabeledStateButton b)
	{

		// Each tap cycles Transprant, HalfBlack, Black, LargeBlack and back to Transprant. Only
		// Transprant and LargeBlack set the scale, so HalfBlack and Black keep the scale of the
		// previous mode.
		debugBackgroundMode = (debugBackgroundMode == BackgroundMode.LargeBlack) ? BackgroundMode.Transprant : (debugBackgroundMode+1);


		Image img = GetComponent<Image>();
		Canvas canvas = GetComponent<Canvas>();
			RectTransform rtf = canvas.transform as RectTransform;
		switch(debugBackgroundMode) {
		case BackgroundMode.Transprant:
			img.enabled = false;
			canvas.transform.localScale = new Vector3 (0.015f, 0.015f, 1.0f);
			break;

		case BackgroundMode.HalfBlack:
			img.enabled = true;
			img.color = new Color (0.0f, 0.0f, 0.0f, 0.5f);
			break;
		case BackgroundMode.Black:
			img.enabled = true;
			img.color = Color.black;
			break;
		case BackgroundMode.LargeBlack:
			img.enabled = true;
			img.color = Color.black;

			canvas.transform.localScale = new Vector3 (0.03f, 0.03f, 1.0f);
			break;
		}
	}

}
