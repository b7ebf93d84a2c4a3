/*
 * Plain data holders for search and parse results. The LuaCallCSharp classes are the types that
 * the Lua search functions fill in and return inside YtbSearchResult, so Lua scripts can create
 * and set them. VideoRes has no such attribute; LuaVideoParser builds it in C# from the tag/URL
 * pairs that Lua returns. Counts and durations are held as strings, as the Lua side supplies them.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using XLua;
using Newtonsoft.Json;

namespace Evmeria.Youtube.Support {
    [LuaCallCSharp]
    public class YtbSearchResult {
        /// <summary>
        /// Any of these lists may be null; callers such as TestDemo check before enumerating.
        /// </summary>
        public List<YtbVideo> videos;
        public List<YtbChannel> channels;
        public List<YtbPlaylist> playlists;
        /// <summary>
        /// Each token pairs a display title with a token string.
        /// </summary>
        public List<SearchNavToken> pagerTokens;
    }

    [LuaCallCSharp]
    public class YtbVideo {
        public string vid;
        public string title;
        public string desc;
        public string duration;
        public string uploadTime;
        public string viewCount;
        public string userLink;
        public string userName;
    }

    [LuaCallCSharp]
    public class YtbPlaylist {
        public string id;
        public string title;
        public string userLink;
        public string userName;
        public string itemCount;
        public string thumb;
    }

    [LuaCallCSharp]
    public class YtbChannel {
        public string link;
        public string title;
        public string desc;
        public string videoCount;
        public string subscrCount;
        public string thumb;
    }

    [LuaCallCSharp]
    public class SearchNavToken {
        public string title;
        public string token;
    }

    public class VideoRes
    {
        /// <summary>
        /// Resolution tag as text; ResolutionAndResource parses it to an int and uses 0 when it is
        /// not numeric.
        /// </summary>
        public string resTag;
        public string url;
        /// <summary>
        /// Local time at which LuaVideoParser built this entry.
        /// </summary>
        public DateTime decodedAt;
    }
}
