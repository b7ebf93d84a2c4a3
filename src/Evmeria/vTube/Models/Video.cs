/*
 * Models a video-details reply with snippet, content details and statistics, each preset to an
 * empty instance so that a reply missing a section still leaves a usable object. ThumbnailUrl
 * walks the thumbnail sizes from the preferred one down to the fallbacks.
 */
using Newtonsoft.Json;

namespace Evmeria.vTube.Models
{
    public class Video
    {
        public string kind;
        public string id;
        public string etag;

        public VideoSnippet snippet = new VideoSnippet();

        public VideoContentDetails contentDetails = new VideoContentDetails();

        public VideoStatistics statistics = new VideoStatistics();

        public string ThumbnailUrl()
        {
            var thumbnails = snippet.thumbnails;
            // Sizes are tried in the order high, medium, default, then standard, which is returned
            // even if empty; maxres is not consulted. Each size is preset, so a size missing from
            // the JSON yields a null url and falls through instead of throwing.
            if (!string.IsNullOrEmpty(thumbnails.high.url))
                return thumbnails.high.url;
            if (!string.IsNullOrEmpty(thumbnails.medium.url))
                return thumbnails.medium.url;
            if (!string.IsNullOrEmpty(thumbnails.@default.url))
                return thumbnails.@default.url;
            return thumbnails.standard.url;
        }
    }

    public class VideoSnippet
    {
        public string categoryId;
        public string channelId;
        public string channelTitle;
        public string description;
        public string liveBroadcastContent;
        public string publishedAt;
        public string title;
        public string defaultAudioLanguage;
        public string[] tags;

        public Thumbnails thumbnails = new Thumbnails();
    }

    public class Thumbnails
    {
        [JsonProperty("default")]
        public ThumbnailImage @default = new ThumbnailImage();
        public ThumbnailImage high = new ThumbnailImage();
        public ThumbnailImage maxres = new ThumbnailImage();
        public ThumbnailImage medium = new ThumbnailImage();
        public ThumbnailImage standard = new ThumbnailImage();
    }

    public class ThumbnailImage
    {
        public int height;
        public int width;
        public string url;
    }

    public class VideoContentDetails
    {
        public bool caption;
        public string definition;
        public string dimension;
        public string duration;
        public bool licensedContent;
        public string projection;
    }

    public class VideoStatistics
    {
        /// <summary>
        /// Counts are kept as strings exactly as received, so they must be parsed before any
        /// arithmetic.
        /// </summary>
        public string commentCount;
        public string dislikeCount;
        public string favoriteCount;
        public string likeCount;
        public string viewCount;
    }
}
