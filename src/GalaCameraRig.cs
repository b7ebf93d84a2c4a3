/*
 * Builds a VR rig of three cameras (center, left, right) parented under this object. Each frame it
 * copies the tracked pose of the matching VR node onto each camera transform. Culling masks hide
 * the "UI" layer from all three cameras, the "Right" layer from the left eye and the "Left" layer
 * from the right eye. usePerEyeCameras chooses between the center camera rendering both eyes and
 * the two per-eye cameras. Update reapplies that choice every frame.
 */
using UnityEngine;
using UnityEngine.VR;
using Evmeria.Tordelin.Models;

public class GalaCameraRig : MonoBehaviour
{
    /// <summary>
    /// Can change at runtime, because EnsureGameObjectIntegrity reads it on every Update.
    /// </summary>
    public bool usePerEyeCameras = false;

    Camera _centerEyeCamera;
    Camera _leftEyeCamera;
    Camera _rightEyeCamera;

	/// <summary>
	/// Returns the camera that actually renders this eye: in shared mode both eye properties return
	/// the center camera.
	/// </summary>
	public Camera leftEyeCamera {
		get {return usePerEyeCameras ? _leftEyeCamera : _centerEyeCamera;}
	}
	public Camera rightEyeCamera {
		get {return usePerEyeCameras ? _rightEyeCamera : _centerEyeCamera;}
	}
	public Camera centerEyeCamera {
		get {return _centerEyeCamera;}
	}
	public Transform leftEyeAnchor { get; private set; }
	public Transform rightEyeAnchor { get; private set; }
	public Transform centerEyeAnchor { get; private set; }

	void Awake()
	{
        _centerEyeCamera = CreateEye(VRNode.CenterEye);
        // Within this rig, only the center camera gets an AudioListener.
        _centerEyeCamera.gameObject.AddComponent<AudioListener>();

        _leftEyeCamera = CreateEye(VRNode.LeftEye);
        _rightEyeCamera = CreateEye(VRNode.RightEye);

        centerEyeAnchor = _centerEyeCamera.transform;
        leftEyeAnchor = _leftEyeCamera.transform;
        rightEyeAnchor = _rightEyeCamera.transform;

        _centerEyeCamera.gameObject.AddComponent<DebugInfo>() ;
        _centerEyeCamera.gameObject.AddComponent<GvrPointerPhysicsRaycaster>();

        var UI_LAYER_INFO = LayerMask.NameToLayer ("UI") ;
        // For example, with UI on layer 5, ~(1 << 5) renders every layer except 5.
        _centerEyeCamera.cullingMask =	~( 1 << UI_LAYER_INFO);
        // Both bits are ORed before the inversion, so the left camera drops the Right layer and
        // the UI layer together.
        _leftEyeCamera.cullingMask = ~(1 << LayerMask.NameToLayer("Right") | 1 << UI_LAYER_INFO) ;
        _rightEyeCamera.cullingMask = ~(1 << LayerMask.NameToLayer("Left") | 1 << UI_LAYER_INFO) ;

        _centerEyeCamera.stereoTargetEye = StereoTargetEyeMask.Both;
        _leftEyeCamera.stereoTargetEye = StereoTargetEyeMask.Left;
        _rightEyeCamera.stereoTargetEye = StereoTargetEyeMask.Right;
	}

	/// <summary>
	/// Names the GameObject after the VR node and parents it to the rig, so the local poses set in
	/// Update are relative to the rig. Only the center camera starts enabled. Every eye is tagged
	/// MainCamera and clears to transparent black.
	/// </summary>
	private Camera CreateEye(VRNode eye)
	{
        var nodeString = ConstantEnumUtil.EnumAsString<VRNode> (eye);
        GameObject eyeObject = new GameObject(nodeString);
        eyeObject.transform.SetParent(transform);
		Camera c = eyeObject.AddComponent<Camera>();
		c.enabled = eye == VRNode.CenterEye;
        c.tag = "MainCamera";
        c.backgroundColor = Color.clear;
        return c;
	}

    /// <summary>
    /// Update the local eye anchor transforms from the tracked VR node poses.
    /// </summary>
    void Update()
    {
        // Runs before the pose updates, so the enabled set of cameras matches usePerEyeCameras for
        // this frame.
        EnsureGameObjectIntegrity();

        // Make updates to the eye anchor poses in case the VR-HMD has changed since the last frame.
        //   Set the poses to their respective eye cameras
        centerEyeAnchor.localRotation = UnityEngine.VR.InputTracking.GetLocalRotation(VRNode.CenterEye);
        leftEyeAnchor.localRotation = UnityEngine.VR.InputTracking.GetLocalRotation(VRNode.LeftEye);
        rightEyeAnchor.localRotation = UnityEngine.VR.InputTracking.GetLocalRotation(VRNode.RightEye);
        centerEyeAnchor.localPosition = UnityEngine.VR.InputTracking.GetLocalPosition(VRNode.CenterEye);
        leftEyeAnchor.localPosition = UnityEngine.VR.InputTracking.GetLocalPosition(VRNode.LeftEye);
        rightEyeAnchor.localPosition = UnityEngine.VR.InputTracking.GetLocalPosition(VRNode.RightEye);
    }

    /// <summary>
    /// The two modes are exclusive: either the center camera or both eye cameras are enabled, never
    /// a mix.
    /// </summary>
    public void EnsureGameObjectIntegrity()
    {
        _centerEyeCamera.enabled = !usePerEyeCameras;
        _leftEyeCamera.enabled = usePerEyeCameras;
        _rightEyeCamera.enabled = usePerEyeCameras;
    }
}
