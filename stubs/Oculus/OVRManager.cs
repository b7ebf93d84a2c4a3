// Stand-in for the Oculus Utilities' OVRManager, OVRDisplay, OVRPlugin and OVRCameraRig: settings kept as state, the rig's anchors built as child objects; nothing tracked or drawn.
using System;
using UnityEngine;

public class OVRManager : MonoBehaviour
{
	static OVRManager inst;
	// The scene's OVRManager; one is created when the scene has none.
	public static OVRManager instance { get { if (inst == null) inst = new GameObject("OVRManager").AddComponent<OVRManager>(); return inst; } }
	public static readonly OVRDisplay display = new OVRDisplay();
	public static event Action VrFocusAcquired, VrFocusLost;
	public bool chromatic = true, useRecommendedMSAALevel;
}

public class OVRDisplay { public int recommendedMSAALevel = 4; }

public static class OVRPlugin { public static int cpuLevel = 2, gpuLevel = 2; }

public class OVRCameraRig : MonoBehaviour
{
	public bool usePerEyeCameras;
	Transform left, center, right, rightHand;
	public Transform leftEyeAnchor { get { Build(); return left; } }
	public Transform centerEyeAnchor { get { Build(); return center; } }
	public Transform rightEyeAnchor { get { Build(); return right; } }
	public Transform rightHandAnchor { get { Build(); return rightHand; } }

	void Awake() { Build(); }

	// TrackingSpace with eye anchors (each with a Camera; the centre one tagged MainCamera) and the right hand anchor.
	void Build()
	{
		if (center != null) return;
		var space = Anchor(transform, "TrackingSpace");
		left = Anchor(space, "LeftEyeAnchor", true);
		center = Anchor(space, "CenterEyeAnchor", true);
		right = Anchor(space, "RightEyeAnchor", true);
		rightHand = Anchor(space, "RightHandAnchor");
		center.gameObject.tag = "MainCamera";
	}

	static Transform Anchor(Transform parent, string name, bool eye = false)
	{
		var t = new GameObject(name).transform;
		t.SetParent(parent, false);
		if (eye) t.gameObject.AddComponent<Camera>();
		return t;
	}
}
