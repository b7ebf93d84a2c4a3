/*
 * Supplies YouTube video lists to the pano image browser. YoutubeCategories holds the fixed menu
 * of feed entries. A YoutubeSource wraps one entry, and LoadFromRemote picks the trending, channel
 * or playlist API request; for an entry that is not a YoutubeFeedData, it opens the on-screen
 * keyboard and runs a search instead. Each response becomes YoutubeItem objects that replace the
 * Items list, after which Loading is cleared, CallDataChangedCallback fires and the optional
 * callback receives the source. YoutubeItem also acts as a one-item data source and can download
 * its thumbnail into the local cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BestHTTP;
using Evmeria;
using Evmeria.Tordelin.Models;
using Evmeria.Youtube.Support;
using JobType = Evmeria.vTube.Api.JobType;
using BuildinPlaylist = Evmeria.vTube.Api.BuildinPlaylist;
using BuildinChannel = Evmeria.vTube.Api.BuildinChannel;

public class YoutubeCategories : IListDataSource
{
    public List<FeedData> datas;
    public YoutubeCategories()
    {
        // The first two entries are plain FeedData rather than YoutubeFeedData, and YoutubeSource
        // treats any entry that is not a YoutubeFeedData as the search entry. Trending passes a
        // null id and is dispatched through IsTrending rather than its job type.
        this.datas = new List<FeedData>()
        {
            new FeedData(FeedData.eSourceType.Action, "Back", string.Empty, false),
            new FeedData(FeedData.eSourceType.Youtube, "Search", string.Empty, false),
            new YoutubeFeedData("Trending", null, JobType.FEED),
            new YoutubeFeedData("New Music", BuildinPlaylist.NewMusicThisWeek, JobType.PLAYLIST),
            new YoutubeFeedData("Pop Music", BuildinChannel.PopMusic, JobType.CHANNEL_VIDEOS),
            new YoutubeFeedData("Hip Hop", BuildinChannel.HipHopMusic, JobType.CHANNEL_VIDEOS),
            new YoutubeFeedData("Sports", BuildinChannel.Sports, JobType.CHANNEL_VIDEOS),
            new YoutubeFeedData("NBA", BuildinChannel.NBA, JobType.CHANNEL_VIDEOS),
            new YoutubeFeedData("Talk Shows", BuildinChannel.TalkShows, JobType.CHANNEL_VIDEOS),
            new YoutubeFeedData("Trailers", BuildinPlaylist.Trailers, JobType.PLAYLIST),
            new YoutubeFeedData("Gaming", BuildinChannel.Gaming, JobType.CHANNEL_VIDEOS),
            new YoutubeFeedData("League of Legends", BuildinChannel.LeagueOfLegends, JobType.CHANNEL_VIDEOS)
        };
    }

    public List<FeedData> Datas()
    {
        return datas;
    }
}
public class YoutubeSource : RemoteDataSource, IPanoImageItemDataSource
{
    private Evmeria.Tordelin.Models.FeedData feedData;
    private int maxResult = 24;
    private List<YoutubeItem> Items = new List<YoutubeItem>();

    public YoutubeSource(Evmeria.Tordelin.Models.FeedData fd)
    {
        this.feedData = fd;
    }

    public int Count()
    {
        return Items.Count;
    }

    public int IndexOfItem(IPanoImageItem item)
    {
        return Items.IndexOf(item as YoutubeItem);
    }

    public List<IPanoImageItem> ItemsForExploration()
    {
        return Items.Cast<IPanoImageItem>().ToList();
    }

    /// <summary>
    /// Returns null for an empty list; otherwise idx goes straight to the list indexer.
    /// </summary>
    public IPanoImageItem PanoImageItemAt(int idx)
    {
        if (Items.Count() == 0)
            return null;

        return Items[idx];
    }

    /// <summary>
    /// LoadFromRemote
    /// </summary>
    public override void LoadFromRemote(Action<RemoteDataSource> callback = null)
    {
        YoutubeFeedData data = this.feedData as YoutubeFeedData;
        if (data != null)
        {
            // IsTrending is checked before jobType, so a trending entry takes the feed request
            // whatever its job type. An entry matching none of the three branches issues no
            // request and fires no callback.
            if (data.IsTrending)
            {
                LoadTrendingFeed(callback);
            }
            else if (data.jobType == JobType.CHANNEL_VIDEOS)
            {
                LoadChannelFeed(data.Id, callback);
            }
            else if (data.jobType == JobType.PLAYLIST)
            {
                LoadPlaylistFeed(data.Id, callback);
            }
        }
        else//search
        {
            // On the search path the source is first published as an empty, non-loading list so
            // the view clears, and the callback fires at once. Results arrive later through
            // OnEnterSearchKeyword without calling that callback again.
            KeyboardManager kb = UnityEngine.Object.FindObjectOfType<KeyboardManager>();

            Loading = false;
            Items = new List<YoutubeItem>();
            CallDataChangedCallback();
            if (callback != null)
            {
                callback.Invoke(this);
            }

            kb.Show(this.OnEnterSearchKeyword);
        }
    }

    private void OnEnterSearchKeyword(string keyword)
    {
        if(string.IsNullOrEmpty(keyword))
        {
            UnityEngine.Debug.LogError("search with empty keyword");
        }

        Loading = true;

        TordelinPlugin.LogDebug(string.Format("search keyword :{0}", keyword));
        // The provider is looked up here, on the calling thread, because Unity's FindObjectOfType
        // cannot be called from the background task below.
        LuaSearchProvider provider = UnityEngine.Object.FindObjectOfType<LuaSearchProvider>();

        BackgroundTask.ExecuteConcurrent((BackgroundTask obj) =>
            {
                // Runs on a background thread. A null result leaves found null, so the current
                // Items are kept and only Loading is cleared.
                YtbSearchResult r = provider.SearchVideo(keyword, null, true, SearchTime.AllTime);
                List<YoutubeItem> found = null;
                if (r != null)
                {
                    found = new List<YoutubeItem>();
                    foreach(YtbVideo info in r.videos)
                    {
                        found.Add(new YoutubeItem(info));
                    }
                }

                MainThreadTask.ExecuteConcurrent((t) =>
                    {
                        // Published here, so the main thread never reads a list being filled.
                        if (found != null)
                            Items = found;
                        Loading = false;
                        CallDataChangedCallback();
                    });
            }, null);
    }

    public void LoadTrendingFeed(Action<RemoteDataSource> callback = null)
    {
        Evmeria.vTube.Api.SendGetTrendingFeedRequest(new Evmeria.vTube.Api.ApiResponse<Evmeria.vTube.Models.Feed>(delegate (
            Evmeria.vTube.Models.Feed response, 
            string err
        )
        {
            // Loading is cleared and listeners are notified whether or not the request succeeded;
            // a null response leaves the previous Items in place.
            this.Loading = false;
            if (response != null)
            {
                Items = new List<YoutubeItem>();
                foreach (var video in response.videos)
                {
                    Items.Add(new YoutubeItem(video));
                }
            }

            CallDataChangedCallback();
            if (callback != null)
            {
                callback.Invoke(this);
            }
        }));
    }

    public void LoadPlaylistFeed(string id, Action<RemoteDataSource> callback = null)
    {
        Evmeria.vTube.Api.SendGetPlaylistRequest(id, new Evmeria.vTube.Api.ApiResponse<Evmeria.vTube.Models.Playlist>(delegate (
            Evmeria.vTube.Models.Playlist response,
            string err
        )
        {
            this.Loading = false;
            if (response != null)
            {
                // Items is replaced with a fresh list rather than appended to, so each response
                // fully defines its contents.
                Items = new List<YoutubeItem>();
                foreach (var video in response.videos)
                {
                    Items.Add(new YoutubeItem(video));
                }
            }

            CallDataChangedCallback();
            if (callback != null)
            {
                callback.Invoke(this);
            }
        }));
    }

    public void LoadChannelFeed(string channelId, Action<RemoteDataSource> callback = null)
    {
        Evmeria.vTube.Api.SendGetChannelVideoRequest(channelId, new Evmeria.vTube.Api.ApiResponse<Evmeria.vTube.Models.BaseSegment>(delegate (
            Evmeria.vTube.Models.BaseSegment response, 
            string err
        )
        {
            this.Loading = false;
            if (response != null)
            {
                Items = new List<YoutubeItem>();
                // Channel responses list their entries under data rather than videos.
                foreach (var media in response.data)
                {
                    Items.Add(new YoutubeItem(media));
                }
            }

            CallDataChangedCallback();
            if (callback != null)
            {
                callback.Invoke(this);
            }
        }));
    }
}
/// <summary>
/// Represents one video built from either API metadata or a search result, with both normalized to
/// the same fields. As a data source it is a list holding only itself.
/// </summary>
public class YoutubeItem : IPanoImageItem, IPanoImageItemDataSource
{
    //vtbube video info
    public string title = null;
    public string duration = null;
    public string thumb = null;
    public string authorId;
    public string authorLink;
    public string updateAt = null;
    //youtube video info
    public string id = null;
    public string desc = null;
    public long viewCount = 0;
    public string author;
    public string webUrl;

    //trick
    public bool simpleMode;
    /// <summary>
    /// True while a thumbnail request is in flight; further Download calls only add their callback.
    /// </summary>
    public bool isDownloading = false;

    /// <summary>
    /// A multicast delegate that collects every caller waiting on the current download. It is
    /// invoked once with the outcome and then cleared.
    /// </summary>
    public Action<YoutubeItem, string> DownloadFinishedCallback;

    public YoutubeItem(Evmeria.vTube.Models.MetaData video)
    {
        title = video.title;
        // Missing extra fields become empty strings rather than null.
        duration = video.videoInfoExtra.duration != null ? video.videoInfoExtra.duration : string.Empty;

        updateAt = video.videoInfoExtra.uploadTime != null ? video.videoInfoExtra.uploadTime : string.Empty;
        thumb = string.Format("https://img.youtube.com/vi/{0}/hqdefault.jpg", video.meta.id);

        id = video.meta.id;
        webUrl = string.Format("https://www.youtube.com/watch?v={0}", video.meta.id);
        desc = video.videoInfoExtra.desc != null ? video.videoInfoExtra.desc : string.Empty;

        var viewCount = video.videoInfoExtra.viewCount != null ? video.videoInfoExtra.viewCount : "0";
        // A null count becomes "0", and a non-numeric string makes TryParse set viewCount to 0.
        long.TryParse(viewCount, out this.viewCount);

        author = video.videoInfoExtra.userName != null ? video.videoInfoExtra.userName : string.Empty;
        var userLink = video.videoInfoExtra.userLink != null ? video.videoInfoExtra.userLink : string.Empty;
        // A link such as "/channel/abc" yields authorId "abc" and no authorLink. Any other link,
        // including an empty one, is kept whole as authorLink.
        if (userLink.StartsWith("/channel/", StringComparison.OrdinalIgnoreCase))
        {
            authorId = userLink.Replace("/channel/", string.Empty);
            authorLink = null;
        }
        else
        {
            authorId = null;
            authorLink = userLink;
        }

        simpleMode = true;
    }

    public YoutubeItem(YtbVideo video)
    {
        title = video.title;
        duration = video.duration;

        updateAt = video.uploadTime;
        thumb = string.Format("https://img.youtube.com/vi/{0}/hqdefault.jpg", video.vid);

        id = video.vid;
        webUrl = string.Format("https://www.youtube.com/watch?v={0}", video.vid);
        desc = video.desc != null ? video.desc : string.Empty;

        var viewCount = video.viewCount != null ? video.viewCount : "0";
        long.TryParse(viewCount, out this.viewCount);

        author = video.userName != null ? video.userName : string.Empty;

        var userLink = video.userLink;
        // Unlike the metadata constructor, this one keeps only "/user/" links as authorLink; any
        // other link, or a null one, leaves both author fields null.
        if (userLink !=null && userLink.StartsWith("/channel/", StringComparison.OrdinalIgnoreCase))
        {
            authorId = userLink.Replace("/channel/", string.Empty);
            authorLink = null;
        }
        else if (userLink != null && userLink.StartsWith("/user/", StringComparison.OrdinalIgnoreCase))
        {
            authorId = null;
            authorLink = userLink;
        }
        else
        {
            authorId = null;
            authorLink = null;
        }

        simpleMode = true;
    }

    public string LocalPath()
    {
        return string.Empty;
    }

    public string Title()
    {
        return title;
    }

    public string NCacheFilePath(ImageSize size)
    {
        string p = System.IO.Path.Combine(TordelinPluginBase.DownloadCachePath, "youtube");
        // Sized thumbnails go under DownloadCachePath/youtube/thumb{W}x{H}/{id}; a 320 by 180
        // size, for example, uses the folder thumb320x180.
        p = System.IO.Path.Combine(p, string.Format("thumb{0}x{1}", size.Width, size.Height));
        return System.IO.Path.Combine(p, id);
    }

    public string CachedFilePath
    {
        get
        {
            // The downloaded thumbnail is saved here, directly under the youtube folder and named
            // by video id, beside the sized thumbnail folders.
            string p = System.IO.Path.Combine(TordelinPluginBase.DownloadCachePath, "youtube");
            return System.IO.Path.Combine(p, id);
        }
    }

    public void Download(Action<YoutubeItem, string> callback)
    {
        //save to cached video folder
        if (callback != null)
        {
            DownloadFinishedCallback += callback;
        }

        if (isDownloading)
        {
            //we are now download the thumb
            return;
        }

        // Set before Send, so calls arriving before the response only queue their callback.
        this.isDownloading = true;
        HTTPRequest request = new HTTPRequest(new Uri(this.thumb),
            (HTTPRequest originalRequest, HTTPResponse response) =>
            {
                // Cleared as soon as the response arrives, before saving finishes, so a Download
                // call made during the save starts a new request.
                this.isDownloading = false;
                if (response == null || !response.IsSuccess)
                {
                    if (DownloadFinishedCallback != null)
                    {
                        // Failure callbacks are marshalled to the main thread. All queued callers
                        // get the same error text, and the delegate is then reset so none is
                        // called twice.
                        MainThreadTask.ExecuteConcurrent(t =>
                            {
                                string err = Evmeria.Tordelin.Api.ApiCentral.ErrorDescriptionForRequest(originalRequest, response);
                                DownloadFinishedCallback(this, err);
                                DownloadFinishedCallback = null;
                            });
                    }

                    return;
                }

                // On success the callbacks fire only from the save task's completion handler, with
                // a null error, after the task has been given response.Data and CachedFilePath.
                DataSaveTask pfTask = new DataSaveTask(response.Data, this.CachedFilePath, 
                    (obj)=>
                    {
                        if (DownloadFinishedCallback != null)
                        {
                            DownloadFinishedCallback(this, null);
                            DownloadFinishedCallback = null;
                        }
                    });
                pfTask.Encrypt = true;
                AsyncTaskExecutor.SequencialExecutor().EnqueueTask(pfTask);

            });
        request.Send();
    }

    /// <summary>
    /// As a data source the item is a list of exactly one: itself at index 0, whatever index or
    /// item is asked for.
    /// </summary>
    public int Count()
    {
        return 1;
    }

    public IPanoImageItem PanoImageItemAt(int idx)
    {
        return this;
    }

    public int IndexOfItem(IPanoImageItem item)
    {
        return 0;
    }

    public List<IPanoImageItem> ItemsForExploration()
    {
        var list = new List<IPanoImageItem>();
        list.Add(this);
        return list;
    }
}
