// Small replacement for XLua's ObjectTranslator, ObjectTranslatorPool and Utils, handed on to KeraLua's native Lua 5.4:
// C# objects live in an object list and reach Lua as userdata holding their index; reflection serves every type
// the generated wrappers in XLua.CSObjectWrap do not register.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.InteropServices;
using XLua.LuaDLL;
using static XLua.LuaDLL.Lua;

namespace XLua
{
	public class ObjectTranslator
	{
		const int REG = LUA_REGISTRYINDEX;
		internal readonly LuaEnv env;
		readonly List<object> objs = new List<object>();
		readonly Stack<int> free = new Stack<int>();
		readonly Dictionary<Type, int> metaRefs = new Dictionary<Type, int>(), clsRefs = new Dictionary<Type, int>();
		internal int wrapRef, mkRef, tbRef, objMeta, clsMeta;

		internal ObjectTranslator(LuaEnv env) { this.env = env; }

		// Every C# function is wrapped in a Lua closure that turns the luaL_error marker into a Lua error.
		const string Boot = @"local find, searcher, E = ...
local function chk(...) if ... == E then error((select(2, ...)), 0) end return ... end
local function wrap(f) return function(...) return chk(f(...)) end end
find = wrap(find)
local function ns(p) return setmetatable({}, {__index = function(t, k) local n = p and p .. '.' .. k or k local v = find(n) or ns(n) rawset(t, k, v) return v end}) end
CS = ns()
table.insert(package.searchers, 2, wrap(searcher))
return wrap, function(m, fs, gs, ss)
	m.__index = function(o, k) local f = fs[k] if f ~= nil then return f end f = gs[k] if f then return f(o) end end
	m.__newindex = function(o, k, v) local f = ss[k] if not f then error('no field ' .. tostring(k), 2) end f(o, v) end
end, debug.traceback";

		internal void Init(IntPtr L)
		{
			if (luaL_loadbuffer(L, System.Text.Encoding.UTF8.GetBytes(Boot), "=xlua") != 0) throw new Exception(lua_tostring(L, -1));
			lua_pushcclosure(L, findType, 0);
			lua_pushcclosure(L, searcher, 0);
			lua_pushlightuserdata(L, ErrMark);
			if (lua_pcallk(L, 3, 3, 0, IntPtr.Zero, IntPtr.Zero) != 0) throw new Exception(lua_tostring(L, -1));
			tbRef = luaL_ref(L, REG); mkRef = luaL_ref(L, REG); wrapRef = luaL_ref(L, REG);
			Meta(L, objIndex, objCall); objMeta = luaL_ref(L, REG);
			Meta(L, clsIndex, null); clsMeta = luaL_ref(L, REG);
		}

		internal void PushFn(IntPtr L, lua_CSFunction f)
		{
			lua_rawgeti(L, REG, wrapRef);
			lua_pushcclosure(L, f, 0);
			lua_callk(L, 1, 1, IntPtr.Zero, IntPtr.Zero);
		}

		// A metatable; a wrapper-registered object type gets its __index/__newindex from mkRef instead.
		internal void Meta(IntPtr L, lua_CSFunction index, lua_CSFunction call)
		{
			lua_createtable(L, 0, 3);
			lua_pushcclosure(L, gc, 0); lua_setfield(L, -2, "__gc");
			if (index != null) { PushFn(L, index); lua_setfield(L, -2, "__index"); }
			if (call != null) { PushFn(L, call); lua_setfield(L, -2, "__call"); }
		}

		internal void ClassMeta(IntPtr L, lua_CSFunction call) => Meta(L, clsIndex, call);

		internal void NewUd(IntPtr L, object o, int meta)
		{
			int i;
			if (free.Count > 0) objs[i = free.Pop()] = o; else { i = objs.Count; objs.Add(o); }
			Marshal.WriteInt32(lua_newuserdatauv(L, (UIntPtr)4, 0), i);
			lua_rawgeti(L, REG, meta);
			lua_setmetatable(L, -2);
		}

		internal void SetObjMeta(Type t, int r) => metaRefs[t] = r;
		internal void SetClass(Type t, int r) => clsRefs[t] = r;

