/*
 * Turns a video id into its list of resolution tags and URLs by calling a Lua function. Start runs
 * Init, which creates a private XLua environment, loads the 'parser' and 'main' modules and binds
 * the global parse_media. FindVideoRes calls that function, wraps each returned tag/URL pair in a
 * VideoRes and throws when none come back. Because parse_media is null until Start has run, an
 * earlier call throws NullReferenceException.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace Evmeria.Youtube.Support {
    public class LuaVideoParser : MonoBehaviour {
        /// <summary>
        /// Owned by this component: created in Init and disposed in OnDestroy.
        /// </summary>
        private XLua.LuaEnv luaenv;
        
        private ParserMediaFunction parse_media;

        
        // Use this for initialization
        void Start () {
            Init ();
        }
       
        // Update is called once per frame
        void Update () {
        }
        
        void OnDestroy() {
            parse_media = null;
            if (luaenv != null) {
                luaenv.Dispose ();
            }
        }

        /// <summary>
        /// XLua fills the int result and then the two out parameters, in order, from the Lua
        /// function's return values.
        /// </summary>
        [XLua.CSharpCallLua]
        public delegate int ParserMediaFunction(string vid, out Dictionary<string, string> data, out string errMsg);
        
        /// <summary>
        /// No custom loader is added, so 'parser' and 'main' resolve through XLua's default
        /// loaders.
        /// </summary>
        private void Init() {
            luaenv = new XLua.LuaEnv ();
            
            luaenv.DoString (@"
                            require 'parser'            
                            require 'main'");
            parse_media = luaenv.Global.GetInPath<ParserMediaFunction>("parse_media");
        }

        public List<VideoRes> FindVideoRes(string vid) {
            Dictionary<string, string> data = null;
            string errMsg = null;

            // The entry count is only logged; the results are built from the data dictionary
            // alone.
            int numOfEntries = parse_media(vid, out data, out errMsg);
            Debug.LogFormat ("numOfEntries: {0}", numOfEntries);
            Debug.LogFormat ("error message: {0}", errMsg);

            List<VideoRes> results = new List<VideoRes> ();
            // If Lua returns no dictionary, this loop throws NullReferenceException before the
            // empty-result check below is reached.
            foreach (KeyValuePair<string, string> e in data) {
                VideoRes r = new VideoRes ();
                r.resTag = e.Key;
                r.url = e.Value;
                // Stamps each entry with the local time at which it was parsed.
                r.decodedAt = System.DateTime.Now;
                Debug.LogFormat ("found video url: {0} : {1}", r.resTag, r.url);
                results.Add(r);
            }
            // An empty result becomes an exception carrying errMsg, or a generic text when errMsg
            // is null or empty.
            if (results.Count == 0) {
                Debug.LogWarningFormat("Video is not available. error:{0}", errMsg);
                if (string.IsNullOrEmpty(errMsg)) {
                    throw new Exception("reason=Video is not available, unknown error");
                } else {
                    throw new Exception(errMsg);
                }
            }
            return results;
        }
    }
}
