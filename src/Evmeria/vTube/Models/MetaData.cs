/*
 * Plain data classes that Newtonsoft.Json fills from the job responses: Feed and Playlist hold
 * lists of MetaData entries, and channel segments share BaseSegment, each subclass only presetting
 * its segment name. MetaData entries can nest further entries in videos, and their Meta id feeds
 * the computed thumbnail addresses, which are marked JsonIgnore so they are neither read from nor
 * written to JSON.
 */
using Newtonsoft.Json;

namespace Evmeria.vTube.Models
{
    public class Feed
    {
        public string id;
        public string title;
        public System.Collections.Generic.List<MetaData> videos;
    }

    public class Playlist
    {
        public string id;
        public string title;
        public System.Collections.Generic.List<MetaData> videos;
    }

    public class Channel
    {
        public string id;
        public string title;
        /// <summary>
        /// Preset instances mean a new Channel starts with all four segments named; Json.NET by
        /// default populates these existing objects, so a segment value in the JSON overrides the
        /// preset.
        /// </summary>
        public SegmentFeatured featured = new SegmentFeatured();
        public SegmentVideos videos = new SegmentVideos();
        public SegmentPlaylists playlists = new SegmentPlaylists();
        public SegmentChannels channels = new SegmentChannels();
    }

    public class BaseSegment
    {
        public string segment;
        public int pages;
        public MetaData[] data;
    }

    public class SegmentChannels : BaseSegment
    {
        public SegmentChannels()
        {
            segment = "channels";
        }
    }

    public class SegmentFeatured : BaseSegment
    {
        public SegmentFeatured()
        {
            segment = "featured";
        }
    }
    
    public class SegmentPlaylists : BaseSegment
    {
        public SegmentPlaylists()
        {
            segment = "playlists";
        }
    }

    public class SegmentVideos : BaseSegment
    {
        public SegmentVideos()
        {
            segment = "videos";
        }
    }

    public class MetaData
    {
        public string title;
        public string link;
        public int count;
        public string thumbnail;
        public Meta meta;
        public VideoInfoExtra videoInfoExtra;
        public System.Collections.Generic.List<MetaData> videos;
        /// <summary>
        /// Built from meta.id at the high size rather than from the thumbnail field.
        /// </summary>
        [JsonIgnore]
        public string thumbnailUrl { get { return meta.ThumbnailHigh; }}
    }

    public class Meta
    {
        public string linkType;
        public string id;

        [JsonIgnore]
        public string ThumbnailDefault { get { return GetThumbnail(ThumbnailSize.Default); }}
        [JsonIgnore]
        public string ThumbnailHigh { get { return GetThumbnail(ThumbnailSize.High); }}
        [JsonIgnore]
        public string ThumbnailMedium { get { return GetThumbnail(ThumbnailSize.Medium); }}
        [JsonIgnore]
        public string ThumbnailStandard { get { return GetThumbnail(ThumbnailSize.Standard); }}

        private enum ThumbnailSize
        {
            Default,
            Medium,
            High,
            Standard,
            Maxres,
        }

        /// <summary>
        /// Indexed by casting ThumbnailSize, so its order must match the enum: High is 2 and
        /// selects hqdefault, which is placed between the video id and .jpg.
        /// </summary>
        private static string[] sizeName = { "default", "mqdefault", "hqdefault", "sddefault", "maxresdefault" };
        private string GetThumbnail(ThumbnailSize size)
        {
            return string.Format("https://img.youtube.com/vi/{0}/{1}.jpg", id, sizeName[(int)size]);
        }
    }

    public class VideoInfoExtra
    {
        public string desc;
        public string duration;
        public string uploadTime;
        public string viewCount;
        public string userLink;
        public string userName;
    }
}