		void PushClass(IntPtr L, Type t)
		{
			if (!clsRefs.TryGetValue(t, out int r)) { NewUd(L, t, clsMeta); clsRefs[t] = r = luaL_ref(L, REG); }
			lua_rawgeti(L, REG, r);
		}

		public void Push(IntPtr L, object o)
		{
			switch (o) {
			case null: lua_pushnil(L); return;
			case string s: lua_pushstring(L, s); return;
			case bool b: lua_pushboolean(L, b ? 1 : 0); return;
			case double or float: lua_pushnumber(L, Convert.ToDouble(o)); return;
			case LuaTable t: lua_rawgeti(L, REG, t.r); return;
			}
			if (o.GetType().IsPrimitive) lua_pushinteger(L, Convert.ToInt64(o));
			else NewUd(L, o, metaRefs.TryGetValue(o.GetType(), out int m) ? m : objMeta);
		}

		public object FastGetCSObj(IntPtr L, int i) => lua_type(L, i) == 7 ? objs[Marshal.ReadInt32(lua_touserdata(L, i))] : null;

		public object GetObject(IntPtr L, int i, Type t)
		{
			switch (lua_type(L, i)) {
			case 1: return lua_toboolean(L, i) != 0;
			case 3:
				object n = lua_isinteger(L, i) != 0 ? lua_tointegerx(L, i, IntPtr.Zero) : (object)lua_tonumberx(L, i, IntPtr.Zero);
				return t == typeof(object) ? n : Convert.ChangeType(n, t, CultureInfo.InvariantCulture);
			case 4: return lua_tostring(L, i);
			case 5: return TableTo(L, i < 0 ? lua_gettop(L) + i + 1 : i, t);
			case 6:
				if (!typeof(Delegate).IsAssignableFrom(t)) return null;
				lua_pushvalue(L, i);
				return MakeDelegate(t, luaL_ref(L, REG));
			case 7: return FastGetCSObj(L, i);
			}
			return t.IsValueType ? Activator.CreateInstance(t) : null;
		}

		// A Lua table becomes a LuaTable (for object), a List<T>, a Dictionary<K,V>, or an object whose fields and
		// properties are filled from the table's string keys.
		object TableTo(IntPtr L, int i, Type t)
		{
			if (t == typeof(object) || t == typeof(LuaTable)) { lua_pushvalue(L, i); return new LuaTable(env, luaL_ref(L, REG)); }
			var o = Activator.CreateInstance(t);
			var g = t.GetGenericArguments();
			if (o is IList l) {
				for (int k = 1, n = (int)lua_rawlen(L, i); k <= n; k++) { lua_rawgeti(L, i, k); l.Add(GetObject(L, -1, g[0])); lua_settop(L, -2); }
				return l;
			}
			lua_pushnil(L);
			while (lua_next(L, i) != 0) {
				if (o is IDictionary d) d[GetObject(L, -2, g[0])] = GetObject(L, -1, g[1]);
				else if (lua_type(L, -2) == 4) SetMember(L, Member(t, lua_tostring(L, -2), false), o, -1);
				lua_settop(L, -2);
			}
			return o;
		}

		// Calls the first static overload taking as many arguments as Lua passed (first..top); -1 when none does.
		int Invoke(IntPtr L, MethodInfo[] ms, int first)
		{
			int top = lua_gettop(L);
			// Overloads are told apart only by argument count, not by the types of the Lua values,
			// and the first match in the list wins; XLua's reflection path also matches the
			// argument types.
			var m = ms.FirstOrDefault(x => x.GetParameters().Length == top - first + 1);
			if (m == null) return -1;
			var r = m.Invoke(null, m.GetParameters().Select((p, j) => GetObject(L, first + j, p.ParameterType)).ToArray());
			if (m.ReturnType == typeof(void)) return 0;
			Push(L, r);
			return 1;
		}

		// Static methods of one name, callable from Lua with '.'.
		sealed class MethodGroup { public MethodInfo[] Ms; public override string ToString() => Ms[0].DeclaringType + "." + Ms[0].Name; }

