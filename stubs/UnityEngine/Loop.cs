// Stand-in for the Unity engine's player loop: the host entry point StandIn, Time, lifecycle messages, coroutines, Invoke timers and destroys.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	// What the host (and tests) call: set the data folder, build prefabs, tick frames, quit.
	public static class StandIn
	{
		public static string ExternalStoragePath { get; private set; }
		public static string VRDeviceName { get; set; } = "Oculus";         // VRSettings.loadedDeviceName: "Oculus", "daydream" or "cardboard"
		public static bool QuitRequested { get; set; }                       // set by Application.Quit
		public static TextWriter Log { get; set; }                           // Debug.Log* output; null means Console.Out
		public static readonly List<Exception> Exceptions = new List<Exception>(); // exceptions Debug.LogException saw

		public static void SetDataFolder(string root)
		{
			Application.persistentDataPath = Path.Combine(root, "data");
			Application.temporaryCachePath = Path.Combine(root, "cache");
			ExternalStoragePath = Path.Combine(root, "sdcard");
			foreach (var d in new[] { Application.persistentDataPath, Application.temporaryCachePath, ExternalStoragePath }) Directory.CreateDirectory(d);
			PlayerPrefs.Reload();
		}

		// One player-loop tick: Start, FixedUpdate, Update, Invoke timers, coroutines, OnGUI, end of frame, destroys.
		public static void Frame(float deltaTime) => Loop.Frame(deltaTime);

		// Builds an asset (a prefab): objects made inside build get no lifecycle and are not in the scene; Instantiate it.
		public static GameObject Prefab(string name, Action<GameObject> build)
		{
			Loop.assetDepth++;
			try { var go = new GameObject(name); build?.Invoke(go); return go; } finally { Loop.assetDepth--; }
		}

		// Builds scene objects as a scene load does: their Awake/OnEnable run once build returns, after the fields are wired.
		public static void Load(Action build)
		{
			Loop.loading++;
			try { build(); } finally { Loop.loading--; }
			if (Loop.loading == 0) foreach (var go in Loop.objects.Where(g => g.transform.parent is null).ToArray()) Loop.Activate(go);
		}

		// OnApplicationQuit to all, every object destroyed, PlayerPrefs saved; then time and queues restart so a new scene can be built.
		public static void Shutdown()
		{
			foreach (var mb in Loop.Behaviours().Where(b => b.enableCalled)) Loop.Call(mb, "OnApplicationQuit");
			foreach (var go in Loop.objects.Where(g => g.transform.parent is null).ToArray()) Loop.DestroyNow(go);
			PlayerPrefs.Save();
			Loop.objects.Clear(); Loop.coroutines.Clear(); Loop.invokes.Clear(); Loop.destroyQueue.Clear();
			Time.time = Time.deltaTime = 0f; Time.frameCount = 0;
			QuitRequested = false;
		}
	}

	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float unscaledDeltaTime => deltaTime;
		// advances with the frames the host runs (not the wall clock), so tests control it
		public static float realtimeSinceStartup => time;
		public static int frameCount { get; internal set; }
	}

	public class YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction { internal readonly float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object wait;
		internal int waitFrame;
		internal bool waitInEndOfFrame, done;
		internal float waitUntil;
		internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); }
		internal void Stop() { done = true; stack.Clear(); }
	}

	static class Loop
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Object> destroyQueue = new List<Object>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<Invocation> invokes = new List<Invocation>();
		internal static int assetDepth, loading;
		static bool inEndOfFrame;
		internal class Invocation { internal MonoBehaviour owner; internal string method; internal float due, rate; }

		internal static IEnumerable<Object> SceneComponents(Type t)
		{
			foreach (var go in objects.ToArray())
			{
				if (go.destroyed || !go.activeInHierarchy) continue;
				if (t.IsInstanceOfType(go)) yield return go;
				foreach (var c in go.components.ToArray()) if (!c.destroyed && t.IsInstanceOfType(c)) yield return c;
			}
		}
		internal static IEnumerable<MonoBehaviour> Behaviours() =>
			objects.ToArray().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>().ToArray());

		// Messages: most-derived method of that name (any visibility) without parameters.
		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
		internal static MethodInfo FindMethod(Type type, string name)
		{
			lock (methods)
			{
				if (methods.TryGetValue((type, name), out var m)) return m;
				for (var t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
					m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.FirstOrDefault(x => x.Name == name && x.GetParameters().Length == 0);
				return methods[(type, name)] = m;
			}
		}
		internal static void Call(MonoBehaviour mb, string name)
		{
			try { FindMethod(mb.GetType(), name)?.Invoke(mb, null); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
		}
		static void Send(string message)
		{
			foreach (var mb in Behaviours()) if (mb.started && mb.enableCalled && !mb.destroyed && mb.gameObject.activeInHierarchy) Call(mb, message);
		}

		// Lifecycle
		internal static void Wake(Component c)
		{
			if (!c.awoken) { c.awoken = true; if (c is MonoBehaviour mb) Call(mb, "Awake"); }
			if (c.destroyed || !c.gameObject.activeInHierarchy) return;
			if (c is Behaviour b ? b.enabled && !b.enableCalled : !c.enableCalled)
			{
				c.enableCalled = true;
				if (c is MonoBehaviour m) Call(m, "OnEnable");
			}
		}
		internal static void Activate(GameObject go)
		{
			if (go.destroyed || go.isAsset || !go.activeInHierarchy) return;
			foreach (var c in go.components.ToArray())
			{
				if (!go.activeInHierarchy) return;
				if (!c.destroyed) Wake(c);
			}
			foreach (var ch in go.transform.children.ToArray()) if (ch.gameObject.activeSelf) Activate(ch.gameObject);
		}
		internal static void Deactivate(GameObject go)
		{
			foreach (var c in go.components.ToArray())
			{
				if (c is MonoBehaviour mb) mb.StopAllCoroutines();
				if (!c.enableCalled || c.destroyed) continue;
				c.enableCalled = false;
				if (c is MonoBehaviour m) Call(m, "OnDisable");
			}
			foreach (var ch in go.transform.children.ToArray()) if (ch.gameObject.activeSelf) Deactivate(ch.gameObject);
		}
		internal static void EnabledChanged(Behaviour b)
		{
			if (b.destroyed || b.gameObject == null || b.gameObject.isAsset || !b.awoken || !b.gameObject.activeInHierarchy) return;
			if (b.enabled == b.enableCalled) return;
			b.enableCalled = b.enabled;
			if (b is MonoBehaviour m) Call(m, b.enabled ? "OnEnable" : "OnDisable");
		}

		internal static void DestroyNow(Object o)
		{
			if (o == null) return;
			if (o is GameObject go)
			{
				if (go.activeInHierarchy && !go.isAsset) Deactivate(go);
				go.transform.Detach();
				DestroyTree(go);
			}
			else if (o is Transform) Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
			else if (o is Component c)
			{
				if (c.enableCalled) { c.enableCalled = false; if (c is MonoBehaviour m) Call(m, "OnDisable"); }
				Forget(c);
				c.gameObject.components.Remove(c);
			}
			else o.destroyed = true;
		}
		static void DestroyTree(GameObject go)
		{
			if (go.destroyed) return;
			foreach (var c in go.components.ToArray()) Forget(c);
			foreach (var ch in go.transform.children.ToArray()) DestroyTree(ch.gameObject);
			go.destroyed = true;
			objects.Remove(go);
		}
		static void Forget(Component c)
		{
			if (c.destroyed) return;
			if (c is MonoBehaviour mb)
			{
				mb.StopAllCoroutines();
				if (c.awoken) Call(mb, "OnDestroy");
				invokes.RemoveAll(i => i.owner == mb);
			}
			c.destroyed = true;
		}

		// Coroutines
		internal static void Step(Coroutine co)
		{
			while (!co.done)
			{
				if (co.stack.Count == 0) { co.done = true; break; }
				var top = co.stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); co.Stop(); break; }
				if (co.done) break;
				if (!more) { co.stack.Pop(); continue; }
				var y = top.Current;
				if (y is IEnumerator inner) { co.stack.Push(inner); continue; }
				co.wait = y;
				co.waitFrame = Time.frameCount;
				co.waitInEndOfFrame = inEndOfFrame;
				if (y is WaitForSeconds w) co.waitUntil = Time.time + w.seconds;
				break;
			}
		}
		static bool Ready(Coroutine co, bool endOfFrame)
		{
			if (co.wait is WaitForEndOfFrame) return endOfFrame && !(co.waitInEndOfFrame && co.waitFrame == Time.frameCount);
			if (endOfFrame || co.waitFrame >= Time.frameCount) return false;
			if (co.wait is WaitForSeconds) return Time.time >= co.waitUntil;
			// Any other yield resumes in the next frame's coroutine pass after Update, including a
			// Coroutine or a WaitForFixedUpdate. Unity instead waits until a yielded Coroutine has
			// finished, and resumes after WaitForFixedUpdate only once the next FixedUpdate has
			// run.
			return true;
		}
		static void RunCoroutines(bool endOfFrame)
		{
			foreach (var co in coroutines.ToArray())
			{
				if (co.done) continue;
				if (co.owner.destroyed) { co.Stop(); continue; }
				if (co.owner.gameObject.activeInHierarchy && Ready(co, endOfFrame)) Step(co);
			}
			coroutines.RemoveAll(c => c.done);
		}

		internal static void Frame(float dt)
		{
			Time.frameCount++;
			Time.deltaTime = dt;
			Time.time += dt;

			for (bool again = true; again;)
			{
				again = false;
				foreach (var mb in Behaviours())
					if (!mb.started && mb.enableCalled && !mb.destroyed && mb.gameObject.activeInHierarchy) { mb.started = true; again = true; Call(mb, "Start"); }
			}
			// FixedUpdate once a frame (the physics step is not simulated).
			Send("FixedUpdate");
			// No LateUpdate is sent after Update in this stub, unlike Unity, which calls
			// LateUpdate on every enabled behaviour once all Updates of the frame have run.
			Send("Update");

			foreach (var inv in invokes.ToArray())
			{
				if (!invokes.Contains(inv) || Time.time < inv.due) continue;
				if (inv.rate > 0f) inv.due += inv.rate; else invokes.Remove(inv);
				Call(inv.owner, inv.method);
			}
			RunCoroutines(false);
			// OnGUI once a frame; a host-pressed GUI button or typed GUI text lasts this frame only.
			Send("OnGUI");
			GUI.Pressed = GUI.Typed = null;

			inEndOfFrame = true;
			try { RunCoroutines(true); } finally { inEndOfFrame = false; }
			foreach (var d in destroyQueue.ToArray()) { destroyQueue.Remove(d); DestroyNow(d); }
			Input.EndFrame();
		}
	}
}
