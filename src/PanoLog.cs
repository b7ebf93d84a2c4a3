/*
 * Times how long each panorama is viewed, using analytics events. Displaying an item starts a
 * timed view event whose parameters mark a local file or remote media. Changing the item, or
 * clearing the album with null, ends the event. Awake adds the item-displayed subscription on top
 * of the base wiring.
 */
using UnityEngine;
using System.Collections.Generic;

using Evmeria.Tordelin.Models;

public class PanoLog : PanoComponent {

	public override void Awake(){
		base.Awake();
		PhotoSphere.OnItemDisplayed += PhotoSphere_OnItemDisplayed;
	}

	public override void OnAlbumChanged (AlbumDataEntry album)
	{
		base.OnAlbumChanged (album);
		if (album == null) {
			logPanoViewingEnd ();
		}
	}

	public override void OnItemChanged (IPanoImageItem obj)
	{
		base.OnItemChanged (obj);
		logPanoViewingEnd ();
	}
	void PhotoSphere_OnItemDisplayed (IPanoImageItem obj)
	{
		logPanoViewingStart (obj);
	}

	/// <summary>
	/// Local items are recognised only by the exact type PanoImageFile. Any other item is read as a
	/// MediaDataEntry, and its id, album id and index within the explorer are added.
	/// </summary>
	private void logPanoViewingStart(IPanoImageItem item){
		//统计数据
		Dictionary<string,string> extraParam = new Dictionary<string, string>();
		DataSourceExplorer explorer = PhotoSphere.Explorer;

		if(item.GetType()==typeof(PanoImageFile)){
			//离线图片
			extraParam.Add(FlurryInUnity.EVENT_PARAM_ISREMOTE_KEY,"NO");
		}else{
			extraParam.Add(FlurryInUnity.EVENT_PARAM_ISREMOTE_KEY,"YES");
			//在线图片
			MediaDataEntry item_media = item as MediaDataEntry;
			extraParam.Add(FlurryInUnity.EVENT_PARAM_MEDIAID_KEY,item_media.id);
			extraParam.Add(FlurryInUnity.EVENT_PARAM_ALBUMID_KEY,item_media.Album.id);
			int itemIdx = explorer.IndexOfItem(item);
			extraParam.Add("idxInAlbum",itemIdx.ToString());
		}
		// The trailing true is paired with EndTimedEvent in logPanoViewingEnd on the same event
		// name.
		FlurryInUnity.LogEvent(FlurryInUnity.EVENT_VIEW_PANO,extraParam,true);
	}

	private void logPanoViewingEnd(){
		FlurryInUnity.EndTimedEvent(FlurryInUnity.EVENT_VIEW_PANO);
	}
}
