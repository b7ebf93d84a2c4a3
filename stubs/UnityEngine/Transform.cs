// Stand-in for the Unity engine's UnityEngine.Transform and RectTransform: keeps hierarchy and pose, draws nothing.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal readonly List<Transform> children = new List<Transform>();
		Transform _parent;
		Vector3 lp, ls = Vector3.one;
		Quaternion lr = Quaternion.identity;

		public Vector3 localPosition { get => lp; set => lp = value; }
		public Quaternion localRotation { get => lr; set => lr = value.normalized; }
		public Vector3 localScale { get => ls; set => ls = value; }

		public Vector3 position
		{
			get => _parent == null ? lp : _parent.TransformPoint(lp);
			set => lp = _parent == null ? value : _parent.InverseTransformPoint(value);
		}
		public Quaternion rotation
		{
			get => _parent == null ? lr : _parent.rotation * lr;
			set => lr = (_parent == null ? value : Quaternion.Inverse(_parent.rotation) * value).normalized;
		}
		/// <summary>
		/// Multiplies the local scales axis by axis and ignores rotation; Unity derives lossyScale
		/// from the world matrix, so the two differ under a rotated parent with non-uniform scale.
		/// </summary>
		public Vector3 lossyScale => _parent == null ? ls : Vector3.Scale(_parent.lossyScale, ls);
		public Vector3 forward => rotation * Vector3.forward;

		public Vector3 TransformPoint(Vector3 p) { var v = lp + lr * Vector3.Scale(ls, p); return _parent == null ? v : _parent.TransformPoint(v); }
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			if (_parent != null) p = _parent.InverseTransformPoint(p);
			var v = Quaternion.Inverse(lr) * (p - lp);
			return new Vector3(ls.x != 0 ? v.x / ls.x : 0, ls.y != 0 ? v.y / ls.y : 0, ls.z != 0 ? v.z / ls.z : 0);
		}
		public void Rotate(float x, float y, float z) => localRotation = lr * Quaternion.Euler(x, y, z);

		// Hierarchy
		public Transform parent { get => _parent; set => SetParent(value, true); }
		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];
		public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
		public Transform Find(string n)
		{
			var t = this;
			foreach (var part in n.Split('/'))
			{
				if (part.Length == 0) continue;
				Transform next = null;
				foreach (var c in t.children) if (c.name == part) { next = c; break; }
				if (next == null) return null;
				t = next;
			}
			return t;
		}

		public void SetParent(Transform p) => SetParent(p, true);
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == _parent) return;
			for (var t = p; t != null; t = t._parent) if (t == this) { Debug.LogError("Cannot make a transform its own ancestor"); return; }
			var go = gameObject;
			bool before = go.activeInHierarchy;
			SetParentQuiet(p, worldPositionStays);
			bool after = go.activeInHierarchy;
			if (go.isAsset || Loop.loading > 0 || before == after) return;
			if (after) Loop.Activate(go); else Loop.Deactivate(go);
		}

		internal void SetParentQuiet(Transform p, bool stays)
		{
			Vector3 wp = position; Quaternion wr = rotation; Vector3 wsc = lossyScale;
			_parent?.children.Remove(this);
			_parent = p;
			p?.children.Add(this);
			if (!stays) return;
			position = wp; rotation = wr;
			var ps = p == null ? Vector3.one : p.lossyScale;
			ls = new Vector3(ps.x != 0 ? wsc.x / ps.x : 0, ps.y != 0 ? wsc.y / ps.y : 0, ps.z != 0 ? wsc.z / ps.z : 0);
		}
		internal void AddChildQuiet(Transform c) { c._parent = this; children.Add(c); }
		internal void CopyPose(Transform o) { lp = o.lp; lr = o.lr; ls = o.ls; }
		internal void TakeHierarchy(Transform o)
		{
			_parent = o._parent;
			if (_parent != null) _parent.children[_parent.children.IndexOf(o)] = this;
			foreach (var c in o.children) { c._parent = this; children.Add(c); }
			o.children.Clear();
			o._parent = null;
		}
		internal void Detach() { _parent?.children.Remove(this); _parent = null; }
	}

	// Layout kept as data: anchoredPosition is the local x/y; offsetMax follows from it, sizeDelta and the centred pivot.
	public class RectTransform : Transform
	{
		public Vector2 sizeDelta = new Vector2(100f, 100f);
		public Vector2 anchoredPosition { get => localPosition; set => localPosition = new Vector3(value.x, value.y, localPosition.z); }
		// upper-right corner relative to the upper-right anchor
		public Vector2 offsetMax
		{
			get => anchoredPosition + sizeDelta * 0.5f;
			set { var d = value - offsetMax; sizeDelta += d; anchoredPosition += d * 0.5f; }
		}
	}
}
