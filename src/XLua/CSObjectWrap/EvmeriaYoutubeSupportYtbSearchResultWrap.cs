/*
 * Exposes YtbSearchResult to Lua with four list-valued fields (videos, channels, playlists and
 * pagerTokens), each readable and writable from Lua, plus a parameterless constructor. __Register
 * puts the getters and setters on the object metatable and __CreateInstance on the class table.
 * Getters pass each List to the translator to push. Setters ask the translator to convert the Lua
 * value at slot 2 to the exact List type and then store it. Every callback reports C# exceptions
 * as Lua errors.
 */
namespace XLua.CSObjectWrap
{
    using System;
	using System.Collections.Generic;
    using XLua;
    using System.Collections.Generic;
    using Evmeria.Youtube.Support;
    using LuaAPI = XLua.LuaDLL.Lua;

    /// <summary>
    /// Stateless; all members are static callbacks keyed on the Lua state pointer.
    /// </summary>
    public class EvmeriaYoutubeSupportYtbSearchResultWrap 
    {
        public static void __Register(IntPtr L)
        {
        	ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            System.Type type = typeof(Evmeria.Youtube.Support.YtbSearchResult);
            // The counts 4 and 4 equal the four getters and four setters registered below and have
            // to change along with them.
            Utils.BeginObjectRegister(type, L, translator, 0, 0, 4, 4);
			
			
            // Each string is the Lua-side field name, so obj.videos in Lua reaches _g_get_videos.
            Utils.RegisterFunc(L, Utils.GETTER_IDX, "videos", _g_get_videos);
            Utils.RegisterFunc(L, Utils.GETTER_IDX, "channels", _g_get_channels);
            Utils.RegisterFunc(L, Utils.GETTER_IDX, "playlists", _g_get_playlists);
            Utils.RegisterFunc(L, Utils.GETTER_IDX, "pagerTokens", _g_get_pagerTokens);
            
			// The same four names under SETTER_IDX route Lua assignments such as obj.videos = list
			// to the setters.
			Utils.RegisterFunc(L, Utils.SETTER_IDX, "videos", _s_set_videos);
            Utils.RegisterFunc(L, Utils.SETTER_IDX, "channels", _s_set_channels);
            Utils.RegisterFunc(L, Utils.SETTER_IDX, "playlists", _s_set_playlists);
            Utils.RegisterFunc(L, Utils.SETTER_IDX, "pagerTokens", _s_set_pagerTokens);
			
			Utils.EndObjectRegister(type, L, translator, null, null, 
			    null, null, null);

		    // __CreateInstance runs when Lua calls the class itself, as in YtbSearchResult().
		    Utils.BeginClassRegister(type, L, __CreateInstance, 1, 0, 0);
			
			
            
			Utils.EndClassRegister(type, L, translator);
        }
        
        /// <summary>
        /// Builds an empty YtbSearchResult with its parameterless constructor and pushes it as the
        /// single result.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int __CreateInstance(IntPtr L)
        {
            try {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                // Exactly one stack value, the class table, is accepted: YtbSearchResult() has a
                // top of 1, while any extra argument raises the top to 2 or more and falls through
                // to the invalid-arguments error.
                if(LuaAPI.lua_gettop(L) == 1)
                {
                    
                    Evmeria.Youtube.Support.YtbSearchResult gen_ret = new Evmeria.Youtube.Support.YtbSearchResult();
                    translator.Push(L, gen_ret);
                    return 1;
                }
                
            }
            catch(Exception gen_e) {
                // The exception text becomes a Lua error, so no C# exception crosses the native
                // callback boundary.
                return LuaAPI.luaL_error(L, "c# exception:" + gen_e);
            }
            return LuaAPI.luaL_error(L, "invalid arguments to Evmeria.Youtube.Support.YtbSearchResult constructor!");
        }
        
        
        /// <summary>
        /// Unlike the string fields of YtbPlaylist, the list is given to translator.Push, which
        /// decides how the List&lt;YtbVideo&gt; appears in Lua.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int _g_get_videos(IntPtr L)
        {
            try {
            
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                // A value at slot 1 that is not a YtbSearchResult makes the cast or the field read
                // throw, and the catch reports that as a Lua error.
                Evmeria.Youtube.Support.YtbSearchResult gen_to_be_invoked = (Evmeria.Youtube.Support.YtbSearchResult)translator.FastGetCSObj(L, 1);
                translator.Push(L, gen_to_be_invoked.videos);
            } catch(Exception gen_e) {
                return LuaAPI.luaL_error(L, "c# exception:" + gen_e);
            }
            return 1;
        }
        
