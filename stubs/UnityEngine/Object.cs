// Stand-in for the Unity engine's object model (Object, GameObject, Component, Behaviour, MonoBehaviour): keeps objects, components and their lifecycle, draws nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		static int nextId;
		int instanceId = System.Threading.Interlocked.Increment(ref nextId);
		internal bool destroyed;
		string _name = "";
		public virtual string name { get => _name; set => _name = value; }

		static bool Dead(Object o) => ReferenceEquals(o, null) || o.destroyed;
		public static implicit operator bool(Object o) => !Dead(o);
		public static bool operator ==(Object a, Object b) { bool an = Dead(a), bn = Dead(b); return an || bn ? an && bn : ReferenceEquals(a, b); }
		public static bool operator !=(Object a, Object b) => !(a == b);
		public override bool Equals(object o) => o is Object u ? this == u : o == null && destroyed;
		public override int GetHashCode() => instanceId;
		public override string ToString() => Dead(this) ? "null" : name + " (" + GetType().FullName + ")";

		// Destroy happens at the end of the frame; the object reads as null after that.
		public static void Destroy(Object obj) { if (!Dead(obj)) Loop.destroyQueue.Add(obj); }
		public static void DestroyImmediate(Object obj) => Loop.DestroyNow(obj);

		// only objects active in the hierarchy, as in Unity
		public static T FindObjectOfType<T>() where T : Object => (T)Loop.SceneComponents(typeof(T)).FirstOrDefault();
		public static T[] FindObjectsOfType<T>() where T : Object => Loop.SceneComponents(typeof(T)).Cast<T>().ToArray();

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Instantiate(original, position, rotation, null);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
		{
			if (Dead(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			var srcGo = original as GameObject ?? (original as Component)?.gameObject;
			var map = new Dictionary<Object, Object>();
			var root = Cloner.CopyTree(srcGo, map);
			root.name = srcGo.name + "(Clone)";
			var t = root.transform;
			if (parent != null) t.SetParentQuiet(parent, false);
			t.position = position; t.rotation = rotation;
			Cloner.CopyFields(map);
			root.isAsset = false;
			foreach (var go in map.Keys.OfType<GameObject>()) { var c = (GameObject)map[go]; c.isAsset = false; Loop.objects.Add(c); }
			if (root.activeInHierarchy && Loop.loading == 0) Loop.Activate(root);
			return (T)map[original];
		}
	}

	// Copies a hierarchy: GameObjects, components, then their fields (values, arrays, lists and [Serializable]
	// objects; references into the copied hierarchy re-pointed to the copies), as Unity's Instantiate does.
	// Fields of other kinds (delegates, [NonSerialized], non-serializable objects) keep the copy's own defaults.
	static class Cloner
	{
		internal static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map)
		{
			var go = new GameObject(src.name, true) { tag = src.tag };
			go.activeSelf = src.activeSelf;
			map[src] = go;
			foreach (var c in src.components)
			{
				Component copy;
				if (c is Transform tr)
				{
					if (tr is RectTransform && !(go.transform is RectTransform)) go.ReplaceTransform(new RectTransform());
					copy = go.transform;
					go.transform.CopyPose(tr);
				}
				else
				{
					copy = (Component)Activator.CreateInstance(c.GetType(), true);
					copy.gameObject = go;
					go.components.Add(copy);
				}
				map[c] = copy;
			}
			foreach (var child in src.transform.children)
				go.transform.AddChildQuiet(CopyTree(child.gameObject, map).transform);
			return go;
		}

		internal static void CopyFields(Dictionary<Object, Object> map)
		{
			foreach (var kv in map.ToList())
				if (kv.Key is Component src && !(src is Transform))
					CopyObjectFields(src, kv.Value, typeof(Component), map);
		}

		static void CopyObjectFields(object src, object dst, Type stop, Dictionary<Object, Object> map)
		{
			for (var t = src.GetType(); t != null && t != stop && t != typeof(object); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					// Private fields are copied here even without [SerializeField], and so are
					// auto-property backing fields. Unity's Instantiate copies only public or
					// [SerializeField] fields and leaves the rest at the values the copy's
					// constructor gave them.
					if (f.IsDefined(typeof(NonSerializedAttribute)) || f.IsInitOnly || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
					var v = CopyValue(f.GetValue(src), map, out bool ok);
					if (ok) f.SetValue(dst, v);
				}
		}

		static object CopyValue(object v, Dictionary<Object, Object> map, out bool ok)
		{
			ok = true;
			if (v == null) return null;
			if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
			var vt = v.GetType();
			if (vt.IsPrimitive || vt.IsEnum || v is string || vt.IsValueType) return v;
			if (v is Array a)
			{
				var r = Array.CreateInstance(vt.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) r.SetValue(CopyValue(a.GetValue(i), map, out _), i);
				return r;
			}
			if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
			{
				var l = (IList)Activator.CreateInstance(vt);
				foreach (var e in (IList)v) l.Add(CopyValue(e, map, out _));
				return l;
			}
			if (vt.IsDefined(typeof(SerializableAttribute)) && !typeof(Delegate).IsAssignableFrom(vt))
			{
				var r = vt.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
					? Activator.CreateInstance(vt, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(vt);
				CopyObjectFields(v, r, typeof(object), map);
				return r;
			}
			ok = false;
			return null;
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool isAsset;
		Transform _transform;
		public bool activeSelf { get; internal set; } = true;
		public string tag { get; set; } = "Untagged";
		public Transform transform => _transform;

		public GameObject(string name) : this(name, false) { }
		internal GameObject(string name, bool quiet)
		{
			this.name = name;
			isAsset = quiet || Loop.assetDepth > 0;
			_transform = new Transform { gameObject = this };
			components.Add(_transform);
			if (!isAsset) Loop.objects.Add(this);
		}

		internal void ReplaceTransform(Transform nt)
		{
			var old = _transform;
			nt.gameObject = this;
			nt.CopyPose(old);
			nt.TakeHierarchy(old);
			components[components.IndexOf(old)] = nt;
			_transform = nt;
			old.destroyed = true;
		}

		public bool activeInHierarchy => activeSelf && !destroyed && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);
		/// <summary>
		/// Any string is accepted as a tag in this stub. Unity reports an error when CompareTag is
		/// given a tag that is not defined in its tag manager.
		/// </summary>
		public bool CompareTag(string t) => tag == t;

		public void SetActive(bool value)
		{
			if (activeSelf == value || destroyed) return;
			bool before = activeInHierarchy;
			activeSelf = value;
			if (isAsset || Loop.loading > 0 || before == activeInHierarchy) return;
			if (value) Loop.Activate(this); else Loop.Deactivate(this);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type)
		{
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(rc.m_Type0) == null) AddComponent(rc.m_Type0);
			if (typeof(Transform).IsAssignableFrom(type))
			{
				if (!type.IsInstanceOfType(transform)) ReplaceTransform((Transform)Activator.CreateInstance(type, true));
				return transform;
			}
			var c = (Component)Activator.CreateInstance(type, true);
			c.gameObject = this;
			components.Add(c);
			if (!isAsset && Loop.loading == 0 && activeInHierarchy) Loop.Wake(c);
			return c;
		}

		public Component GetComponent(Type type) => components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
		public T[] GetComponents<T>() => components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray();

		IEnumerable<GameObject> Tree()
		{
			if (!activeInHierarchy) yield break;
			yield return this;
			foreach (var ch in transform.children.ToArray())
				foreach (var g in ch.gameObject.Tree()) yield return g;
		}
		public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
		public T[] GetComponentsInChildren<T>() => Tree().SelectMany(g => g.GetComponents<T>()).ToArray();

		// Find looks only at active objects; a name with '/' is a path from a root object.
		public static GameObject Find(string name)
		{
			if (name.Contains('/'))
			{
				var path = name.TrimStart('/');
				int i = path.IndexOf('/');
				var rootName = i < 0 ? path : path.Substring(0, i);
				foreach (var r in Loop.objects.ToArray())
				{
					if (r.transform.parent != null || r.name != rootName || !r.activeInHierarchy) continue;
					var t = i < 0 ? r.transform : r.transform.Find(path.Substring(i + 1));
					if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
				}
				return null;
			}
			return Loop.objects.FirstOrDefault(g => g.name == name && g.activeInHierarchy && !g.destroyed);
		}
	}

	public class Component : Object
	{
		GameObject _go;
		public GameObject gameObject { get => _go; internal set => _go = value; }
		public Transform transform => _go?.transform;
		public override string name { get => _go?.name; set { if (_go != null) _go.name = value; } }
		public string tag { get => _go.tag; set => _go.tag = value; }
		public T GetComponent<T>() => _go.GetComponent<T>();
		public T[] GetComponents<T>() => _go.GetComponents<T>();
		public T GetComponentInChildren<T>() => _go.GetComponentInChildren<T>();
		public T[] GetComponentsInChildren<T>() => _go.GetComponentsInChildren<T>();

		// lifecycle state kept by the loop
		internal bool awoken, enableCalled, started;
	}

	public class Behaviour : Component
	{
		[SerializeField] bool m_Enabled = true;
		public bool enabled
		{
			get => m_Enabled;
			set { if (m_Enabled == value) return; m_Enabled = value; Loop.EnabledChanged(this); }
		}
		public bool isActiveAndEnabled => m_Enabled && !destroyed && gameObject != null && gameObject.activeInHierarchy && enableCalled;
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (!gameObject.activeInHierarchy || destroyed)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			var co = new Coroutine(this, routine);
			Loop.coroutines.Add(co);
			Loop.Step(co);
			return co;
		}
		public void StopCoroutine(Coroutine routine) { if (routine != null && routine.owner == this) routine.Stop(); }
		public void StopAllCoroutines() { foreach (var c in Loop.coroutines) if (c.owner == this) c.Stop(); }

		// Invoke timers run on scaled time, called by method name (any visibility) after Update.
		public void Invoke(string methodName, float time) => InvokeRepeating(methodName, time, 0f);
		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			if (Loop.FindMethod(GetType(), methodName) == null) { Debug.LogError("Trying to Invoke method: " + GetType().Name + "." + methodName + " couldn't be called."); return; }
			Loop.invokes.Add(new Loop.Invocation { owner = this, method = methodName, due = Time.time + Math.Max(0f, time), rate = repeatRate });
		}
		public void CancelInvoke(string methodName) => Loop.invokes.RemoveAll(i => i.owner == this && i.method == methodName);
	}
}
