// Small replacement for XLua's LuaEnv, LuaTable and attributes, handed on to KeraLua's native Lua 5.4: one Lua state per LuaEnv.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using static XLua.LuaDLL.Lua;

namespace XLua
{
	public class LuaEnv : IDisposable
	{
		public delegate byte[] CustomLoader(ref string filepath);

		internal IntPtr L;
		internal readonly ObjectTranslator translator;
		internal readonly List<CustomLoader> loaders = new List<CustomLoader>();
		public LuaTable Global { get; }

		// The generated wrappers' __Register(IntPtr) methods (types in namespace XLua.CSObjectWrap).
		static MethodInfo[] wrappers;

		public LuaEnv()
		{
			L = luaL_newstate();
			luaL_openlibs(L);
			translator = new ObjectTranslator(this);
			ObjectTranslatorPool.Instance.Add(L, translator);
			translator.Init(L);
			wrappers ??= AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
				.Where(t => t.Namespace == "XLua.CSObjectWrap").Select(t => t.GetMethod("__Register", BindingFlags.Public | BindingFlags.Static)).Where(m => m != null).ToArray();
			foreach (var m in wrappers) m.Invoke(null, new object[] { L });
			lua_rawgeti(L, LUA_REGISTRYINDEX, 2); // LUA_RIDX_GLOBALS
			Global = new LuaTable(this, luaL_ref(L, LUA_REGISTRYINDEX));
		}

		public void AddLoader(CustomLoader loader) => loaders.Add(loader);

		public object[] DoString(string chunk, string chunkName = "chunk")
		{
			lock (this) {
				Check();
				int top = lua_gettop(L);
				lua_rawgeti(L, LUA_REGISTRYINDEX, translator.tbRef);
				if (luaL_loadbuffer(L, System.Text.Encoding.UTF8.GetBytes(chunk), chunkName) != 0 || lua_pcallk(L, 0, -1, top + 1, IntPtr.Zero, IntPtr.Zero) != 0)
					Throw(top);
				var r = Enumerable.Range(top + 2, lua_gettop(L) - top - 1).Select(i => translator.GetObject(L, i, typeof(object))).ToArray();
				lua_settop(L, top);
				return r;
			}
		}

		// Calls the function held by registry ref r; returns its results converted to the given types.
		internal object[] Call(int r, object[] args, Type[] types)
		{
			lock (this) {
				Check();
				int top = lua_gettop(L);
				lua_rawgeti(L, LUA_REGISTRYINDEX, translator.tbRef);
				lua_rawgeti(L, LUA_REGISTRYINDEX, r);
				foreach (var a in args) translator.Push(L, a);
				if (lua_pcallk(L, args.Length, -1, top + 1, IntPtr.Zero, IntPtr.Zero) != 0) Throw(top);
				int n = lua_gettop(L);
				var res = types.Select((t, i) => top + 2 + i <= n ? translator.GetObject(L, top + 2 + i, t) : translator.GetObject(L, n + 1, t)).ToArray();
				lua_settop(L, top);
				return res;
			}
		}

		internal void Check() { if (L == IntPtr.Zero) throw new ObjectDisposedException("LuaEnv"); }

		void Throw(int top)
		{
			var msg = lua_tostring(L, -1);
			lua_settop(L, top);
			throw new Exception("lua error: " + msg);
		}

		public void Dispose()
		{
			lock (this) {
				if (L == IntPtr.Zero) return;
				lua_close(L);
				ObjectTranslatorPool.Instance.Remove(L);
				L = IntPtr.Zero;
			}
		}
	}

	public class LuaTable
	{
		readonly LuaEnv env;
		internal readonly int r;

		internal LuaTable(LuaEnv env, int r) { this.env = env; this.r = r; }

		// The table's field of that name (callers pass no dotted paths) as T (a delegate type binds the Lua function).
		public T GetInPath<T>(string path)
		{
			lock (env) {
				env.Check();
				var L = env.L;
				int top = lua_gettop(L);
				lua_rawgeti(L, LUA_REGISTRYINDEX, r);
				lua_pushstring(L, path);
				// A raw lookup, so the table's __index metamethod is never consulted and a dotted
				// path counts as one key; XLua walks the path with ordinary indexing.
				lua_rawget(L, -2);
				var o = env.translator.GetObject(L, -1, typeof(T));
				lua_settop(L, top);
				return (T)o;
			}
		}
	}

	public class LuaCallCSharpAttribute : Attribute { }
	public class CSharpCallLuaAttribute : Attribute { }
	public class MonoPInvokeCallbackAttribute : Attribute { public MonoPInvokeCallbackAttribute(Type type) { } }
}
