/*
 * Keeps a paged list of albums from a remote feed and serves them as an indexed source of pano
 * image items. The constructor starts loading a cached copy from disk in the background, and
 * LoadFromRemote fetches the first page; either path calls LoadFeedData, which replaces all pages,
 * while a network result also rewrites the cache with the raw response text. NextPage follows the
 * last page's next link, deserializes in the background and appends on the main thread.
 * QueryTagLinks sends one page's album and media ids and attaches the returned tag links to
 * matching entries. Datas holds pages in arrival order, albums the flattened, filtered entries,
 * and each change ends with CallDataChangedCallback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Evmeria.Tordelin.Api;
using Evmeria.Tordelin.Models;
using BestHTTP;
using Encryption;
using Newtonsoft.Json;
using UnityEngine;

public class FeedSource : RemoteDataSource, IPanoImageItemDataSource
{
	/// <summary>
	/// Loaded pages in arrival order; index 0 is the first page and its cacheTs is reused by
	/// LoadFromRemote, while the last entry supplies the next link for NextPage.
	/// </summary>
	protected List<PagedAlbumData> Datas = new List<PagedAlbumData> ();

	// collection of all albums
	protected List<AlbumDataEntry> albums = new List<AlbumDataEntry>();

	public List<AlbumDataEntry> Albums
	{
		get { return albums; }
	}

	public string FeedId;
	public bool albumOwnerApi;

	/// <summary>
	/// Size requested for the first page only; later pages come from the server's next link, so
	/// their size is set by that link.
	/// </summary>
	private int pageSize = 24;

	public long cacheTs;
	/// <summary>
	/// Holds the feed parsed from the disk cache between the background read and the completion
	/// callback that applies it.
	/// </summary>
	FeedDataEntry cachedData;

	public FeedSource(string feedId, bool aoApi = false)
	{
		FeedId = feedId;
		albumOwnerApi = aoApi;
		// Runs after FeedId is set, because the cache file name is built from it.
		LoadLocalCache();
	}


	public int Count()
	{
		return albums.Count;
	}

	/// <summary>
	/// Indexes the filtered albums list, so idx counts only albums with totalNum above zero, not
	/// every entry of a page.
	/// </summary>
	public IPanoImageItem PanoImageItemAt(int idx)
	{
		if (albums != null && albums.Count > 0)
			return albums[idx];
		return null;
	}

	public int IndexOfItem(IPanoImageItem item)
	{
		return albums.IndexOf(item as AlbumDataEntry);
	}

	public List<IPanoImageItem> ItemsForExploration()
	{
		return albums.Cast<IPanoImageItem>().ToList();
	}

	protected bool requesting;

	#region Local Cache

	string LocalCacheFilePath()
	{
		return Path.Combine(TordelinPluginBase.AppCachePath, "feed_" + FeedId + ".json");
	}

	void LoadLocalCache()
	{
		string saveTo = LocalCacheFilePath();
		// With no cache file nothing is scheduled, and the feed stays empty until a remote load
		// arrives.
		if (File.Exists(saveTo))
		{
			BackgroundTask.ExecuteConcurrent((obj) =>
			{
				try {
                    TordelinPlugin.LogDebug("start loading local cache");
                    string rawText = File.ReadAllText(saveTo);
                    var data = Encryption.AESGCM.SimpleDecrypt(rawText, DataSaveTask.encryptionKey());

                    // A null result from decryption is taken to mean the file holds plain JSON, so
                    // the raw text is parsed as is.
                    if (data == null) {
                        TordelinPlugin.LogDebug($"[FeedSource] decrypt local feed cache failed.");
                        data = rawText;
                    }

                    var feedData = JsonConvert.DeserializeObject<FeedDataEntry>(data);

                    TordelinPlugin.LogDebug("start loading local decrypted and decoded");
                    cachedData = feedData;
                } catch (Exception ex) {
                    TordelinPlugin.LogWarn("[FeedSource] Decode local feed cache failed: " + ex.Message);
                }
                return;
			}, obj =>
			{
				TordelinPlugin.LogDebug("local cache loaded");
				// The cache is applied only while no page is loaded, so a remote response that
				// arrived first is not overwritten by older cached data.
				if (cachedData != null && Datas.Count == 0)
				{
				TordelinPlugin.LogDebug("local cache LoadFeedData");
					LoadFeedData(cachedData);
					cachedData = null;
				}
				return;
			});
		}
	}

	void SaveLocalCache(string json)
	{
		// The completion callback is empty, so write failures are not reported back here.
		DataSaveTask dst = new DataSaveTask(json, LocalCacheFilePath(), obj =>
		{
		});
		AsyncTaskExecutor.ConcurrentExecutor().EnqueueTask(dst);
	}

	#endregion

	#region API

	public override void LoadFromRemote(Action<RemoteDataSource> callback = null)
	{
		TordelinPlugin.LogDebug("reload FeedSource " + FeedId);
		// albumOwnerApi picks the created-albums request; the feed request instead passes the
		// cacheTs of the current first page, or 0 when none is loaded or it is not a
		// FeedDataEntry.
		if (albumOwnerApi)
		{
			ApiCentral.SendCreatedAlbumApiRequest(FeedId, 0, pageSize, (req, resp, d) =>
			{
				FeedDataCallback(req, resp, d);
				if (callback != null)
					callback(this);
			});
		}
		else
		{
			long ts = 0;
			if (Datas.Count > 0)
			{
				var d = Datas[0] as FeedDataEntry;
				if (d != null) 
					ts = d.cacheTs;
			}

			ApiCentral.SendGetFeedDataApiRequest(FeedId, 0, pageSize, true, ts, (req, resp, d) =>
			{
				FeedDataCallback(req, resp, d);
				if (callback != null)
					callback(this);
			});
		}
	}

	void debug_LogFeedData(PagedAlbumData d)
	{
        TordelinPlugin.LogDebug("[FeedSource] data from JSON: " + d);
        if (d.GetType() == typeof(FeedDataEntry))
		{
			var f = d as FeedDataEntry;
            TordelinPlugin.LogDebug("id? " + f.id);
            TordelinPlugin.LogDebug("privacy? " + f.Privacy);
            TordelinPlugin.LogDebug("title? " + f.title);

            TordelinPlugin.LogDebug("created at? " + f.addedAt);
            TordelinPlugin.LogDebug("created by? " + f.createdBy);
            TordelinPlugin.LogDebug("converted date? " + f.addedAt.FromUnixTime());
		}

        TordelinPlugin.LogDebug("next page? " + d.next);
        TordelinPlugin.LogDebug("entries? " + d.albums.Count);
    }

    /// <summary>
    /// Shared result handler for both first-page requests; Loading is cleared before any check so a
    /// failed request does not leave the source marked as loading.
    /// </summary>
    void FeedDataCallback(HTTPRequest req, HTTPResponse resp, PagedAlbumData d)
	{
        TordelinPlugin.LogDebug("FeedDataCallback");
		Loading = false;
		if (resp == null || !resp.IsSuccess)
		{
            TordelinPlugin.LogWarn("[FeedSource] network error");
            ApiCentral.DebugHTTPRequest(req, resp);
			CallOnNetworkError(ApiCentral.DescriptionForRequest(req, resp));
			return;
		}

		// A successful response with no parsed data is dropped silently: nothing is replaced and
		// no error callback fires.
		if (d == null)
			return;
		if ( DebugManager.isTestServer)  {
            TordelinPlugin.LogDebug("reload feed response: " + resp);
			debug_LogFeedData(d);
		}

		LoadFeedData(d);
		// The raw response text, not a reserialized object, is what LoadLocalCache later reads
		// back.
		SaveLocalCache(resp.DataAsText);
	}

	void LoadFeedData(PagedAlbumData d)
	{
		// New lists replace the old ones, so a reload discards every page fetched by NextPage and
		// the feed restarts at one page.
		Datas = new List<PagedAlbumData>();
		albums = new List<AlbumDataEntry>();

		// Back references are set before the albums become visible through the list.
		BuildRelationship(d.albums);
		Datas.Add(d);
		AddAlbums(d.albums);
        CallDataChangedCallback();
	}

    PagedAlbumData LastEntry()
    {
        return Datas[Datas.Count-1];
    }

    // not thread-safe, need to be run on mainthread
    protected void AddAlbums(List<AlbumDataEntry> a)
    {
        foreach (var album in a)
        {
            // Albums with no items are kept in their page's data but never shown; for a page of 24
            // entries with 3 empty, Count() grows by 21.
            if (album.totalNum > 0)
            {
                albums.Add(album);
            }
        }
    }

    /// <summary>
    /// Links each media to its album and each media file to its media; albums with a null medias
    /// list are skipped.
    /// </summary>
    void BuildRelationship(List<AlbumDataEntry> albums)
	{
		foreach (var album in albums)
		{
			if (album.medias == null)
				continue;

			foreach (var m in album.medias)
			{
				m.Album = album;
				BuildMediaRelationship(m);
			}
		}
	}

	void BuildMediaRelationship(MediaDataEntry media)
	{
		foreach (var mf in media.mediaFiles)
		{
			mf.Media = media;
		}
	}

	public void NextPage(Action action)
	{
		// Only one next-page request runs at a time; a call made meanwhile returns without running
		// action.
		if (requesting)
			return;

        // must have next.
        if (Datas.Count == 0 || string.IsNullOrEmpty(LastEntry().next))
			return;
		// At least one page is loaded here, so LastEntry has a last element of Datas to read. An
		// empty next link marks the last page.
		requesting = true;
        TordelinPlugin.LogDebug("[FeedSource] next page " + LastEntry().next);
        ApiCentral.SendGetRequest(LastEntry().next, (req, resp) =>
		{
			// The flag is cleared as soon as the response arrives, before parsing, so another page
			// may be requested while this one is still being deserialized.
			requesting = false;
			if (resp == null || !resp.IsSuccess)
			{
				ApiCentral.DebugHTTPRequest(req, resp);
				return;
			}

            if (resp.DataAsText == null) {
                TordelinPlugin.LogDebug("[FeedSource] no data from response.");
                return;
            }

            // deserialize on background thread.
            BackgroundTask.ExecuteConcurrent(_ =>
            {
                string text = resp.DataAsText;
                try {
                    TordelinPlugin.LogDebug("[FeedSource] deserialize response json data.");
                    var data = JsonConvert.DeserializeObject<FeedDataEntry>(text);
                    BuildRelationship(data.albums);
                    // Lists are changed only inside this main-thread step, matching the rule on
                    // AddAlbums.
                    MainThreadTask.ExecuteConcurrent(mObj =>
                    {
                        AddAlbums(data.albums);
                        Datas.Add(data);

                        // action runs before the data-changed callback, and is never called when
                        // the request or the parse fails.
                        action();

                        // let mainthread do everything.
                        CallDataChangedCallback();
                    });
                } catch (Exception e) {
                    TordelinPlugin.LogWarn("[FeedSource] failed to parse data: " + e);
                }

            });
            return;
		});
	}

	public void QueryTagLinks(PagedAlbumData data)
	{
		BackgroundTask.ExecuteConcurrent(_ =>
		{
			// gather all albums
			string[] albumIds = data.albums.Select(album => album.id).ToArray();
			// Albums with a null medias list add no media instead of throwing.
			MediaDataEntry[] allMedia = data.albums.SelectMany(album => album.medias ?? new List<MediaDataEntry>(), (album, media) => media).ToArray();
			var idToMedia = allMedia.ToLookup(media => media.id);
			// The lookup keys give each media id once, even when the same media appears in several
			// albums.
			string[] mediaIds = idToMedia.Select(g => g.Key).ToArray();

			// Both tag link requests are sent from the main thread after the ids are gathered in
			// the background.
			MainThreadTask.ExecuteConcurrent(mObj =>
			{
				// send all all albumids, mediaids to query taglinks
				ApiCentral.SendQueryTagLinkRequest(albumIds, (req, resp, d) =>
				{
					processAlbumTaglinkResponse(data, d);
				});
				ApiCentral.SendQueryMediaTagLinkRequest(mediaIds, (req, resp, d) =>
				{
					processMediaTaglinkResponse(allMedia, idToMedia, d);
				});
			});
		});
	}

	void processAlbumTaglinkResponse(PagedAlbumData data, TagLinkDataEntry[] d)
	{
		BackgroundTask.ExecuteConcurrent(_ =>
		{
			var allAlbums = data.albums.ToLookup(album => album.id);
			foreach (var album in data.albums)
			{
				// Every album of the page is marked checked even when the response is null or
				// empty.
				album.tagLinkChecked = true;
			}
			if (d != null && d.Length > 0)
			{
				foreach (var taglink in d)
				{
					if (taglink.binContent != null)
					{
						taglink.binContent.FileExt = ".mp3";
					}
					// A lookup returns an empty group for an unknown owner id, so unmatched tag
					// links are skipped; if several tag links share an owner, the last one wins.
					var ownerAlbum = allAlbums[taglink.ownerId];
					foreach (var album in ownerAlbum)
					{
						// Each album gets its own shallow copy so Owner can differ per album
						// without changing the shared tag link.
						album.TagLinkData = taglink.ShallowCopy();
						album.TagLinkData.Owner = album;
					}
				}
				// The change is announced only when at least one tag link came back.
				MainThreadTask.ExecuteConcurrent(mObj =>
			    {
			        // let mainthread do everything.
			        CallDataChangedCallback();
			    });
			}
		});
	}

	void processMediaTaglinkResponse(MediaDataEntry[] allMedia, ILookup<string, MediaDataEntry> idToMedia, TagLinkDataEntry[] d)
	{
		BackgroundTask.ExecuteConcurrent(_ =>
		{
			foreach (var m in allMedia)
			{
				m.tagLinkChecked = true;
			}
			if (d != null && d.Length > 0)
			{
				foreach (var taglink in d)
				{
					if (taglink.binContent != null)
					{
						taglink.binContent.FileExt = ".mp3";
					}
					var ownerMedia = idToMedia[taglink.ownerId];
					foreach (var m in ownerMedia)
					{
						var copy = taglink.ShallowCopy();
						copy.Owner = m;
						// Media tag links are appended, one copy per matching media, rather than
						// replacing an existing entry as for albums.
						m.TagLinks.Add(copy);
					}
				}
				MainThreadTask.ExecuteConcurrent(mObj =>
				{
					// let mainthread do everything.
					CallDataChangedCallback();
				});
			}
		});
	}

	#endregion
}
