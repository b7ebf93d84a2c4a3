/*
 * Builds requests against one base address, sends them through BestHTTP, and turns each reply into
 * a typed model for a callback. Every public helper goes through SendApiRequest, most of them by
 * way of SendGetJobRequest, which builds the job path from an id and a JobType. SendApiRequest
 * sends at once and returns the live request. The callback later gets either the deserialized
 * object or the type's default with an error message, and it is passed to
 * MainThreadTask.ExecuteConcurrent rather than called inside the BestHTTP completion handler.
 */
using System;
using Newtonsoft.Json;
using BestHTTP;
using Evmeria.vTube.Models;

namespace Evmeria.vTube
{
    public static class Api
    {
        private static readonly string BASE_URL = "https://media-box.example";

        /// <summary>
        /// err is null after a successful parse and non-null on any handled failure, in which case
        /// response is default(T).
        /// </summary>
        public delegate void ApiResponse<T>(T response, string err);

        /// <summary>
        /// Members are written into job paths by name, so renaming one changes the path that is
        /// sent.
        /// </summary>
        public enum JobType {
            FEED,
            PLAYLIST,
            CHANNEL_VIDEOS,
            CHANNEL_FEATURED_VIDEOS,
            CHANNEL_PLAYLISTS,
            CHANNEL_FEATURED,
            CHANNEL_SUB_CHANNELS
        }

        /// <summary>
        /// Fixed ids that callers can pass to the channel helpers below.
        /// </summary>
        public static class BuildinChannel
        {
            public static string Sports = "UCEgdi0XIXXZ-qJOFPf4JSKw";
            public static string Music = "UC-9-kyTW8ZkZNDHQJ6FgpwQ";
            public static string Gaming = "UCOpNcN46UbXVtpKMrmU4Abg";
            public static string Lifestyle = "UC1vGae2Q3oT5MkhhfW8lwjg";
            public static string Entertainment = "UCi-g4cjqGV7jvU8aeSuj0jQ";
            public static string TVShows = "UCDfxwuwJQYqh1t9vYfsBuRw";
            public static string Movies = "UCxAgnFbkxldX6YUEvdcNjnA";
            public static string PopMusic = "UCE80FOXpJydkkMo-BYoJdEg";
            public static string HipHopMusic = "UCUnSTiCHiHgZA9NQUG6lZkQ";
            public static string NBA = "UC9v_bEqpQCizoFmz8IAEKEQ";
            public static string TalkShows = "UCF-2upDGEP1QH2MN9oxcS4Q";
            public static string LeagueOfLegends = "UCZtmNrG53nmbq-Ww2VJrxEQ";
        }

        public static class BuildinPlaylist
        {
            public static string NewMusicThisWeek = "PLFgquLnL59alW3xmYiWRaoz0oM3H17Lth";
            public static string Trailers = "PLzjFbaFzsmMT_VuMSVQxfkQIw7VNbHyVi";
        }

        /// <summary>
        /// api is appended to the base address as it stands, so it must start with a slash and
        /// already be escaped; new Uri throws synchronously on a malformed result before anything
        /// is sent. A null callback still sends the request and drops the outcome.
        /// </summary>
        public static HTTPRequest SendApiRequest<T>(string api, HTTPMethods method, ApiResponse<T> callback)
        {
            var url = BASE_URL + api;
            var request = new HTTPRequest(new Uri(url), method, (originalRequest, response) =>
            {
                // A null response and a non-success status are reported the same way, with no
                // status code or body passed on.
                if (response == null || !response.IsSuccess)
                {
                    if (callback != null)
                    {
                        MainThreadTask.ExecuteConcurrent((obj) =>
                        {
                            callback(default(T), "network failed.");
                        });
                    }
                    return;
                }
                UnityEngine.Debug.Log("url:" + url);
                UnityEngine.Debug.Log("response:\n" + response.DataAsText);
                T videoResponse = default(T);
                string error = null;
                // Only JsonException is caught; any other exception from deserialization is not
                // turned into an error string.
                try
                {
                    videoResponse = JsonConvert.DeserializeObject<T>(response.DataAsText);
                }
                catch (JsonException e)
                {
                    error = "invalid response: " + e.Message;
                }
                if (callback != null)
                {
                    MainThreadTask.ExecuteConcurrent((obj) =>
                    {
                        callback(videoResponse, error);
                    });
                }
            });
            request.Credentials = new BestHTTP.Authentication.Credentials("YOUR_CLIENT_ID", "YOUR_CLIENT_SECRET");
            request.Send();
            // The request is already in flight when it is returned.
            return request;
        }

        public static HTTPRequest SendGetJobRequest<T>(string jobId, JobType jobType, ApiResponse<T> callback)
        {
            // {1} formats the enum by name, so jobId "abc:videos" with CHANNEL_VIDEOS gives
            // /box/job/abc:videos/CHANNEL_VIDEOS/data.
            return SendApiRequest<T>(string.Format("/box/job/{0}/{1}/data", jobId, jobType), HTTPMethods.Get, callback);
        }

        public static HTTPRequest SendGetTrendingFeedRequest(ApiResponse<Feed> callback)
        {
            return SendGetJobRequest("trending", JobType.FEED, callback);
        }

        public static HTTPRequest SendGetPlaylistRequest(string playlistId, ApiResponse<Playlist> callback)
        {
            return SendGetJobRequest(playlistId, JobType.PLAYLIST, callback);
        }

        public static HTTPRequest SendGetChannelVideoRequest(string channelId, ApiResponse<BaseSegment> callback)
        {
            // The four channel helpers differ only in the suffix after the colon and in the
            // JobType, and all four decode into a BaseSegment.
            var api = channelId + ":videos";
            return SendGetJobRequest(api, JobType.CHANNEL_VIDEOS, callback);
        }

        public static HTTPRequest SendGetChannelFeaturedVideoRequest(string channelId, ApiResponse<BaseSegment> callback)
        {
            var api = channelId + ":featured";
            return SendGetJobRequest(api, JobType.CHANNEL_FEATURED, callback);
        }

        public static HTTPRequest SendGetChannelPlaylistsRequest(string channelId, ApiResponse<BaseSegment> callback)
        {
            var api = channelId + ":playlists";
            return SendGetJobRequest(api, JobType.CHANNEL_PLAYLISTS, callback);
        }

        public static HTTPRequest SendGetChannelSubChannelsRequest(string channelId, ApiResponse<BaseSegment> callback)
        {
            var api = channelId + ":channels";
            return SendGetJobRequest(api, JobType.CHANNEL_SUB_CHANNELS, callback);
        }

        public static HTTPRequest SendGetVideoInfoRequest(string videoId, ApiResponse<Video> callback)
        {
            // Video details use a plain path rather than the job path, and decode into Video.
            return SendApiRequest<Video>("/box/video/" + videoId, HTTPMethods.Get, callback);
        }
    }
}
