/*
 * Builds a vertical list of ListButton children from the data source on top of a stack whose
 * bottom is the feed source and onto which the Youtube category source is pushed. Each rebuild
 * moves every child into a pool, reuses pooled buttons front first or instantiates new ones for
 * each data entry, then destroys whatever is left, and RebuildList restores the previous selection
 * by button text. A debug mode change rebuilds the feed additions and then the list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using HtmlAgilityPack;

public class FeedList : MonoBehaviour 
{
	public static readonly string RemoteIdNewStories = "160727WtnH142936";
	public static readonly string RemoteIdSpotlight = "170320nPfJ122648";

	public GameObject ButtonPrefab;
	public float ButtonHeight = 100f;
	public float ButtonsGap = 10f;
	private List<GameObject> buttonsPool = new List<GameObject>();

	private IListDataSource CurrentSource
	{
		get
		{
			// The stack does not empty, because every removal here targets youtubeSource and never
			// the feed source seeded in Awake.
			return sourceStack.Last();
		}
	}

	public FeedListDataSource feedDataSource;
	private YoutubeCategories youtubeSource;
	private List<IListDataSource> sourceStack;

	public string defaultId = RemoteIdNewStories;

	void Awake()
	{
		feedDataSource = new FeedListDataSource();
		// Awake runs before Start, so the data is loaded before the first UpdateButtons.
		feedDataSource.LoadData();

		youtubeSource = new YoutubeCategories();

		sourceStack = new List<IListDataSource>() { feedDataSource };

		DebugManager.OnDebugModeChanged += (debug) =>
		{
			feedDataSource.RebuildAdditions();
			RebuildList();
		};
	}

	void Start()
	{
		UpdateButtons();

		feedDataSource.checkFeedListUpdates();
	}

	IEnumerator delayCheckFeedListUpdates() {
		yield return new WaitForSeconds(10.0f);

		// Runs the update check through BackgroundTask.ExecuteConcurrent after a ten second wait.
		BackgroundTask.ExecuteConcurrent((obj) => {
    		feedDataSource.checkFeedListUpdates();
    	});
	}



	public void RebuildList()  {
		string currentSelectedText = textOfSelectedButton();
		UpdateButtons();
		selectButtonWithText(currentSelectedText);
	}

	private string textOfSelectedButton() {
		foreach (Transform child in transform) 
		{
			ListButton listButton = child.gameObject.GetComponent<ListButton>();
			if (listButton.selected) {
				return listButton.text.text;	
			}
		}
		return null;
	}	

	private ListButton selectButtonWithText(string text) {
		ListButton firstSelectdButton = null;
		foreach (Transform child in transform) {
			ListButton listButton = child.gameObject.GetComponent<ListButton>();
			// A null text matches nothing, so every button is deselected when none was selected
			// before the rebuild.
			listButton.selected = listButton.text.text.Equals(text);
			if (listButton.selected && firstSelectdButton == null) {
				firstSelectdButton = listButton;
			}
		}
		return firstSelectdButton;
	}

	private void reclaimButtons()
	{
		foreach (Transform child in transform) {
			buttonsPool.Add(child.gameObject);
		}
	}

	private GameObject dequeueReusableButton()
	{
		GameObject button = null;
		if (buttonsPool.Count > 0)
		{
			button = buttonsPool[0];
			buttonsPool.Remove(button);
		}
		else
		{
			// New buttons are parented to this transform, so the next rebuild reclaims them like
			// the others.
			button = Instantiate(ButtonPrefab, transform.position, Quaternion.identity, transform);
		}
		return button;
	}

	private void UpdateButtons()
	{
		reclaimButtons();
		buildButtons();
		cleanButtonsPool();
	}

	private void cleanButtonsPool()
	{
		foreach (GameObject button in buttonsPool)
		{
			Destroy(button);
		}
		buttonsPool.Clear();
	}

	private void buildButtons()
	{
		// Init buttons ui between the top and the bottom y coords with the gap.
		float firstButtonY = 440f;
		List<Evmeria.Tordelin.Models.FeedData> currentDatas = this.CurrentSource.Datas();

		for ( int i = 0; i < currentDatas.Count; i++ ) 
		{
			// Create button instance
			Evmeria.Tordelin.Models.FeedData feedData = currentDatas[i];
			GameObject go = dequeueReusableButton();

			// Zeroing offsetMax.x puts the button's right edge on its anchor.
			RectTransform trans = (go.transform as RectTransform);
			Vector2 offset = trans.offsetMax;
			offset.x = 0;
			(go.transform as RectTransform).offsetMax = offset;

			// Set button position
			Vector3 pos = new Vector3(0f, firstButtonY - i * (ButtonHeight+ButtonsGap), 0f);
			go.transform.localPosition = pos;

			ListButton lb = go.GetComponent<ListButton>();
			lb.list = this.gameObject;
			lb.feedData = feedData;
			// An empty defaultId selects the first button instead of matching RemoteId.
			if (!string.IsNullOrEmpty(defaultId)) {
				lb.selected = feedData.RemoteId.Equals(defaultId);
			}
			else {
			    lb.selected = i == 0;
			}
		}
	}

	public void selectButtonWithId(string remoteId) {
		ListButton[] lbs = GetComponentsInChildren<ListButton>();
		foreach (ListButton lb in lbs) {
			lb.selected = lb.remoteId.Equals(remoteId);
		}
	}


	public bool PopList() {
		//Quit Youtube

		if (sourceStack.Count() > 1) {
			sourceStack.Remove(youtubeSource);
			RebuildList();

			ListButton spotlightButton = selectButtonWithText("Spotlight");
			if (spotlightButton != null) {
				spotlightButton.OnTap();
			}
			return true;
		}
		return false;
	}

	public void OnActionButton(ListButton b)  {

		bool shouldSelectSpotlight = false;
		// Youtube pushes its source and, after the rebuild, taps the Trending button; Back pops it
		// again.
		if (b.feedData.Text.Equals("Youtube")) {
			sourceStack.Add(youtubeSource);
			shouldSelectSpotlight = true;
		}
		else if (b.feedData.Text.Equals("Back")) {
			sourceStack.Remove(youtubeSource);
		}

		RebuildList();
		
		if (shouldSelectSpotlight) {
			ListButton spotlightButton = selectButtonWithText("Trending");
			if (spotlightButton != null) {
				spotlightButton.OnTap();
			}
		}
	}

}
