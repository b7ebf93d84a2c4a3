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

// The Daydream controller: the host presses its app button or recentres it (Press), which holds for the next frame only.
public class GvrController : MonoBehaviour
{
	static int recenteredFrame = -1, appButtonUpFrame = -1;
	public static bool Recentered => Time.frameCount == recenteredFrame;
	public static bool AppButtonUp => Time.frameCount == appButtonUpFrame;
	public static void Press(bool recenter) { if (recenter) recenteredFrame = Time.frameCount + 1; else appButtonUpFrame = Time.frameCount + 1; }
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
	// The gaze pointer, put on the main camera.
	public static GvrBasePointer Pointer
	{
		get { if (pointer == null && Camera.main != null) pointer = Camera.main.gameObject.AddComponent<GvrBasePointer>(); return pointer; }
	}
}
