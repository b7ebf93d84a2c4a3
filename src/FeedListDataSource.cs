/*
 * Builds the feed list shown to the user. LoadData reads it from a cached JSON file that may be
 * encrypted, then from a bundled resource, then from one built-in feed. RebuildAdditions then
 * appends entries that depend on the platform and debug mode to a copy of that base list.
 * checkFeedListUpdates fetches the server's feed configuration, caches it for a later LoadData,
 * and applies room and wallpaper settings in the background; it leaves the current list unchanged.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.IO.Compression;
using System.Text;
using Evmeria.Tordelin.Models;
using Evmeria.Tordelin.Api;
using BestHTTP;
using uAudio;


public class FeedListDataSource : IListDataSource {
    public List<FeedData> datas;
    /// <summary>
    /// Holds the base feeds only, without the entries RebuildAdditions adds; LoadData must run
    /// before anything reads it.
    /// </summary>
    private List<FeedData> feedDatas;
    private List<FeedData> additioDatas;
    private static readonly string PackageWallpaperMediaId = "170720WSTT072305";
    
    private List<OculusEvent> events = new List<OculusEvent>();

    public List<FeedData> Datas() {
        return datas;
    }

    /// <summary>
    /// Searches only the base feeds, so added entries such as Local or Debug are never returned.
    /// </summary>
    public FeedData dataWithRemoteId(string remoteId) {
        foreach (FeedData e in feedDatas) {
            if (e.SourceType == FeedData.eSourceType.Remote && e.RemoteId.Equals(remoteId))
                return e;
        }
        return null;
    }

    string JsonCachePath {
        get { 
            return Path.Combine (TordelinPluginBase.AppCachePath, "feedlist.json");
        }
    }

    public void LoadData() {
        string cachedPath = JsonCachePath;

        if (File.Exists(cachedPath)) {
            // Any read, decrypt or parse failure is swallowed and datas stays null, so loading
            // falls through to the resource.
            try {
                string jsonText = File.ReadAllText(cachedPath, System.Text.Encoding.UTF8);
                // A null result from decryption is taken to mean the file holds plain JSON, and
                // the raw text is parsed as it is.
                string decryptedString = Encryption.AESGCM.SimpleDecrypt (jsonText, DataSaveTask.encryptionKey ());
                if(decryptedString==null)
                    decryptedString = jsonText;


                FeedSettings settings = FeedSettings.FromJsonText(decryptedString);
                if (settings != null) {
                    datas = settings.FeedDatas();
                    TordelinPlugin.LogDebug("load feedlist from cache");
                } 
            } catch (Exception e) {
            }
        }

        if (datas == null) {
            // then from resource
            datas = FeedsFromResource();
            TordelinPlugin.LogDebug("load feedlist from resource");
        }

        if (datas == null) {
            // then pre-defined values
            datas = preDefinedFeedDatas();
            TordelinPlugin.LogDebug("load feedlist from pre defined");
        }
        
        feedDatas = new List<FeedData>(datas);
        RebuildAdditions ();
    }

    public void RebuildAdditions() {

        additioDatas = new List<FeedData>();

        bool addHire = false;
        if(addHire)
            additioDatas.Add (new FeedData(FeedData.eSourceType.Hire, "Hire", string.Empty));
        if (DebugManager.isDebugMode && LoginManager.isLogin) {
        }
        if (!VRSDKManager.IsDaydreamDevice)
            additioDatas.Add(new FeedData(FeedData.eSourceType.Local, "My Photos", string.Empty));
        
        if (DebugManager.isDebugMode) {
            additioDatas.Add(new FeedData(FeedData.eSourceType.Debug, "DEBUG", string.Empty));
        }


        // Starting again from feedDatas means repeated rebuilds do not pile up the extra entries.
        datas = new List<FeedData>(feedDatas);

        // The Youtube entry goes at index 2, or at the end of a shorter list; with one base feed
        // it lands at index 1.
        if (VRSDKManager.IsOculusPlatform)
            datas.Insert(Math.Min(2, datas.Count), new FeedData(FeedData.eSourceType.Action, "Youtube", string.Empty));

        datas.AddRange(additioDatas);
    }

    List<FeedData> FeedsFromResource() {
        List<FeedData> result = null;
        TextAsset confText = Resources.Load<TextAsset>("feed_conf_unity");
        if (confText != null) {
            FeedSettings settings = FeedSettings.FromJsonText(confText.text);
            if (settings!=null)
                result = settings.FeedDatas ();
        }
        return result;
    }

    List<FeedData> preDefinedFeedDatas() {
        return new List<FeedData>(new FeedData[] {
            new FeedData(FeedData.eSourceType.Remote, "New Stories", "160727WtnH142936"),
        });
    }

    public void checkFeedListUpdates() {

        ApiCentral.UnityClientCategory clientCategory = VRSDKManager.ClientCategory;
        ApiCentral.SendFeedListConfRequest (clientCategory,
            (HTTPRequest req, HTTPResponse resp, string json)=>{
                if(json!=null){
                    // The raw response is saved to the path LoadData reads, so new feeds appear
                    // only on a later load.
                    DataSaveTask saveTask = new DataSaveTask (json ,JsonCachePath, null);
					AsyncTaskExecutor.ConcurrentExecutor().EnqueueTask(saveTask);

					BackgroundTask.ExecuteConcurrent((BackgroundTask obj)=>{
						FeedSettings settings = FeedSettings.FromJsonText(json);

						if (settings != null)
							AlbumRoomManager.SetRoomSettings (settings.virtualRoomSettings);
						
						// A wallpaper is taken only when it has an id that differs from the one
						// packaged with the app.
						if (settings != null && settings.wallpaperMedia!=null
							&& !string.IsNullOrEmpty(settings.wallpaperMedia.id) && !settings.wallpaperMedia.id.Equals(PackageWallpaperMediaId)) {
							LaunchBackgroundLoader.SetWallpaperMedia(settings.wallpaperMedia);
							// The download is started on the main thread rather than inside this
							// background task.
							MainThreadTask.ExecuteConcurrent((MainThreadTask mobj)=>{
								downloadWallpaperMedia(settings.wallpaperMedia);	
							});
						} 
					});
				}
            }
        );
    }

    void downloadWallpaperMedia(WallpaperMedia media){
        if (!media.HasMedia ())
            return;
        
        TordelinPlugin.LogDebug ("downloadWallpaperMedia");
        MediaFileEntry targetMediaFile = media.MediaFileForShpere ();
        // The small file is generated in both branches. When the file is not yet downloaded, this
        // happens in the callback, which ignores err.
        if (!targetMediaFile.isDownloaded ()) {
			targetMediaFile.Download (media.originAlbumId, 
				new MediaFileEntry.MediaFileDownloadCallback ((MediaFileEntry obj, string err)=> {
				media.GenerateLowResFile ();
			}));
        } else {
            media.GenerateLowResFile ();
        }
    }

    public void AddEvent(OculusEvent e) {
        events.Add(e);
        // Each call inserts another Events entry at the front of datas only, and a later
        // RebuildAdditions or LoadData drops it.
        datas.Insert(0, new FeedData(FeedData.eSourceType.Events, "OculusEvents", string.Empty));
    }

}
