/*
 * Exposes the YtbPlaylist type to Lua. __Register puts six field getters and six field setters on
 * the type's object metatable, then makes __CreateInstance the constructor on the class table.
 * Each accessor is a native Lua callback that finds the ObjectTranslator for the calling Lua
 * state, reads the target object from stack slot 1, and moves one string field between C# and Lua.
 * Any C# exception is turned into a Lua error instead of escaping the callback. __Register must
 * run on a Lua state before scripts there can read, write or construct these objects.
 */
namespace XLua.CSObjectWrap
{
    using System;
    using XLua;
    using Evmeria.Youtube.Support;
    using LuaAPI = XLua.LuaDLL.Lua;

    /// <summary>
    /// Holds no state; every member is static and works only through the Lua state pointer it is
    /// given.
    /// </summary>
    public class EvmeriaYoutubeSupportYtbPlaylistWrap 
    {
        /// <summary>
        /// Object accessors go between BeginObjectRegister and EndObjectRegister, and the
        /// constructor goes between BeginClassRegister and EndClassRegister; each registration has
        /// to sit inside its own Begin/End pair.
        /// </summary>
        public static void __Register(IntPtr L)
        {
        	// The translator is found from the state pointer, so the registration lands in the Lua
        	// state being set up and not in another live state.
        	ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            System.Type type = typeof(Evmeria.Youtube.Support.YtbPlaylist);
            // The last two counts, 6 and 6, equal the six getters and six setters registered
            // below; adding or removing an accessor means changing them too.
            Utils.BeginObjectRegister(type, L, translator, 0, 0, 6, 6);
			
			
            // The string is the name Lua code uses, so obj.title in Lua runs _g_get_title;
            // renaming the C# field does not change the Lua name.
            Utils.RegisterFunc(L, Utils.GETTER_IDX, "id", _g_get_id);
            Utils.RegisterFunc(L, Utils.GETTER_IDX, "title", _g_get_title);
            Utils.RegisterFunc(L, Utils.GETTER_IDX, "userLink", _g_get_userLink);
            Utils.RegisterFunc(L, Utils.GETTER_IDX, "userName", _g_get_userName);
            Utils.RegisterFunc(L, Utils.GETTER_IDX, "itemCount", _g_get_itemCount);
            Utils.RegisterFunc(L, Utils.GETTER_IDX, "thumb", _g_get_thumb);
            
			// Setters reuse the same names under SETTER_IDX, so the Lua assignment obj.title = x
			// runs _s_set_title.
			Utils.RegisterFunc(L, Utils.SETTER_IDX, "id", _s_set_id);
            Utils.RegisterFunc(L, Utils.SETTER_IDX, "title", _s_set_title);
            Utils.RegisterFunc(L, Utils.SETTER_IDX, "userLink", _s_set_userLink);
            Utils.RegisterFunc(L, Utils.SETTER_IDX, "userName", _s_set_userName);
            Utils.RegisterFunc(L, Utils.SETTER_IDX, "itemCount", _s_set_itemCount);
            Utils.RegisterFunc(L, Utils.SETTER_IDX, "thumb", _s_set_thumb);
			
			Utils.EndObjectRegister(type, L, translator, null, null, 
			    null, null, null);

		    // __CreateInstance becomes the function that runs when Lua calls the class itself, as
		    // in YtbPlaylist().
		    Utils.BeginClassRegister(type, L, __CreateInstance, 1, 0, 0);
			
			
            
			Utils.EndClassRegister(type, L, translator);
        }
        