        [MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int _g_get_channels(IntPtr L)
        {
            try {
            
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                Evmeria.Youtube.Support.YtbSearchResult gen_to_be_invoked = (Evmeria.Youtube.Support.YtbSearchResult)translator.FastGetCSObj(L, 1);
                translator.Push(L, gen_to_be_invoked.channels);
            } catch(Exception gen_e) {
                return LuaAPI.luaL_error(L, "c# exception:" + gen_e);
            }
            return 1;
        }
        
        [MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int _g_get_playlists(IntPtr L)
        {
            try {
            
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                Evmeria.Youtube.Support.YtbSearchResult gen_to_be_invoked = (Evmeria.Youtube.Support.YtbSearchResult)translator.FastGetCSObj(L, 1);
                translator.Push(L, gen_to_be_invoked.playlists);
            } catch(Exception gen_e) {
                return LuaAPI.luaL_error(L, "c# exception:" + gen_e);
            }
            return 1;
        }
        
        /// <summary>
        /// pagerTokens holds SearchNavToken entries and is pushed the same way as the other lists.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int _g_get_pagerTokens(IntPtr L)
        {
            try {
            
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                Evmeria.Youtube.Support.YtbSearchResult gen_to_be_invoked = (Evmeria.Youtube.Support.YtbSearchResult)translator.FastGetCSObj(L, 1);
                translator.Push(L, gen_to_be_invoked.pagerTokens);
            } catch(Exception gen_e) {
                return LuaAPI.luaL_error(L, "c# exception:" + gen_e);
            }
            return 1;
        }
        
        /// <summary>
        /// GetObject converts slot 2 toward List&lt;YtbVideo&gt;, and the cast checks the result; a
        /// mismatch throws before the assignment, so the old list stays in place and Lua gets an
        /// error.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int _s_set_videos(IntPtr L)
        {
            try {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                Evmeria.Youtube.Support.YtbSearchResult gen_to_be_invoked = (Evmeria.Youtube.Support.YtbSearchResult)translator.FastGetCSObj(L, 1);
                gen_to_be_invoked.videos = (System.Collections.Generic.List<Evmeria.Youtube.Support.YtbVideo>)translator.GetObject(L, 2, typeof(System.Collections.Generic.List<Evmeria.Youtube.Support.YtbVideo>));
            } catch(Exception gen_e) {
                return LuaAPI.luaL_error(L, "c# exception:" + gen_e);
            }
            return 0;
        }
        
        /// <summary>
        /// The same conversion, cast and error path as _s_set_videos, here with
        /// List&lt;YtbChannel&gt;.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int _s_set_channels(IntPtr L)
        {
            try {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                Evmeria.Youtube.Support.YtbSearchResult gen_to_be_invoked = (Evmeria.Youtube.Support.YtbSearchResult)translator.FastGetCSObj(L, 1);
                gen_to_be_invoked.channels = (System.Collections.Generic.List<Evmeria.Youtube.Support.YtbChannel>)translator.GetObject(L, 2, typeof(System.Collections.Generic.List<Evmeria.Youtube.Support.YtbChannel>));
            } catch(Exception gen_e) {
                return LuaAPI.luaL_error(L, "c# exception:" + gen_e);
            }
            return 0;
        }
        
        /// <summary>
        /// The target type is List&lt;YtbPlaylist&gt;, the type that the other wrapper exposes to
        /// Lua.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int _s_set_playlists(IntPtr L)
        {
            try {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                Evmeria.Youtube.Support.YtbSearchResult gen_to_be_invoked = (Evmeria.Youtube.Support.YtbSearchResult)translator.FastGetCSObj(L, 1);
                gen_to_be_invoked.playlists = (System.Collections.Generic.List<Evmeria.Youtube.Support.YtbPlaylist>)translator.GetObject(L, 2, typeof(System.Collections.Generic.List<Evmeria.Youtube.Support.YtbPlaylist>));
            } catch(Exception gen_e) {
                return LuaAPI.luaL_error(L, "c# exception:" + gen_e);
            }
            return 0;
        }
        
        /// <summary>
        /// pagerTokens takes a List&lt;SearchNavToken&gt;; a value of another type fails the cast
        /// and is reported as a Lua error.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int _s_set_pagerTokens(IntPtr L)
        {
            try {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                Evmeria.Youtube.Support.YtbSearchResult gen_to_be_invoked = (Evmeria.Youtube.Support.YtbSearchResult)translator.FastGetCSObj(L, 1);
                gen_to_be_invoked.pagerTokens = (System.Collections.Generic.List<Evmeria.Youtube.Support.SearchNavToken>)translator.GetObject(L, 2, typeof(System.Collections.Generic.List<Evmeria.Youtube.Support.SearchNavToken>));
            } catch(Exception gen_e) {
                return LuaAPI.luaL_error(L, "c# exception:" + gen_e);
            }
            return 0;
        }
        
		
		
		
		
    }
}
