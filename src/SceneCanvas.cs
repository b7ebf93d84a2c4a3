using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Evmeria.Tordelin.Models;

/// <summary>
/// The main menu: the feed list on the side and the feed's contents in the page view. Tapping a
/// list button shows its feed; tapping a cell hides the menu and has the photo sphere show the
/// cell's source at the cell's index (a folder cell opens the folder instead). The back button
/// brings the menu back through PhotoShpereBase.HandleBackButtonShortPress.
/// </summary>
[RequireComponent(typeof(Fader))]
public class SceneCanvas : Menu
{
	public enum Visibility
	{
		Hidden,
		Visible
	}

	public PhotoShpereBase photoShpere;
	public MainContent mainContent;
	public PageView pageView;
	public FeedList feedList;
	public GalaInputHandler inputHandler;

	public Visibility CanvasVisible { get; private set; }

	private Fader fader;
	private Canvas _canvas;
	// Sources left for an opened folder, the innermost last.
	private Stack<IPanoImageItemDataSource> folderParents = new Stack<IPanoImageItemDataSource> ();

	void Awake()
	{
		fader = GetComponent<Fader> ();
		_canvas = GetComponent<Canvas> ();
		CanvasVisible = Visibility.Visible;
		pageView.OnCellTapped += TapOnPanoCell;
		if (inputHandler != null)
			inputHandler.OnInputEvent += OnInputEvent;
		OVRTouchpad.TouchHandler += OnTouchHandler;
		// Debug mode shows the app in its red colours.
		AppColor.ChangeColor (DebugManager.isDebugMode);
		DebugManager.OnDebugModeChanged += AppColor.ChangeColor;
	}

	void OnDestroy()
	{
		OVRTouchpad.TouchHandler -= OnTouchHandler;
		DebugManager.OnDebugModeChanged -= AppColor.ChangeColor;
	}

	void Start()
	{
		StartCoroutine (showSelectedFeed ());
	}

	// FeedList builds and selects its buttons in its own Start, so the selected feed is shown a
	// frame later.
	private IEnumerator showSelectedFeed()
	{
		yield return null;
		foreach (ListButton lb in feedList.GetComponentsInChildren<ListButton> ()) {
			if (lb.selected) {
				TapOnListButton (lb);
				break;
			}
		}
	}

	public bool IsVisible()
	{
		return CanvasVisible == Visibility.Visible;
	}

	/// <summary>
	/// False while the menu is shown or still fading out.
	/// </summary>
	public bool CanFadeIn()
	{
		return CanvasVisible == Visibility.Hidden && fader.FadeState == Fader.eFadeState.FADE_NONE;
	}

	public void FadeIn()
	{
		CanvasVisible = Visibility.Visible;
		if (_canvas != null)
			_canvas.enabled = true;
		fader.Group.blocksRaycasts = true;
		fader.StartFadeIn (null);
	}

	public void FadeOut()
	{
		CanvasVisible = Visibility.Hidden;
		fader.Group.blocksRaycasts = false;
		fader.StartFadeOut ((f, finish) => {
			if (_canvas != null && CanvasVisible == Visibility.Hidden)
				_canvas.enabled = false;
		});
		FlurryInUnity.EndTimedEvent (FlurryInUnity.EVENT_VIEW_MAIN_MENU);
	}

	public void TapOnListButton(ListButton b)
	{
		folderParents.Clear ();
		mainContent.Replace (b.feedData);
	}

	void TapOnPanoCell(PageView pv, PanoCell cell)
	{
		if (!IsVisible () || cell.item == null)
			return;
		IPanoImageItemDataSource source = pv.DataSource;
		PanoFolder folder = cell.item as PanoFolder;
		if (folder != null) {
			folderParents.Push (source);
			pv.SetDataSource (folder, true);
			return;
		}
		FadeOut ();
		AlbumDataEntry album = cell.item as AlbumDataEntry;
		if (album == null) {
			photoShpere.LoadPanoForSourceAtIdx (source, source.IndexOfItem (cell.item));
		} else if (album.MediaLoaded) {
			photoShpere.LoadPanoForSourceAtIdx (album, 0);
		} else {
			// Fetches the album's media first.
			photoShpere.ShowAlbumWithId (album.id);
		}
	}

	public void UpdateCellSelection(IPanoImageItem item)
	{
		pageView.SelectItem (item);
	}

	/// <summary>
	/// Back key: outside the menu it asks the photo sphere to bring the menu back; in the menu it
	/// leaves an opened folder or the video sub-list. False when there is nothing to go back to.
	/// </summary>
	public bool HandleBackButton()
	{
		if (!IsVisible ()) {
			photoShpere.HandleBackButtonShortPress ();
			return true;
		}
		if (folderParents.Count > 0) {
			pageView.SetDataSource (folderParents.Pop (), true);
			return true;
		}
		return feedList.PopList ();
	}

	/// <summary>
	/// Reloads the shown feed even while it is loading; a source that is not remote calls back at
	/// once with null.
	/// </summary>
	public void FocusReload(Action<RemoteDataSource> callback)
	{
		RemoteDataSource remote = mainContent.DataSource as RemoteDataSource;
		if (remote != null) {
			remote.Reload (true, callback);
		} else if (callback != null) {
			callback (null);
		}
	}

	public void TapIap()
	{
		photoShpere.TapSixMonthsIAP ();
	}

	public void ShowHelp()
	{
		mainContent.HelpTextObj.SetActive (true);
		mainContent.FeedContentObj.SetActive (false);
		mainContent.HireObj.SetActive (false);
		mainContent.SettingsObj.SetActive (false);
	}

	public void OnIAPRestoreSuccess()
	{
		// Premium content of the current album and feed is refetched now that it is unlocked.
		photoShpere.RefreshPremiumAlbum (() => {
			TordelinPlugin.LogDebug ("[SceneCanvas] premium restored, contents reloaded");
		});
	}

	void OnInputEvent(GalaInputHandler.InputEvent e)
	{
		if (IsVisible ()) {
			mainContent.HandleUserInputEvent (e);
		} else if (e == GalaInputHandler.InputEvent.Next) {
			photoShpere.LoadNextPano ();
		} else if (e == GalaInputHandler.InputEvent.Prev) {
			photoShpere.LoadPrevPano ();
		}
	}

	// Headset touchpad gestures: in the menu they turn pages, outside it a left or right swipe
	// goes to the next or previous pano.
	void OnTouchHandler(object sender, EventArgs e)
	{
		OVRTouchpad.TouchEvent t = ((OVRTouchpad.TouchArgs)e).TouchType;
		if (IsVisible ()) {
			mainContent.HandleTouchEvent (t);
		} else if (t == OVRTouchpad.TouchEvent.Left) {
			photoShpere.LoadNextPano ();
		} else if (t == OVRTouchpad.TouchEvent.Right) {
			photoShpere.LoadPrevPano ();
		}
	}
}