        /// <summary>
        /// Builds a YtbPlaylist with its parameterless constructor and pushes it to Lua; the
        /// attribute marks the method as a native callback so it can be handed to Lua as a function
        /// pointer.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int __CreateInstance(IntPtr L)
        {
            try {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                // Only a stack holding exactly one value, the class table the call goes through,
                // takes this path: YtbPlaylist() leaves a top of 1, while YtbPlaylist("x") leaves
                // 2 and falls through to the invalid-arguments error.
                if(LuaAPI.lua_gettop(L) == 1)
                {
                    
                    Evmeria.Youtube.Support.YtbPlaylist gen_ret = new Evmeria.Youtube.Support.YtbPlaylist();
                    translator.Push(L, gen_ret);
                    // Returning 1 tells Lua that the one pushed object is the call's result.
                    return 1;
                }
                
            }
            catch(Exception gen_e) {
                // luaL_error raises a Lua error carrying the exception text, so the exception
                // never unwinds through the native Lua call; the int returned only fits the
                // callback signature.
                return LuaAPI.luaL_error(L, "c# exception:" + gen_e);
            }
            return LuaAPI.luaL_error(L, "invalid arguments to Evmeria.Youtube.Support.YtbPlaylist constructor!");
        }
        
        
        /// <summary>
        /// Reads slot 1, the object being indexed, and pushes its id as a Lua string; returning 1
        /// tells Lua that one value was pushed.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int _g_get_id(IntPtr L)
        {
            try {
            
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                // If slot 1 holds anything but a YtbPlaylist, the cast or the field read throws,
                // and the catch turns that into a Lua error.
                Evmeria.Youtube.Support.YtbPlaylist gen_to_be_invoked = (Evmeria.Youtube.Support.YtbPlaylist)translator.FastGetCSObj(L, 1);
                LuaAPI.lua_pushstring(L, gen_to_be_invoked.id);
            } catch(Exception gen_e) {
                return LuaAPI.luaL_error(L, "c# exception:" + gen_e);
            }
            return 1;
        }
        
