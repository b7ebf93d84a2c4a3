/*
 * Runs YouTube searches through Lua scripts. At Start, Init creates an XLua environment, loads the
 * 'search' and 'main' modules and binds six global Lua functions to C# delegates. SearchVideo,
 * SearchChannel and SearchPlaylist each choose the safe or the plain delegate by the safeSearch
 * flag and return the YtbSearchResult that Lua builds. Until Start has run, the delegates are
 * null, so any Search call throws NullReferenceException. OnDestroy releases the delegates and
 * then disposes the environment.
 */
using System.Text;

using UnityEngine;
using Newtonsoft.Json.Linq;
using Evmeria.Youtube.Utils;

namespace Evmeria.Youtube.Support {
    public class LuaSearchProvider : MonoBehaviour {
        /// <summary>
        /// Created in Init and disposed in OnDestroy; the six delegates below are bound to
        /// functions inside it.
        /// </summary>
        private XLua.LuaEnv luaenv;

        /// <summary>
        /// Each search kind has a plain and a safe_ variant; only the video pair takes the extra
        /// time argument.
        /// </summary>
        private LuaSearchFunctionWithTime search_video;
        private LuaSearchFunctionWithTime safe_search_video;
        private LuaSearchFunction search_playlist;
        private LuaSearchFunction safe_search_playlist;
        private LuaSearchFunction search_channel;        
        private LuaSearchFunction safe_search_channel;

        // Use this for initialization
        void Start () {
            Init ();
        }
        
        /// <summary>
        /// The fields are nulled before Dispose, so this component no longer holds delegates bound
        /// to the environment when it is torn down.
        /// </summary>
        void OnDestroy() {
            search_video = null;
            safe_search_video = null;
            search_playlist = null;
            safe_search_playlist = null;
            search_channel = null;
            safe_search_channel = null;
            // The null check covers a component destroyed before Start ran, when Init never
            // created the environment.
            if (luaenv != null) {
                luaenv.Dispose ();
            }
        }

        //Lua函数匹配到C#类
        [XLua.CSharpCallLua]
        public delegate YtbSearchResult LuaSearchFunction(string q, string token);
        
        /// <summary>
        /// CSharpCallLua lets XLua build these delegate types from Lua functions; this variant adds
        /// the time filter used by video search.
        /// </summary>
        [XLua.CSharpCallLua]
        public delegate YtbSearchResult LuaSearchFunctionWithTime(string q, string token, string time);
        
        /// <summary>
        /// Order matters: the custom loader is registered before DoString so the require calls can
        /// consult it, and the GetInPath lookups run only after both modules have loaded and
        /// defined their globals.
        /// </summary>
        private void Init() {
            luaenv = new XLua.LuaEnv ();
            luaenv.AddLoader (DataCustomLoader);            

            luaenv.DoString (@"
                            require 'search'
                            require 'main'");
            // GetInPath reads the named global from the Lua state and converts the function into
            // the delegate type given.
            search_video = luaenv.Global.GetInPath<LuaSearchFunctionWithTime>("search_video");
            safe_search_video = luaenv.Global.GetInPath<LuaSearchFunctionWithTime>("safe_search_video");
            search_playlist = luaenv.Global.GetInPath<LuaSearchFunction>("search_playlist");
            safe_search_playlist = luaenv.Global.GetInPath<LuaSearchFunction>("safe_search_playlist");
            search_channel = luaenv.Global.GetInPath<LuaSearchFunction>("search_channel");
            safe_search_channel = luaenv.Global.GetInPath<LuaSearchFunction>("safe_search_channel");
        }

        /// <summary>
        /// The time filter is passed as the enum member's name; for example, SearchTime.AllTime
        /// reaches Lua as the string "AllTime". The query and token pass through unchanged.
        /// </summary>
        public YtbSearchResult SearchVideo(string q, string token, bool safeSearch, SearchTime time) {
            if (safeSearch) {
                return safe_search_video(q, token, time.ToString());
            } else {
                return search_video(q, token, time.ToString());
            }
        }

        /// <summary>
        /// Picks safe_search_channel or search_channel by the flag and returns the Lua result as
        /// is.
        /// </summary>
        public YtbSearchResult SearchChannel(string q, string token, bool safeSearch) {
            if (safeSearch) {
                return safe_search_channel(q, token);
            } else {
                return search_channel(q, token);
            }
        }

        /// <summary>
        /// Picks safe_search_playlist or search_playlist by the flag and returns the Lua result as
        /// is.
        /// </summary>
        public YtbSearchResult SearchPlaylist(string q, string token, bool safeSearch) {
            if (safeSearch) {
                return safe_search_playlist(q, token);
            } else {
                return search_playlist(q, token);
            }
        }

        /// <summary>
        /// XLua loader callback: it receives the module name from require and returns the source
        /// bytes, or null so that XLua tries its other loaders.
        /// </summary>
        private static byte[] DataCustomLoader(ref string filename) {
            string s = null;
            // "search" always returns null here, so that module comes from the other loaders.
            if (filename == "search") {
                return null;
            }
            
            if (!string.IsNullOrEmpty (s)) {
                return System.Text.Encoding.UTF8.GetBytes(s);
            }
            return null;
        }
    }
}
