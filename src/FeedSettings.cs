/*
 * Models the feed configuration JSON and turns its system feeds into feed list entries.
 * FromJsonText also copies the English welcome message into a static field shared by all
 * instances. WallpaperMedia gives paths to a full-size and a small image of the wallpaper, and can
 * create the small image from the full one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BestHTTP;
using Evmeria.Tordelin.Models;

public class FeedSettings {
	public string version;
	public List<FeedSettingEntry> systemFeeds;
	public WallpaperMedia wallpaperMedia;
	public string wallpaperMediaId;
	public VirtualRoomSettings virtualRoomSettings;
	public Dictionary<string, Dictionary<string,string>> strings;
	public string en_welcome_msg;
	public static string Welcome_msg_1;


	public FeedSettings(){}

	/// <summary>
	/// If parsing succeeds but the strings lookup throws, a warning is logged and the settings are
	/// still returned. Null comes back only when parsing fails or yields no object.
	/// </summary>
	public static FeedSettings FromJsonText(string jsonText){
		FeedSettings settings = null;

		try{
			settings = JsonConvert.DeserializeObject<FeedSettings>(jsonText, 
				new JsonSerializerSettings (){ NullValueHandling = NullValueHandling.Ignore });

			var welcomeMsg = settings.strings["en"]["welcome_msg_1"];
			settings.en_welcome_msg = welcomeMsg;
			FeedSettings.Welcome_msg_1 = welcomeMsg;
			TordelinPlugin.LogDebug("msg:"+welcomeMsg);
		}catch (Exception e){
			TordelinPlugin.LogWarn ("Invalid feed settings json: " + e.Message);
		}

		return settings;
	}

	/// <summary>
	/// Every system feed becomes a Remote entry with its title and id, in the configured order.
	/// </summary>
	public List<FeedData> FeedDatas(){
		List<FeedData> result = new List<FeedData>();
		foreach (FeedSettingEntry fse in systemFeeds) {
			result.Add(new FeedData (FeedData.eSourceType.Remote, fse.title, fse.id));
		}
		return result;
	}
}

public class FeedSettingEntry : BaseDataEntry{
	public string title;
	public FeedSettingEntry(){}
}

public class VirtualRoomSettings {
	public string roomManagementStrategy;
	public List<string> virtualRoomEnabledObjectIds;

	public int virtualRoomMaxMembers;
	public int virtualRoomMemberTimeoutMinutes;
	public int virtualRoomEmptyCheckThreshold;

	public VirtualRoomSettings(){}
}

public class WallpaperMedia: MediaDataEntry{
	/// <summary>
	/// The small image is 512 wide and 3072 tall, six times the side, and is kept out of the JSON.
	/// </summary>
	[JsonIgnore]
	ImageSize lowResImageSize = new ImageSize(){Width=lowResImageSide, Height=lowResImageSide * 6};
			
	public string originAlbumId;
	public string originAlbumTitle;

	static readonly int lowResImageSide = 512;

	[JsonIgnore]
	public string LowResFilePath{
		get{
			return MediaFileForShpere().file.NormalizedFilePath (lowResImageSize);
		}
	}

	[JsonIgnore]
	public string HighResFilePath{
		get{
			return MediaFileForShpere().file.CachedFilePath;
		}
	}

	public bool HasMedia(){
		return mediaFiles.Count > 0;
	}

	static Action noopCallback;
	/// <summary>
	/// Does nothing unless media exists, the small file is missing, the full file is cached and the
	/// file is a CUBE_VSTRIP; the resize is given one shared callback that does nothing.
	/// </summary>
	public void GenerateLowResFile(){
		if (HasMedia ())
		{
			if (File.Exists (LowResFilePath)) {
				return;
			} 

			if (File.Exists (HighResFilePath)) {
				MediaFileEntry mediaFileForSphere = MediaFileForShpere ();
				if (mediaFileForSphere.ComponentType == MediaComponentType.CUBE_VSTRIP) {
						if(noopCallback==null)
							noopCallback = new Action(()=>{
								return;
							});
					mediaFileForSphere.file.GenerateResizedImage(this.lowResImageSize, noopCallback);
				}
			} 
			
		}
	}
}
