// Stand-in for the Oculus Utilities' OVRInput and OVRTouchpad: controller and touchpad state set by the host, nothing read from a device.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class OVRInput
{
	[Flags] public enum Controller { None = 0, LTouch = 1, RTouch = 2, Touch = 3, Remote = 4, Touchpad = 8, LTrackedRemote = 16, RTrackedRemote = 32, Active = 1 << 30, All = ~0 }
	public enum Button
	{
		None, One, Two, Left, PrimaryShoulder, SecondaryShoulder, PrimaryHandTrigger, SecondaryHandTrigger, PrimaryIndexTrigger, SecondaryIndexTrigger,
		PrimaryThumbstick, SecondaryThumbstick, PrimaryThumbstickUp, PrimaryThumbstickDown, PrimaryThumbstickLeft, PrimaryThumbstickRight,
		SecondaryThumbstickUp, SecondaryThumbstickDown, DpadUp, DpadDown, DpadLeft, DpadRight
	}
	public enum Touch { None, PrimaryTouchpad }
	public enum Axis1D { None, PrimaryIndexTrigger, SecondaryIndexTrigger, PrimaryHandTrigger }
	public enum Axis2D { None, PrimaryThumbstick, SecondaryThumbstick, PrimaryTouchpad }

	// Host-facing state: which controllers are connected / active (a Gear VR touchpad by default), and axis values.
	public static Controller ConnectedControllers = Controller.Touchpad, ActiveController = Controller.Touchpad;
	static readonly Dictionary<Axis1D, float> axes1 = new Dictionary<Axis1D, float>();
	static readonly Dictionary<Axis2D, Vector2> axes2 = new Dictionary<Axis2D, Vector2>();
	static readonly HashSet<Enum> held = new HashSet<Enum>(), down = new HashSet<Enum>(), up = new HashSet<Enum>();
	static readonly List<KeyValuePair<Enum, bool>> queued = new List<KeyValuePair<Enum, bool>>();
	static int frame = -1;

	// Host-facing: press (SetDown) or release (SetUp) a Button or Touch. Changes apply from the next frame in order,
	// a control changing at most once a frame, so SetDown(b); SetUp(b) gives GetDown one frame and GetUp the next.
	public static void SetDown(Enum control) { queued.Add(new KeyValuePair<Enum, bool>(control, true)); }
	public static void SetUp(Enum control) { queued.Add(new KeyValuePair<Enum, bool>(control, false)); }
	public static void SetAxis(Axis1D a, float v) { axes1[a] = v; }
	public static void SetAxis(Axis2D a, Vector2 v) { axes2[a] = v; }

	static HashSet<Enum> Tick(HashSet<Enum> set)
	{
		if (Time.frameCount == frame) return set;
		frame = Time.frameCount;
		down.Clear();
		up.Clear();
		int i = 0;
		for (; i < queued.Count; i++)
		{
			var q = queued[i];
			if (down.Contains(q.Key) || up.Contains(q.Key)) break;
			if (q.Value) { if (held.Add(q.Key)) down.Add(q.Key); }
			else if (held.Remove(q.Key)) up.Add(q.Key);
		}
		queued.RemoveRange(0, i);
		return set;
	}

	public static bool Get(Button b, Controller c = Controller.Active) { return Tick(held).Contains(b); }
	public static bool GetDown(Button b, Controller c = Controller.Active) { return Tick(down).Contains(b); }
	public static bool GetUp(Button b, Controller c = Controller.Active) { return Tick(up).Contains(b); }
	public static bool GetDown(Touch t, Controller c = Controller.Active) { return Tick(down).Contains(t); }
	public static bool GetUp(Touch t, Controller c = Controller.Active) { return Tick(up).Contains(t); }
	public static float Get(Axis1D a, Controller c = Controller.Active) { float v; axes1.TryGetValue(a, out v); return v; }
	public static Vector2 Get(Axis2D a, Controller c = Controller.Active) { Vector2 v; axes2.TryGetValue(a, out v); return v; }
	public static Controller GetActiveController() { return ActiveController; }
	public static bool IsControllerConnected(Controller c) { return (ConnectedControllers & c) != 0; }
}

public static class OVRTouchpad
{
	public enum TouchEvent { SingleTap, Left, Right, Up, Down }
	public class TouchArgs : EventArgs { public TouchEvent TouchType; }
	public static event EventHandler TouchHandler;
	public static void Create() { }
	// Host-facing: one touchpad gesture, delivered at once to the TouchHandler subscribers.
	public static void Raise(TouchEvent e) { var h = TouchHandler; if (h != null) h(null, new TouchArgs { TouchType = e }); }
}
