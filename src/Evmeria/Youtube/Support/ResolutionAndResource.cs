using System.Collections.Generic;

namespace Evmeria.Youtube.Support
{
    public class ResolutionAndResource
    {
        public int quality;
        public string url = string.Empty;

        public ResolutionAndResource(string resTag, string aUrl)
        {
            // A tag that is not an integer leaves quality at 0.
            int.TryParse (resTag, out quality);
            this.url = aUrl;
        }

        public enum FallbackType { NEXT_HIGHEST_RESOLUTION, NEXT_LOWEST_RESOLUTION }

        // static values for known resolution tags
        public static int TAG_720P = 22;
        public static int TAG_360P = 18;
        public static int TAG_240P = 36;
        public static int TAG_144P = 17;

        /// <summary>
        /// The array copies the tag values when the type loads. Reassigning a TAG field later
        /// changes isPreferedResolution but not this search order. Tag 5 is searched but is never
        /// preferred.
        /// </summary>
        public static readonly int[] knownResolutionTagIds = { TAG_144P, 5, TAG_240P, TAG_360P, TAG_720P };

        public static bool isPreferedResolution(int tag)
        {
            return tag == TAG_144P || tag == TAG_240P || tag == TAG_360P || tag == TAG_720P;
        }

        /// <summary>
        /// Finds the target in knownResolutionTagIds and scans from there: NEXT_LOWEST_RESOLUTION
        /// toward the start of the array, NEXT_HIGHEST_RESOLUTION toward the end. An unknown target
        /// makes the scan cover the whole array. For example, target 22 with 18 and 36 available
        /// gives "18" for NEXT_LOWEST_RESOLUTION. With no hit it returns the first available key,
        /// or null if there is none.
        /// </summary>
        public static string GetSupportedFallbackId(int targetId, FallbackType fallbackType, Dictionary<string, string> availableFmts)
        {
            int index = -1;
            int resCount = knownResolutionTagIds.Length;
            for (int i = 0; i < resCount; i += 1)
            {
                if (knownResolutionTagIds[i] == targetId)
                {
                    index = i;
                    break;
                }
            }
            if (fallbackType == FallbackType.NEXT_LOWEST_RESOLUTION)
            {
                for (int i = (index < 0) ? resCount - 1 : index; i >= 0; i -= 1)
                {
                    string key = knownResolutionTagIds[i].ToString();
                    if (availableFmts.ContainsKey(key))
                    {
                        return key;
                    }
                }
            }
            else if (fallbackType == FallbackType.NEXT_HIGHEST_RESOLUTION)
            {
                for (int i = (index < 0) ? 0 : index; i < resCount; i += 1)
                {
                    string key = knownResolutionTagIds[i].ToString();
                    if (availableFmts.ContainsKey(key))
                    {
                        return key;
                    }
                }
            }

            //resort to the first available fmt
            foreach (var pair in availableFmts)
            {
                return pair.Key;
            }
            return null;
        }
    }
}