		static object Member(Type t, string name, bool st)
		{
			var ms = t.GetMember(name, BindingFlags.Public | (st ? BindingFlags.Static | BindingFlags.FlattenHierarchy : BindingFlags.Instance));
			if (ms.Length == 0) return null;
			if (ms[0] is FieldInfo || ms[0] is Type || ms[0] is PropertyInfo p && p.GetIndexParameters().Length == 0) return ms[0];
			// Instance methods give null here, so a method name on an object without a generated
			// wrapper reads as nil; XLua's reflection path exposes instance methods as well.
			return st ? new MethodGroup { Ms = ms.OfType<MethodInfo>().ToArray() } : null;
		}

		int PushMember(IntPtr L, object m, object o)
		{
			switch (m) {
			case FieldInfo f: Push(L, f.GetValue(o)); break;
			case PropertyInfo p: Push(L, p.GetValue(o)); break;
			case Type t: PushClass(L, t); break;
			default: Push(L, m); break;
			}
			return 1;
		}

		void SetMember(IntPtr L, object m, object o, int i)
		{
			if (m is FieldInfo f) f.SetValue(o, GetObject(L, i, f.FieldType));
			else if (m is PropertyInfo p) p.SetValue(o, GetObject(L, i, p.PropertyType));
		}

		static lua_CSFunction F(Func<ObjectTranslator, IntPtr, int> body) => L => {
			try { return body(ObjectTranslatorPool.Instance.Find(L), L); }
			catch (Exception e) { return luaL_error(L, "c# exception:" + (e is TargetInvocationException ti && ti.InnerException != null ? ti.InnerException : e)); }
		};

		// Objects: fields, properties, then 0-based list/array items.
		static readonly lua_CSFunction objIndex = F((tr, L) => {
			var o = tr.FastGetCSObj(L, 1);
			if (lua_type(L, 2) == 4) { var m = Member(o.GetType(), lua_tostring(L, 2), false); if (m != null) return tr.PushMember(L, m, o); }
			if (o is IList l && lua_type(L, 2) == 3) { long i = lua_tointegerx(L, 2, IntPtr.Zero); tr.Push(L, i >= 0 && i < l.Count ? l[(int)i] : null); return 1; }
			lua_pushnil(L);
			return 1;
		});
		static readonly lua_CSFunction objCall = F((tr, L) => {
			var g = (MethodGroup)tr.FastGetCSObj(L, 1);
			int n = tr.Invoke(L, g.Ms, 2);
			return n >= 0 ? n : luaL_error(L, "invalid arguments to " + g);
		});
		// Classes (CS.a.b.C): static members and nested types.
		static readonly lua_CSFunction clsIndex = F((tr, L) => {
			var m = lua_type(L, 2) == 4 ? Member((Type)tr.FastGetCSObj(L, 1), lua_tostring(L, 2), true) : null;
			if (m == null) { lua_pushnil(L); return 1; }
			return tr.PushMember(L, m, null);
		});
		static readonly lua_CSFunction gc = F((tr, L) => {
			int i = Marshal.ReadInt32(lua_touserdata(L, 1));
			tr.objs[i] = null; tr.free.Push(i);
			return 0;
		});
		static readonly lua_CSFunction findType = F((tr, L) => {
			string n = lua_tostring(L, 1);
			var t = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(n)).FirstOrDefault(x => x != null);
			if (t == null) lua_pushnil(L); else tr.PushClass(L, t);
			return 1;
		});
		// require: the custom loaders first, then Resources/<name>.lua beside the program.
		static readonly lua_CSFunction searcher = F((tr, L) => {
			string name = lua_tostring(L, 1), path = null;
			byte[] b = null;
			foreach (var ld in tr.env.loaders) { path = name; if ((b = ld(ref path)) != null) break; }
			if (b == null) {
				path = Path.Combine(AppContext.BaseDirectory, "Resources", name + ".lua");
				if (!File.Exists(path)) { lua_pushstring(L, "\n\tno file '" + path + "'"); return 1; }
				b = File.ReadAllBytes(path);
			}
			if (luaL_loadbuffer(L, b, "@" + path) != 0) return luaL_error(L, "error loading module '" + name + "': " + lua_tostring(L, -1));
			lua_pushstring(L, path);
			return 2;
		});

