// Stand-in for the Oculus Utilities' OVRInput and OVRTouchpad: button, touch and stick state set by the host (a Gear VR touchpad is the only controller), nothing read from a device.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class OVRInput
{
	public enum Controller { None, LTouch, RTouch, Touch, Touchpad, Active }
	public enum Button
	{
		One, Two, Left, PrimaryShoulder, SecondaryShoulder, PrimaryHandTrigger, SecondaryHandTrigger, PrimaryIndexTrigger, SecondaryIndexTrigger,
		PrimaryThumbstick, SecondaryThumbstick, PrimaryThumbstickUp, PrimaryThumbstickDown, PrimaryThumbstickLeft, PrimaryThumbstickRight,
		SecondaryThumbstickUp, SecondaryThumbstickDown, DpadUp, DpadDown, DpadLeft, DpadRight
	}
	public enum Touch { PrimaryTouchpad }
	public enum Axis1D { PrimaryIndexTrigger, SecondaryIndexTrigger, PrimaryHandTrigger }
	public enum Axis2D { PrimaryThumbstick, SecondaryThumbstick, PrimaryTouchpad }

	static readonly Dictionary<Axis2D, Vector2> axes2 = new Dictionary<Axis2D, Vector2>();
	static readonly HashSet<Enum> held = new HashSet<Enum>(), down = new HashSet<Enum>(), up = new HashSet<Enum>();
	static readonly List<KeyValuePair<Enum, bool>> queued = new List<KeyValuePair<Enum, bool>>();
	static int frame = -1;

	// Host-facing: press (SetDown) or release (SetUp) a Button or Touch. Changes apply from the next frame in order,
	// a control changing at most once a frame, so SetDown(b); SetUp(b) gives GetDown one frame and GetUp the next.
	public static void SetDown(Enum control) { queued.Add(new KeyValuePair<Enum, bool>(control, true)); }
	public static void SetUp(Enum control) { queued.Add(new KeyValuePair<Enum, bool>(control, false)); }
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
	public static float Get(Axis1D a, Controller c = Controller.Active) { return 0; }
	public static Vector2 Get(Axis2D a, Controller c = Controller.Active) { Vector2 v; axes2.TryGetValue(a, out v); return v; }
	public static Controller GetActiveController() { return Controller.Touchpad; }
	public static bool IsControllerConnected(Controller c) { return c == Controller.Touchpad; }
}

public static class OVRTouchpad
{
	public enum TouchEvent { SingleTap, Left, Right, Up, Down }
	public class TouchArgs : EventArgs { public TouchEvent TouchType; }
	public static event EventHandler TouchHandler;
	// Host-facing: one touchpad gesture, delivered at once to the TouchHandler subscribers.
	public static void Raise(TouchEvent e) { var h = TouchHandler; if (h != null) h(null, new TouchArgs { TouchType = e }); }
}
