// Stand-in for the Google VR SDK types the app names (GvrSettings, GvrController, GvrArmModel, GvrPointerManager and pointer, physics raycaster): plain state, nothing tracked or drawn.
using UnityEngine;
using UnityEngine.VR;

public static class GvrSettings
{
	public enum ViewerPlatformType { Cardboard, Daydream }
	// Follows the stand-in's loaded VR device: "daydream..." is Daydream, anything else Cardboard.
	public static ViewerPlatformType ViewerPlatform
	{
		get { var n = VRSettings.loadedDeviceName; return n != null && n.ToLower().StartsWith("daydream") ? ViewerPlatformType.Daydream : ViewerPlatformType.Cardboard; }
	}
}

public class GvrController : MonoBehaviour
{
	static readonly bool[] pending = new bool[2], now = new bool[2];
	static int frame = -1;
	static bool Flag(int i)
	{
		if (Time.frameCount != frame) { frame = Time.frameCount; pending.CopyTo(now, 0); pending[0] = pending[1] = false; }
		return now[i];
	}
	// Each true for one frame after the host's Recenter() / AppButton().
	public static bool Recentered { get { return Flag(0); } }
	public static bool AppButtonUp { get { return Flag(1); } }
	// Host-facing: the user recentres the view / presses and releases the app button.
	public static void Recenter() { pending[0] = true; }
	public static void AppButton() { pending[1] = true; }
}

public class GvrArmModel : MonoBehaviour { }

public class GvrPointerPhysicsRaycaster : MonoBehaviour { }

public class GvrBasePointer : MonoBehaviour
{
	public Transform PointerTransform { get { return transform; } }
}

public static class GvrPointerManager
{
	static GvrBasePointer pointer;
	// The gaze pointer: when none was set, one is put on the main camera.
	public static GvrBasePointer Pointer
	{
		get { if (pointer == null && Camera.main != null) pointer = Camera.main.gameObject.AddComponent<GvrBasePointer>(); return pointer; }
		set { pointer = value; }
	}
}