		// A Lua function as a C# delegate: in and ref parameters go to Lua, the result and then the out/ref
		// parameters are taken from Lua's return values in order.
		Delegate MakeDelegate(Type t, int r)
		{
			var inv = t.GetMethod("Invoke");
			var ps = inv.GetParameters();
			var pe = ps.Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
			var rt = new List<Type>();
			if (inv.ReturnType != typeof(void)) rt.Add(inv.ReturnType);
			rt.AddRange(pe.Where(p => p.IsByRef).Select(p => p.Type));
			var res = Expression.Variable(typeof(object[]));
			Func<object[], Type[], object[]> call = (a, types) => env.Call(r, a, types);
			var body = new List<Expression> { Expression.Assign(res, Expression.Invoke(Expression.Constant(call),
				Expression.NewArrayInit(typeof(object), pe.Where((p, j) => !ps[j].IsOut).Select(p => Expression.Convert(p, typeof(object)))),
				Expression.Constant(rt.ToArray()))) };
			int k = inv.ReturnType == typeof(void) ? 0 : 1;
			foreach (var p in pe.Where(p => p.IsByRef)) body.Add(Expression.Assign(p, Expression.Convert(Expression.ArrayIndex(res, Expression.Constant(k++)), p.Type)));
			if (inv.ReturnType != typeof(void)) body.Add(Expression.Convert(Expression.ArrayIndex(res, Expression.Constant(0)), inv.ReturnType));
			return Expression.Lambda(t, Expression.Block(inv.ReturnType, new[] { res }, body), pe).Compile();
		}
	}

	public class ObjectTranslatorPool
	{
		public static readonly ObjectTranslatorPool Instance = new ObjectTranslatorPool();
		readonly Dictionary<IntPtr, ObjectTranslator> map = new Dictionary<IntPtr, ObjectTranslator>();

		internal void Add(IntPtr L, ObjectTranslator t) { lock (map) map[L] = t; }
		internal void Remove(IntPtr L) { lock (map) map.Remove(L); }

		public ObjectTranslator Find(IntPtr L) { lock (map) return map.TryGetValue(L, out var t) ? t : null; }
	}

	// Registration calls of the generated wrappers. While an object type registers, the stack holds its
	// metatable, method, getter and setter tables; a class registers as a class userdata with the creator as __call.
	public static class Utils
	{
		public const int GETTER_IDX = -2, SETTER_IDX = -1;

		public static void BeginObjectRegister(Type type, IntPtr L, ObjectTranslator translator, int meta_count, int method_count, int getter_count, int setter_count)
		{
			translator.Meta(L, null, null);
			lua_createtable(L, 0, method_count);
			lua_createtable(L, 0, getter_count);
			lua_createtable(L, 0, setter_count);
		}

		public static void RegisterFunc(IntPtr L, int idx, string name, lua_CSFunction func)
		{
			idx = lua_gettop(L) + idx + 1;
			lua_pushstring(L, name);
			ObjectTranslatorPool.Instance.Find(L).PushFn(L, func);
			lua_rawset(L, idx);
		}

		public static void EndObjectRegister(Type type, IntPtr L, ObjectTranslator translator, lua_CSFunction csIndexer, lua_CSFunction csNewIndexer, Type base_type, lua_CSFunction arrayIndexer, lua_CSFunction arrayNewIndexer)
		{
			// csIndexer, csNewIndexer, base_type and the array indexers are ignored in this stub:
			// a key missing from the registered tables reads as nil and base-class members are not
			// looked up, while XLua falls back to them.
			lua_rawgeti(L, LUA_REGISTRYINDEX, translator.mkRef);
			for (int i = 0; i < 4; i++) lua_pushvalue(L, -5);
			lua_callk(L, 4, 0, IntPtr.Zero, IntPtr.Zero);
			lua_settop(L, -4);
			translator.SetObjMeta(type, luaL_ref(L, LUA_REGISTRYINDEX));
		}

		public static void BeginClassRegister(Type type, IntPtr L, lua_CSFunction creator, int class_field_count, int static_getter_count, int static_setter_count)
		{
			var tr = ObjectTranslatorPool.Instance.Find(L);
			tr.ClassMeta(L, creator);
			tr.NewUd(L, type, luaL_ref(L, LUA_REGISTRYINDEX));
		}

		public static void EndClassRegister(Type type, IntPtr L, ObjectTranslator translator) => translator.SetClass(type, luaL_ref(L, LUA_REGISTRYINDEX));
	}
}