        [MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int _g_get_title(IntPtr L)
        {
            try {
            
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                Evmeria.Youtube.Support.YtbPlaylist gen_to_be_invoked = (Evmeria.Youtube.Support.YtbPlaylist)translator.FastGetCSObj(L, 1);
                LuaAPI.lua_pushstring(L, gen_to_be_invoked.title);
            } catch(Exception gen_e) {
                return LuaAPI.luaL_error(L, "c# exception:" + gen_e);
            }
            return 1;
        }
        
        /// <summary>
        /// userLink is pushed as a plain string, the same way id is.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int _g_get_userLink(IntPtr L)
        {
            try {
            
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                Evmeria.Youtube.Support.YtbPlaylist gen_to_be_invoked = (Evmeria.Youtube.Support.YtbPlaylist)translator.FastGetCSObj(L, 1);
                LuaAPI.lua_pushstring(L, gen_to_be_invoked.userLink);
            } catch(Exception gen_e) {
                return LuaAPI.luaL_error(L, "c# exception:" + gen_e);
            }
            return 1;
        }
        
        [MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int _g_get_userName(IntPtr L)
        {
            try {
            
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                Evmeria.Youtube.Support.YtbPlaylist gen_to_be_invoked = (Evmeria.Youtube.Support.YtbPlaylist)translator.FastGetCSObj(L, 1);
                LuaAPI.lua_pushstring(L, gen_to_be_invoked.userName);
            } catch(Exception gen_e) {
                return LuaAPI.luaL_error(L, "c# exception:" + gen_e);
            }
            return 1;
        }
        
        /// <summary>
        /// itemCount is a string field, so Lua receives text such as "12", not the number 12.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int _g_get_itemCount(IntPtr L)
        {
            try {
            
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                Evmeria.Youtube.Support.YtbPlaylist gen_to_be_invoked = (Evmeria.Youtube.Support.YtbPlaylist)translator.FastGetCSObj(L, 1);
                LuaAPI.lua_pushstring(L, gen_to_be_invoked.itemCount);
            } catch(Exception gen_e) {
                return LuaAPI.luaL_error(L, "c# exception:" + gen_e);
            }
            return 1;
        }
        
        [MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int _g_get_thumb(IntPtr L)
        {
            try {
            
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                Evmeria.Youtube.Support.YtbPlaylist gen_to_be_invoked = (Evmeria.Youtube.Support.YtbPlaylist)translator.FastGetCSObj(L, 1);
                LuaAPI.lua_pushstring(L, gen_to_be_invoked.thumb);
            } catch(Exception gen_e) {
                return LuaAPI.luaL_error(L, "c# exception:" + gen_e);
            }
            return 1;
        }
        
        /// <summary>
        /// Slot 1 is the object and slot 2 the assigned value; returning 0 means nothing is pushed
        /// back.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int _s_set_id(IntPtr L)
        {
            try {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                Evmeria.Youtube.Support.YtbPlaylist gen_to_be_invoked = (Evmeria.Youtube.Support.YtbPlaylist)translator.FastGetCSObj(L, 1);
                // lua_tostring turns a Lua number into its string form, so obj.id = 5 stores "5";
                // a value with no string form, such as nil or a table, stores null without raising
                // an error.
                gen_to_be_invoked.id = LuaAPI.lua_tostring(L, 2);
            } catch(Exception gen_e) {
                return LuaAPI.luaL_error(L, "c# exception:" + gen_e);
            }
            return 0;
        }
        
        [MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int _s_set_title(IntPtr L)
        {
            try {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                Evmeria.Youtube.Support.YtbPlaylist gen_to_be_invoked = (Evmeria.Youtube.Support.YtbPlaylist)translator.FastGetCSObj(L, 1);
                gen_to_be_invoked.title = LuaAPI.lua_tostring(L, 2);
            } catch(Exception gen_e) {
                return LuaAPI.luaL_error(L, "c# exception:" + gen_e);
            }
            return 0;
        }
        
        [MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int _s_set_userLink(IntPtr L)
        {
            try {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                Evmeria.Youtube.Support.YtbPlaylist gen_to_be_invoked = (Evmeria.Youtube.Support.YtbPlaylist)translator.FastGetCSObj(L, 1);
                gen_to_be_invoked.userLink = LuaAPI.lua_tostring(L, 2);
            } catch(Exception gen_e) {
                return LuaAPI.luaL_error(L, "c# exception:" + gen_e);
            }
            return 0;
        }
        
        [MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int _s_set_userName(IntPtr L)
        {
            try {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                Evmeria.Youtube.Support.YtbPlaylist gen_to_be_invoked = (Evmeria.Youtube.Support.YtbPlaylist)translator.FastGetCSObj(L, 1);
                gen_to_be_invoked.userName = LuaAPI.lua_tostring(L, 2);
            } catch(Exception gen_e) {
                return LuaAPI.luaL_error(L, "c# exception:" + gen_e);
            }
            return 0;
        }
        
        /// <summary>
        /// A Lua number assigned here is kept as its string form, so obj.itemCount = 12 stores
        /// "12".
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int _s_set_itemCount(IntPtr L)
        {
            try {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                Evmeria.Youtube.Support.YtbPlaylist gen_to_be_invoked = (Evmeria.Youtube.Support.YtbPlaylist)translator.FastGetCSObj(L, 1);
                gen_to_be_invoked.itemCount = LuaAPI.lua_tostring(L, 2);
            } catch(Exception gen_e) {
                return LuaAPI.luaL_error(L, "c# exception:" + gen_e);
            }
            return 0;
        }
        
        /// <summary>
        /// thumb takes the same string conversion as the other setters.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int _s_set_thumb(IntPtr L)
        {
            try {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                Evmeria.Youtube.Support.YtbPlaylist gen_to_be_invoked = (Evmeria.Youtube.Support.YtbPlaylist)translator.FastGetCSObj(L, 1);
                gen_to_be_invoked.thumb = LuaAPI.lua_tostring(L, 2);
            } catch(Exception gen_e) {
                return LuaAPI.luaL_error(L, "c# exception:" + gen_e);
            }
            return 0;
        }
        
		
		
		
		
    }
}
