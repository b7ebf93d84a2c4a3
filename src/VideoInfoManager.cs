/*
 * Fills the left and right side panels with the title, channel and description of the pano item
 * being shown. The panels appear only while the info canvas is visible and the item is a video or
 * YouTube item. Start subscribes to the sphere's events, so PhotoShpere must be assigned before
 * this component starts. Details come from a YoutubeAPIManager added on first need and are kept in
 * dataCache, and each callback checks that its item is still current before writing.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;
using YoutubeLight;

public class VideoInfoManager : MonoBehaviour
{
	public Canvas LeftCanvas, RightCanvas;
	public GameObject CenterPanel;
	public Text LeftText, RightText;

	public PhotoShpereBase PhotoShpere;
	private InfoCanvas _infoCanvas;
	private IPanoImageItem Item;
	private VideoItem CurrentVideo;
	private YoutubeAPIManager ytbApi;
	/// <summary>
	/// Holds responses keyed by YouTube id for YoutubeItem entries and by URL for VideoItem
	/// entries; the first response for a key is kept and later ones are ignored.
	/// </summary>
	private Dictionary<string, YoutubeData> dataCache = new Dictionary<string, YoutubeData> ();

	private void Start ()
	{
		_infoCanvas = PhotoShpere.InfoCanvasRef;
		_infoCanvas.OnVisibiltyChanged += InfoCanvas_OnVisibiltyChanged;
		PhotoShpere.OnItemChanged += PhotoShpere_OnItemChanged;

		LeftText.text = string.Empty;
		RightText.text = string.Empty;
	}

	void InfoCanvas_OnVisibiltyChanged (bool visible)
	{
		// The side canvases and centre panel are shown only when both conditions hold, so hiding
		// the info canvas always hides them.
		bool show = visible && (Item is VideoItem || Item is YoutubeItem);
		LeftCanvas.enabled = show;
		RightCanvas.enabled = show;
		CenterPanel.SetActive (show);
	}

	void PhotoShpere_OnItemChanged (IPanoImageItem obj)
	{
		Item = obj;
		// This is null when the new item is not a VideoItem, which makes a pending VideoItem
		// callback drop its result in UpdateWithVideoData.
		CurrentVideo = obj as VideoItem;
		if (obj is VideoItem) {
			UpdateInfoWithVideo (CurrentVideo);
		}

		if (obj is YoutubeItem) {
			UpdateInfoWithYoutubeItem (obj as YoutubeItem);
		}
	}

	void UpdateInfoWithYoutubeItem (YoutubeItem item)
	{
		LeftText.text = string.Format ("Title:\n{0}", item.title);
		RightText.text = string.Format ("Description:\n{0}", item.desc);

		// Only simple-mode items with an id fetch full details; the others keep the title and
		// description set above.
		if (item.simpleMode && !string.IsNullOrEmpty (item.id)) {
			if (ytbApi == null) {
				// The API component is created on first use and reused for every later request.
				ytbApi = gameObject.AddComponent<YoutubeAPIManager> ();
			}
			ytbApi.GetVideoData (item.id, (YoutubeData data) => {
				if (!dataCache.ContainsKey (item.id)) {
					dataCache.Add (item.id, data);
				}
				// Drops responses that arrive after the user has moved to another item.
				if (Item != item) {
					return;
				}
				var snippet = data.snippet;
				LeftText.text = string.Format ("Title:\n{0}\n\n channel:{1}", snippet.title, snippet.channelTitle);
				RightText.text = string.Format ("Description:\n{0}", snippet.description);
			});
		}
	}

	void UpdateInfoWithVideo (VideoItem video)
	{
		if (ytbApi == null) {
			ytbApi = gameObject.AddComponent<YoutubeAPIManager> ();
		}

		var link = video.taglink.link;
		YoutubeData data;
		// A cache hit fills the panels at once; otherwise they are cleared while the request runs.
		if (dataCache.TryGetValue (link, out data)) {
			UpdateWithVideoData (video, data);
		} else {
			LeftText.text = string.Empty;
			RightText.text = string.Empty;

			// link is overwritten with the normalized URL, which is also the key that the callback
			// below stores under.
			bool conversionSucceeded = YoutubeLight.RequestResolver.TryNormalizeYoutubeUrl (link, out link);
			if (conversionSucceeded == false) {
				throw new System.ArgumentException ("URL is not a valid youtube URL!");
			}
			var parts = YoutubeLight.HTTPHelperYoutube.ParseQueryString (link);
			string v = null;
			// The video id comes from the v query parameter; if it is absent, v stays null and is
			// still passed to the request.
			parts.TryGetValue ("v", out v);
			ytbApi.GetVideoData (v, (YoutubeData yData) => {
				if (!dataCache.ContainsKey (link)) {
					dataCache.Add (link, yData);
				}
				UpdateWithVideoData (video, yData);
			}
			);
		}
	}


	void UpdateWithVideoData (VideoItem video, YoutubeData data)
	{
		if (CurrentVideo != video) {
			return;
		}
		UpdateWithYoutubeData (data);
	}

	public void UpdateWithYoutubeData (YoutubeData data)
	{
		var snippet = data.snippet;
		LeftText.text = string.Format ("Title:\n{0}\n\n channel:{1}", snippet.title, snippet.channelTitle);
		RightText.text = string.Format ("Description:\n{0}", snippet.description);
	}
}
