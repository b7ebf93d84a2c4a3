// Small replacement for XLua's LuaDLL, handed on to KeraLua's native Lua 5.4 (lua54): only the raw calls used here.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace XLua.LuaDLL
{
	public delegate int lua_CSFunction(IntPtr L);

	public static class Lua
	{
		const string D = "lua54";
		public const int LUA_REGISTRYINDEX = -1001000;
		// luaL_error does not longjmp over C# frames: it returns this marker and the message, and the
		// Lua closure around every C# function raises the error (see ObjectTranslator.Boot).
		internal static readonly IntPtr ErrMark = (IntPtr)0x7E1A;
		[DllImport(D)] public static extern IntPtr luaL_newstate();
		[DllImport(D)] public static extern void luaL_openlibs(IntPtr L);
		[DllImport(D)] public static extern void lua_close(IntPtr L);
		[DllImport(D)] public static extern int lua_gettop(IntPtr L);
		[DllImport(D)] public static extern void lua_settop(IntPtr L, int idx);
		[DllImport(D)] public static extern void lua_pushvalue(IntPtr L, int idx);
		[DllImport(D)] public static extern int lua_type(IntPtr L, int idx);
		[DllImport(D)] public static extern int lua_toboolean(IntPtr L, int idx);
		[DllImport(D)] public static extern int lua_isinteger(IntPtr L, int idx);
		[DllImport(D)] public static extern long lua_tointegerx(IntPtr L, int idx, IntPtr isnum);
		[DllImport(D)] public static extern double lua_tonumberx(IntPtr L, int idx, IntPtr isnum);
		[DllImport(D)] static extern IntPtr lua_tolstring(IntPtr L, int idx, out UIntPtr len);
		[DllImport(D)] public static extern IntPtr lua_touserdata(IntPtr L, int idx);
		[DllImport(D)] public static extern void lua_pushnil(IntPtr L);
		[DllImport(D)] public static extern void lua_pushboolean(IntPtr L, int b);
		[DllImport(D)] public static extern void lua_pushinteger(IntPtr L, long n);
		[DllImport(D)] public static extern void lua_pushnumber(IntPtr L, double n);
		[DllImport(D)] static extern IntPtr lua_pushlstring(IntPtr L, byte[] s, UIntPtr len);
		[DllImport(D)] public static extern void lua_pushlightuserdata(IntPtr L, IntPtr p);
		[DllImport(D)] public static extern void lua_pushcclosure(IntPtr L, lua_CSFunction f, int n);
		[DllImport(D)] public static extern void lua_createtable(IntPtr L, int narr, int nrec);
		[DllImport(D)] public static extern IntPtr lua_newuserdatauv(IntPtr L, UIntPtr size, int nuv);
		[DllImport(D)] public static extern void lua_setfield(IntPtr L, int idx, string k);
		[DllImport(D)] public static extern int lua_rawget(IntPtr L, int idx);
		[DllImport(D)] public static extern int lua_rawgeti(IntPtr L, int idx, long n);
		[DllImport(D)] public static extern void lua_rawset(IntPtr L, int idx);
		[DllImport(D)] public static extern UIntPtr lua_rawlen(IntPtr L, int idx);
		[DllImport(D)] public static extern int lua_setmetatable(IntPtr L, int idx);
		[DllImport(D)] public static extern int lua_next(IntPtr L, int idx);
		[DllImport(D)] public static extern int luaL_ref(IntPtr L, int t);
		[DllImport(D)] public static extern int luaL_loadbufferx(IntPtr L, byte[] buf, UIntPtr sz, string name, string mode);
		[DllImport(D)] public static extern int lua_pcallk(IntPtr L, int nargs, int nres, int msgh, IntPtr ctx, IntPtr k);
		[DllImport(D)] public static extern void lua_callk(IntPtr L, int nargs, int nres, IntPtr ctx, IntPtr k);

		public static string lua_tostring(IntPtr L, int idx)
		{
			IntPtr p = lua_tolstring(L, idx, out UIntPtr n);
			if (p == IntPtr.Zero) return null;
			var b = new byte[(int)n];
			Marshal.Copy(p, b, 0, b.Length);
			return Encoding.UTF8.GetString(b);
		}

		public static void lua_pushstring(IntPtr L, string s)
		{
			if (s == null) { lua_pushnil(L); return; }
			var b = Encoding.UTF8.GetBytes(s);
			lua_pushlstring(L, b, (UIntPtr)b.Length);
		}

		/// <summary>
		/// Lua's luaL_error raises and never returns, whereas this returns 2, the count of values
		/// it pushed (marker below the message), so a C# function can end with return luaL_error(L,
		/// msg).
		/// </summary>
		public static int luaL_error(IntPtr L, string msg)
		{
			lua_pushlightuserdata(L, ErrMark);
			lua_pushstring(L, msg);
			return 2;
		}

		/// <summary>
		/// Lua's own luaL_loadbuffer passes the bytes to luaL_loadbufferx unchanged with a null
		/// mode, while this one first drops a leading UTF-8 BOM, so such a chunk is loaded from its
		/// fourth byte.
		/// </summary>
		public static int luaL_loadbuffer(IntPtr L, byte[] b, string name)
		{
			int o = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0; // skip a UTF-8 BOM
			if (o > 0) b = b[o..];
			return luaL_loadbufferx(L, b, (UIntPtr)b.Length, name, null);
		}
	}
}
