/*
 * Bridges the Lua parser and resolution selection. hackVideoUrl gets tag/URL pairs from the
 * scene's LuaVideoParser and keeps only the tags that isPreferedResolution accepts.
 * GetVideoUrlResources then picks one of those entries by target tag and fallback direction, using
 * GetSupportedFallbackId.
 */
using System;
using System.Collections.Generic;

using Evmeria.Youtube.Utils;

using Evmeria.Youtube.Support;

namespace Evmeria.Youtube.Support
{
    public class YouTubeUrlDecipher
    {
        public YouTubeUrlDecipher()
        {
        }

        /// <summary>
        /// FindObjectOfType returns null when the scene has no LuaVideoParser; the next call would
        /// then throw NullReferenceException. Exceptions from FindVideoRes propagate to the caller.
        /// </summary>
        public static List<ResolutionAndResource> hackVideoUrl(string video_id)
        {

            var p = UnityEngine.Object.FindObjectOfType<LuaVideoParser> ();
            var resList = p.FindVideoRes (video_id);
            var r = new List<ResolutionAndResource> ();
            foreach (VideoRes res in resList) {
                // A tag that is not an integer parses to quality 0, and the preference check below
                // drops it.
                var item = new ResolutionAndResource (res.resTag, res.url);
                if (!ResolutionAndResource.isPreferedResolution (item.quality))
                    continue;
                r.Add (item);
            }
            return r;
        }

        public static ResolutionAndResource GetVideoUrlResources(List<ResolutionAndResource> resolutions, int targetFmtAndResolutionId, ResolutionAndResource.FallbackType fallBackType)
        {
            // Null or empty input returns null without consulting the fallback logic.
            if (resolutions == null || resolutions.Count == 0)
            {
                return null;
            }
            // id -> url
            Dictionary<string, string> availableFmts = new Dictionary<string, string>();
            foreach (ResolutionAndResource s in resolutions)
            {
                // Dictionary.Add throws ArgumentException if two entries share a quality, so the
                // list must hold each quality only once.
                availableFmts.Add(s.quality.ToString(), s.url);
            }

            // Example: qualities 18 and 36 with target 22 and NEXT_LOWEST_RESOLUTION scan the
            // known tags {17, 5, 36, 18, 22} down from 22 and stop at "18".
            string bestFmt = ResolutionAndResource.GetSupportedFallbackId(targetFmtAndResolutionId, fallBackType, availableFmts);
            if (bestFmt == null)
            {
                return null;
            }
            int bestFmtInt;
            // The key was produced by quality.ToString(), so parsing it back yields the same
            // integer.
            int.TryParse (bestFmt, out bestFmtInt);

            // Returns the first entry whose quality matches the chosen key.
            foreach (ResolutionAndResource s in resolutions)
            {
                if (s.quality == bestFmtInt)
                {
                    return s;
                }
            }

            return null;
        }
    }
}
