/*
 * Static helpers that the Lua scripts call, each class marked LuaCallCSharp: HTML queries by CSS
 * selector, blocking HTTP fetches and URL escaping, JSON parsing and path lookup, regex matching,
 * and text extraction from YouTube links, durations, counters and search tokens. Most helpers
 * return null when input is missing or nothing matches, so Lua receives nil rather than an error.
 * The exceptions are the JSON parsers, which throw on bad input, and extract_counter and
 * extract_search_token, which return "0" on empty input.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

using UnityEngine;
using XLua;
using HtmlAgilityPack;
using css2xpath;
using Newtonsoft.Json.Linq;
using BestHTTP;

namespace Evmeria.Youtube.Utils {
    /// <summary>
    /// HtmlAgilityPack extension
    /// </summary>
    [LuaCallCSharp]
    public static class HapExt {        
        /// <summary>
        /// Parses the markup and returns its root node; later queries start from this node.
        /// </summary>
        public static HtmlNode from_html(string s) {
            var doc = new HtmlDocument ();
            doc.LoadHtml (s);
            return doc.DocumentNode;
        }

        /// <summary>
        /// The selector is converted to XPath with the "descendant-or-self::" axis, so the start
        /// node itself can match as well as its descendants.
        /// </summary>
        public static HtmlNode[] elements_of(HtmlNode node, string path) {
            var xpath = Converter.CSSToXPath (path, "descendant-or-self::");
            var coll = node.SelectNodes (xpath);
            // HtmlAgilityPack's SelectNodes returns null when nothing matches; that case is turned
            // into an empty array.
            if (coll == null)
                return new HtmlNode[0];
            return coll.ToArray ();
        }

        /// <summary>
        /// SelectSingleNode yields null when nothing matches, and that null is returned as is.
        /// </summary>
        public static HtmlNode first_of(HtmlNode node, string path) {
            var xpath = Converter.CSSToXPath (path, "descendant-or-self::");
            return node.SelectSingleNode (xpath);
        }

        /// <summary>
        /// Returns the last match in document order, or null when there are no matches.
        /// </summary>
        public static HtmlNode last_of(HtmlNode node, string path) {
            var xpath = Converter.CSSToXPath (path, "descendant-or-self::");
            var coll = node.SelectNodes (xpath);
            if (coll == null)
                return null;
            return coll.Last ();
        }

        /// <summary>
        /// Passing null as the default makes a missing attribute come back as null.
        /// </summary>
        public static string attr_of(HtmlNode node, string name) {
            return node.GetAttributeValue (name, null);
        }

        /// <summary>
        /// Empty inner text is mapped to null, so Lua sees nil and not an empty string.
        /// </summary>
        public static string text_of(HtmlNode node) {
            var r = node.InnerText;
            if (string.IsNullOrEmpty(r))
                return null;
            return r;
        }
    }

    /// <summary>
    /// IO(Http) extension
    /// </summary>
    [LuaCallCSharp]
    public static class IOExt {
        /// <summary>
        /// Blocks until the request finishes; on a network or HTTP failure the result is an empty
        /// string.
        /// </summary>
        public static string fetch_url(string url) {
            return Util.fetchURLAsString (url);
        }

        public static string fetch_url_with_cookie(string url, string cookieStr) {
            return Util.fetchURLAsString (url, cookieStr);
        }

        /// <summary>
        /// Percent-escapes the text as UTF-8 through Unity's WWW helper.
        /// </summary>
        public static string url_encode(string url) {
            return WWW.EscapeURL(url, Encoding.UTF8);
        }

        public static string url_decode(string url) {
            return WWW.UnEscapeURL(url, Encoding.UTF8);
        }
    }

    /// <summary>
    /// JSonPath extension
    /// </summary>
    [LuaCallCSharp]
    public static class JsonPathExt {
        /// <summary>
        /// return array of JToken
        /// </summary>
        /// <param name="s">string.</param>
        public static JToken[] to_json_map_array(string s) {
            // JArray.Parse throws when the text is not a JSON array; otherwise the elements come
            // back as a plain array.
            var jAry = JArray.Parse (s);
            return jAry.ToObject<List<JToken>>().ToArray();
        }

        /// <summary>
        /// Throws on invalid JSON or when the top-level value is not an object.
        /// </summary>
        public static JObject to_json_map(string s) {
            return JObject.Parse (s);
        }

        /// <summary>
        /// path is a JSONPath expression for SelectToken; a null map or a path with no match gives
        /// null.
        /// </summary>
        public static string read_value_on_path(JObject map, string path) {
            if (map == null)
                return null;
            var jToken = map.SelectToken (path);
            if (jToken == null)
                return null;
            return jToken.Value<string>();
        }
    }

    /// <summary>
    /// Regex extension
    /// </summary>
    [LuaCallCSharp]
    public static class ReExt {
        /// <summary>
        /// Only the first match is used. Example: "abc123" with pattern "([a-z]+)(\d+)" and
        /// groupIdx 2 gives "123"; a group index that does not exist in the match gives an empty
        /// string.
        /// </summary>
        public static string re_search_by_group(string s, string pattern, int groupIdx) {
            if (string.IsNullOrEmpty(s) || string.IsNullOrEmpty(pattern))
                return null;

            var m = Regex.Match (s, pattern);
            if (m.Success) {
                return m.Groups [groupIdx].Value;
            }
            return null;
        }

        /// <summary>
        /// Returns null, not an empty array, when either input is empty or nothing matches.
        /// </summary>
        public static Match[] re_match_groups(string s, string pattern) {
            if (string.IsNullOrEmpty(s) || string.IsNullOrEmpty(pattern))
                return null;

            var m = Regex.Matches (s, pattern);
            if (m.Count > 0) {
                return m.Cast<Match> ().ToArray ();
            }
            return null;
        }

        /// <summary>
        /// Escapes regex metacharacters so the text matches literally; empty input gives null.
        /// </summary>
        public static string re_escape(string s) {
            if (string.IsNullOrEmpty(s))
                return null;
            return Regex.Escape (s);
        }

    }
    
    /// <summary>
    /// Youtube extension
    /// </summary>
    [LuaCallCSharp]
    public static class YtbExt {

        /// <summary>
        /// Returns group 1, the id after "/watch?v=" up to the next '&' or '#', or null when the link lacks it.
        /// </summary>
        public static string extract_video_id(string link) {
            // Example: ".../watch?v=abc123&t=10" yields "abc123". Regex.Match throws
            // ArgumentNullException for a null link.
            string pattern = @".*/watch\?v=([^&#]+)";
            var m = Regex.Match (link, pattern);
            if (m.Success) {
                Debug.LogFormat ("match vid: {0} from {1}", m.Value, link);
                return m.Groups [1].Value;
            }
            return null;
        }

        public static string extract_playlist_id(string link) {
            // The greedy prefix means the last "list=" wins and (.+) takes the rest of the string;
            // for example, "/watch?v=a&list=L1&index=3" yields "L1&index=3".
            string pattern = @".*/.*\?.*list=(.+)";
            var m = Regex.Match (link, pattern);
            if (m.Success) {
                return m.Groups [1].Value;
            }
            return null;
        }

        /// <summary>
        /// Returns "00:00:30" for null input; any other input starts from the template "00:00:00".
        /// </summary>
        public static string extract_duration(string rawInput) {
            string durationString = "00:00:30"; 
            var sb = new StringBuilder ("00:00:00");
            if (rawInput != null) {
                rawInput = rawInput.Trim ();
                var chars = rawInput.ToCharArray ();
                int jj = rawInput.Length - 1;
                int kk = sb.Length - 1;
                // Scans the trimmed input from its end and writes digits and colons right-aligned
                // over the template, skipping other characters. It stops at whitespace or when the
                // template is full. Example: "Duration: 4:05" becomes "00:04:05", and text with no
                // digits leaves "00:00:00".
                while (jj >= 0) {
                    var ch = chars [jj];
                    if (char.IsWhiteSpace(ch))
                        break;
                    if (kk < 0)
                        break;
                    if (char.IsDigit (ch) || ch == ':') {
                        sb [kk] = ch;
                        --kk;
                    }
                    --jj;
                } 
                durationString = sb.ToString ();                
            }
            return durationString;
        }

        /// <summary>
        /// Keeps digits only, so "1,234 views" gives "1234". Null or empty input gives "0", but
        /// text with no digits gives "".
        /// </summary>
        public static string extract_counter(string rawInput) {
            if (string.IsNullOrEmpty (rawInput))
                return "0";

            var chars = rawInput.ToCharArray ();
            var sb = new StringBuilder ();
            for (int ii = 0, jj = chars.Length - 1; ii <= jj; ++ii) {
                var ch = chars [ii];
                if (char.IsDigit (ch)) {
                    sb.Append (ch);
                }
            }
            return sb.ToString ();
        }

        /// <summary>
        /// Returns the text after the first '?', the whole input when there is no '?', and "0" for
        /// null or empty input. Example: "/results?sp=XYZ" gives "sp=XYZ".
        /// </summary>
        public static string extract_search_token(string rawInput) {
            if (string.IsNullOrEmpty (rawInput))
                return "0";

            var iPos = rawInput.IndexOf ('?');
            if (iPos < 0)
                return rawInput;
            return rawInput.Substring (iPos+1);
        }
    }
}
