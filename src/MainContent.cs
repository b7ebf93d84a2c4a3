/*
 * Main feed screen. Replace maps a feed's source type to a data source from DataSourceManager,
 * shows the matching panel and hands the source to pageView. Page changes and remote-source events
 * keep the loading indicator, page arrows and bottom text current, and SetDataSource moves those
 * subscriptions from the old source to the new one. Touchpad swipes, input-handler events and
 * buttons map to pageView navigation plus an analytics event.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Evmeria.Tordelin.Models;

public class MainContent : MonoBehaviour {

	public Text Title;
	public Text BottomText;
	public PageControl pageControl;

	GameObject Contents;

	public GameObject HelpTextObj;
	public GameObject HireObj;
	public GameObject FeedContentObj;
	public GameObject SettingsObj;

	public PageView pageView;
	FeedData CurrentFeed;

	public LoadingIndicator LoadingCursor;

	/// <summary>
	/// This is a queue, so Pop removes the earliest pushed source, not the latest.
	/// </summary>
	private Queue<IPanoImageItemDataSource> ContentsStack = new Queue<IPanoImageItemDataSource> ();

	public void Push(IPanoImageItemDataSource obj) {
		if (Contents != null) {
			Contents.SetActive (false);
		}

		ContentsStack.Enqueue (obj);
	}

	public void Pop() {
		ContentsStack.Dequeue ();


		if (Contents != null) {
			Contents.SetActive (false);
		}

	}

	public void Replace(FeedData data) {
		CurrentFeed = data;
		UpdateWithFeed (data);
	}

	// Use this for initialization
	void Start () {
		HelpTextObj.SetActive (false);
		HireObj.SetActive (false);
		FeedContentObj.SetActive(true);

		pageView.OnPageChanged += PageView_OnPageChanged;
	}

	private void UpdateWithFeed(FeedData data) {
		
		Title.text = data.Text;


		FeedData.eSourceType t = data.SourceType;

		// At most one panel shows per source type, and Events or any unlisted type shows none.
		// Remote, Local and Youtube share the feed content panel.
		HelpTextObj.SetActive (t==FeedData.eSourceType.Empty);
		FeedContentObj.SetActive (t==FeedData.eSourceType.Remote || t==FeedData.eSourceType.Local || t==FeedData.eSourceType.Youtube);
		HireObj.SetActive (t == FeedData.eSourceType.Hire);
		SettingsObj.SetActive (t == FeedData.eSourceType.Debug);

		IPanoImageItemDataSource source = null;
		switch (t) {
		case FeedData.eSourceType.Empty:
		case FeedData.eSourceType.Events:
		case FeedData.eSourceType.Hire:
		case FeedData.eSourceType.Debug:
			source = DataSourceManager.Instance.EmptySource ();
			break;
		case FeedData.eSourceType.Local:
			{
				var fe = DataSourceManager.Instance.LocalFilesSource ();
				// A load starts only when the local source has neither loaded nor begun loading,
				// so repeated Replace calls do not start a second load.
				if(fe.Loaded == false && fe.Loading ==false) {
					fe.LoadAndRecheckDb ();
				}
				source = fe;
			}
			break;
		case FeedData.eSourceType.Remote:
			source= DataSourceManager.Instance.FeedSource (data.RemoteId, data.albumOwnerApi);
			break;
		case FeedData.eSourceType.Youtube:
			source = DataSourceManager.Instance.YoutubeSource (data);
			break;
		default:
			source = DataSourceManager.Instance.EmptySource ();
			break;
		}


		var keyboard = FindObjectOfType<KeyboardManager> ();
		keyboard.Hide ();



		// The bottom text is refreshed after pageView has received the new source.
		SetDataSource( source);

		UpdateBottomText ();
	}
		
	void PageView_OnPageChanged (PageView pv, int page)
	{
		// An exact FeedSource is checked first, then any RemoteDataSource; other sources clear the
		// loading indicator.
		if (typeof(FeedSource) == DataSource.GetType ()) {
			FeedSource fs = DataSource as FeedSource;
			LoadingCursor.IsLoading = fs.Loading;
		}
		else if(DataSource is RemoteDataSource) { 
			LoadingCursor.IsLoading = (DataSource as RemoteDataSource).Loading;
		}
		else {
			LoadingCursor.IsLoading = false;
		}

		UpdatePageControl ();
		UpdateBottomText ();

	}

	/// <summary>
	/// The default text is used only when pageView gives none. The version suffix appears only in
	/// debug mode or against the test server.
	/// </summary>
	void UpdateBottomText() {
		string msg = pageView.BottomText;
		if (string.IsNullOrEmpty (msg)) {
			msg = "Travel the world in Tordelin";
		}

		// A non-empty welcome message overrides both the page text and the default; the version
		// suffix is added after it, as in "Travel the world in Tordelin [v1.0]".
		if (!string.IsNullOrEmpty (FeedSettings.Welcome_msg_1)) {
			msg = FeedSettings.Welcome_msg_1;
		}

		if (DebugManager.isDebugMode || DebugManager.isTestServer) {
			msg += string.Format(" [v{0}]", Application.version);
		}

		BottomText.text = msg;
	}

	/// <summary>
	/// Each arrow is disabled when pageView has no page in that direction, so a single-page feed
	/// disables both.
	/// </summary>
	public void UpdatePageControl() {

		bool hasPrev = pageView.hasPrevPage ();
		pageControl.ToPrevItem.SetDisabled (!hasPrev);

		bool hasNext = pageView.hasNextPage ();
		pageControl.ToNextItem.SetDisabled (!hasNext);
	}

	public IPanoImageItemDataSource DataSource {
		get;
		set;
	}

	/// <summary>
	/// Handlers come off the outgoing remote source before going onto the new one, so a replaced
	/// source no longer drives the indicator or bottom text. Passing the same source twice leaves
	/// one subscription.
	/// </summary>
	void SetDataSource(IPanoImageItemDataSource source)
	{
		var re = DataSource as RemoteDataSource;
		if (re != null) {
			re.OnDataChanged -= OnRemoteSourceChange;
			re.OnNetworkError -= OnRemoteSourceNetworkError;
			re.OnNetworkingStateChanged -= OnNetworkingStateChanged;
		}

		DataSource = source;

		re = source as RemoteDataSource;
		if (re != null) {
			re.OnDataChanged += OnRemoteSourceChange;
			re.OnNetworkError += OnRemoteSourceNetworkError;
			re.OnNetworkingStateChanged += OnNetworkingStateChanged;
		}
		pageView.SetDataSource (source, true);
	}

	void OnRemoteSourceChange(RemoteDataSource s) {
		LoadingCursor.IsLoading = false;
	}

	void OnNetworkingStateChanged(RemoteDataSource s) {
		LoadingCursor.IsLoading = s.Loading;
	}

	/// <summary>
	/// Errors from a source that is no longer current are ignored; otherwise the error text
	/// replaces the bottom text.
	/// </summary>
	void OnRemoteSourceNetworkError(RemoteDataSource s, string desc) {
		if (DataSource != s) {
			return;
		}

		LoadingCursor.IsLoading = false;
		BottomText.text = desc;

		UpdatePageControl ();
	}
		
	public bool Networking {
		get;
		private set;
	}

	//-------------------------------------------------------------------------
	//
	//	UI touch event
	//
	//-------------------------------------------------------------------------

	public void HandleUserInputEvent (GalaInputHandler.InputEvent e)
	{
		// Next and Prev flash their arrow before paging; First and Last jump without a flash.
		if (e == GalaInputHandler.InputEvent.Next) {
			TordelinPlugin.LogDebug ("next event: " + e);
			pageControl.ToNextItem.Flash ();
			pageView.NextPage ();
			FlurryInUnity.LogEvent (FlurryInUnity.EVENT_NEXT_PAGE_SWIPE);
		} 
		else if (e == GalaInputHandler.InputEvent.Prev) {
			TordelinPlugin.LogDebug ("prev event: " + e);
			pageControl.ToPrevItem.Flash ();
			pageView.PrevPage ();
			FlurryInUnity.LogEvent (FlurryInUnity.EVENT_PREV_PAGE_SWIPE);
		} 
		else if (e == GalaInputHandler.InputEvent.Last) {
			TordelinPlugin.LogDebug ("last event: " + e);
			pageView.ToLastPage ();
			FlurryInUnity.LogEvent (FlurryInUnity.EVENT_LAST_PAGE_SWIPE);
		} 
		else if (e == GalaInputHandler.InputEvent.First) {
			TordelinPlugin.LogDebug ("first event: " + e);
			pageView.ToFirstPage ();
			FlurryInUnity.LogEvent (FlurryInUnity.EVENT_FIRST_PAGE_SWIPE);
		}

	}

	public void HandleTouchEvent(OVRTouchpad.TouchEvent e)
	{
		// A left swipe pages forward and a right swipe pages back. Up jumps to the last page and
		// down to the first, and each is logged as a swipe event.
		if (e == OVRTouchpad.TouchEvent.Left) {
			TordelinPlugin.LogDebug ("swipe left event: " + e);
			pageControl.ToNextItem.Flash ();
			pageView.NextPage ();
			FlurryInUnity.LogEvent (FlurryInUnity.EVENT_NEXT_PAGE_SWIPE);
		} 
		else if (e == OVRTouchpad.TouchEvent.Right) {
			TordelinPlugin.LogDebug ("swipe right event: " + e);
			pageControl.ToPrevItem.Flash ();
			pageView.PrevPage ();
			FlurryInUnity.LogEvent (FlurryInUnity.EVENT_PREV_PAGE_SWIPE);
		} 
		else if (e == OVRTouchpad.TouchEvent.Up) {
			TordelinPlugin.LogDebug ("swipe up event: " + e);
			pageView.ToLastPage ();
			FlurryInUnity.LogEvent (FlurryInUnity.EVENT_LAST_PAGE_SWIPE);
		} 
		else if (e == OVRTouchpad.TouchEvent.Down) {
			TordelinPlugin.LogDebug ("swipe down event: " + e);
			pageView.ToFirstPage ();
			FlurryInUnity.LogEvent (FlurryInUnity.EVENT_FIRST_PAGE_SWIPE);
		}
	}

	public void RefreshFeed() {

		FlurryInUnity.LogEvent (FlurryInUnity.EVENT_RELOAD_FEED);
		// Casts the current source to FeedSource, so it expects a feed source. The indicator shows
		// at once, before any result arrives.
		FeedSource source = DataSource as FeedSource;
		source.Reload (false, null);
		LoadingCursor.IsLoading = true;
		UpdatePageControl ();
	}

	public void ButtonFirstPage() {
		FlurryInUnity.LogEvent (FlurryInUnity.EVENT_FIRST_PAGE_BUTTON);
		pageView.ToFirstPage ();
	}

	public void ButtonLastPage() {
		FlurryInUnity.LogEvent (FlurryInUnity.EVENT_LAST_PAGE_BUTTON);
		pageView.ToLastPage ();
	}

	public void ButtonPrevPage() {
		FlurryInUnity.LogEvent (FlurryInUnity.EVENT_PREV_PAGE_BUTTON);
		pageView.PrevPage ();
	}

	public void ButtonNextPage() {
		FlurryInUnity.LogEvent (FlurryInUnity.EVENT_NEXT_PAGE_BUTTON);
		pageView.NextPage ();
	}

	public void ButtonRefresh()
	{
		RefreshFeed ();
	}
}
