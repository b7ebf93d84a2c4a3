/*
 * Detects the VR runtime on wake and publishes it through static flags other components read.
 * Oculus is assumed unless a non-empty device name says otherwise. On Daydream or Cardboard the
 * scene is rebuilt for Google VR: the Oculus rig is replaced, canvases are re-targeted, and
 * GearVRManager is swapped for GoogleVRManager. Start then parents CameraObjects under the main
 * camera and picks the gaze or handheld pointer.
 */
using UnityEngine;
using UnityEngine.VR;
using Fabric.Crashlytics;
using Evmeria.Tordelin.Models;
using Evmeria.Tordelin.Api;

public class VRSDKManager : MonoBehaviour {

    public static bool UseThreadedTextureUpload = true;


    public GameObject CameraObjects;

	public GameObject ControllerPointer;

	public static bool IsOculusPlatform = false;

	public static bool IsDaydreamDevice = false;

	public static bool IsCardboardDevice = false;

	public static bool IsGoogleVRPlatform
	{
		get
		{
			return IsDaydreamDevice || IsCardboardDevice;
		}
	}

	/// <summary>
	/// Falls back to Oculus_Gear when no platform flag is set.
	/// </summary>
	public static ApiCentral.UnityClientCategory ClientCategory
	{
		get
		{
			if (IsOculusPlatform) {
				return ApiCentral.UnityClientCategory.Oculus_Gear;
			}
			if (IsDaydreamDevice) {
				return ApiCentral.UnityClientCategory.Android_Daydream;
			}
			if (IsCardboardDevice) {
				return ApiCentral.UnityClientCategory.Android_Cardboard;
			}
			return ApiCentral.UnityClientCategory.Oculus_Gear;
		}
	}

	public static bool SupportNativeCubemap = false;

	public static bool SupportOculusOverlay = false;

	public GameObject EventSystemObject;

    public GameObject ContollerPointer;

    void Awake () {

		TordelinPluginBase.Init ();

		DebugManager.Init ();
		DataSaveTask.encryptionKey ();

		TordelinPlugin.LogDebug ("VRSDKManager awake");
		TordelinPlugin.LogDebug ("Display rendering size:" +  Display.main.renderingWidth + "x" + Display.main.renderingHeight);
		TordelinPlugin.LogDebug ("Eye texture size:" +  VRSettings.eyeTextureWidth + "x" + VRSettings.eyeTextureHeight);

		Crashlytics.SetKeyValue("VRDevice", VRSettings.loadedDeviceName);

		GL.IssuePluginEvent (TordelinPluginBase.GetRenderEventFunc(), 1);

		// Oculus is the default and stays true when the device name is empty.
		IsOculusPlatform = true;
		string name = VRSettings.loadedDeviceName;
		TordelinPlugin.LogDebug ("VR Device name:" + name);
		
		TordelinPlugin.LogDebug ("SystemInfo:");
		TordelinPlugin.LogDebug ("deviceName: " + SystemInfo.deviceName);
		TordelinPlugin.LogDebug ("deviceModel: " + SystemInfo.deviceModel);

		if (!string.IsNullOrEmpty (name)) {
			// The Oculus check ignores case, Daydream is a case-insensitive prefix, and Cardboard
			// needs an exact lowercase match.
			IsOculusPlatform = name.ToLower ().Equals ("oculus");
			IsDaydreamDevice = name.ToLower ().StartsWith ("daydream");
			IsCardboardDevice = name.Equals ("cardboard");
		}

		SupportOculusOverlay = IsOculusPlatform;		
		ConfigurePanoMaxResolution ();

		SupportNativeCubemap = IsOculusPlatform;

		if (IsGoogleVRPlatform) {
			ConfigureForGoogleVR ();
		}
	}

	private void ConfigurePanoMaxResolution()
	{
		// Caps panorama subtype by exact device model: w_6144 for Pixel XL, w_4096 for Pixel;
		// other models keep the default.
		if (SystemInfo.deviceModel.Equals ("Google Pixel XL")) {
			TordelinPlugin.LogDebug ("configure for Google Pixel XL");
			MediaDataEntry.SetMaxSubType (MediaResourceSubType.w_6144);
		} else if (SystemInfo.deviceModel.Equals ("Google Pixel")) {
			TordelinPlugin.LogDebug ("configure for Google Pixel");
			MediaDataEntry.SetMaxSubType (MediaResourceSubType.w_4096);
		}
	}

	/// <summary>
	/// Order matters: the Oculus rig is destroyed before the new rig is built, and photoShpere is
	/// copied to GoogleVRManager before GearVRManager is destroyed.
	/// </summary>
	private void ConfigureForGoogleVR()
	{
		OVRCameraRig camRig = FindObjectOfType<OVRCameraRig> ();
		DestroyImmediate (camRig.gameObject);

		BuildMainCamera ();

		Camera mainCam = mainCameraObject.GetComponent<Camera> ();

		Canvas[] canvases = FindObjectsOfType<Canvas> ();

		foreach (Canvas canvas in canvases) 
		{
			canvas.worldCamera = mainCam;
		}

        if (IsDaydreamDevice)
        {
            ContollerPointer.SetActive(true);

            AddDaydreamController();
        }

		GearVRManager gear = this.gameObject.GetComponent<GearVRManager> ();
		GoogleVRManager google = this.gameObject.AddComponent<GoogleVRManager> ();
		google.photoShpere = gear.photoShpere;
		DestroyImmediate (gear);

        PlatformMenu menu = FindObjectOfType<PlatformMenu>();
        DestroyImmediate(menu);

		TordelinPlugin.LogDebug ("ViewerPlatform:" + GvrSettings.ViewerPlatform);
	}


	/// <summary>
	/// Set by BuildMainCamera for Google VR and by Start for Oculus.
	/// </summary>
	public static GameObject mainCameraObject { get; set; }

	private void BuildMainCamera()
	{
		GameObject camRigObj = new GameObject ("GalaCameraRig");		
		GalaCameraRig rig = camRigObj.AddComponent<GalaCameraRig>();

		mainCameraObject = rig.centerEyeCamera.gameObject;
	}

	private void AddDaydreamController()
	{
		gameObject.AddComponent<GvrController> ();
		gameObject.AddComponent<GvrArmModel> ();

        GVRController controller = gameObject.AddComponent<GVRController> ();
		controller.photoShpere = FindObjectOfType<PhotoShpereBase> ();
		controller.sceneCanvas = controller.photoShpere.SceneCanvasRef;

        ControllerPointer.SetActive(true);
    }

    void Start () {

		if (IsOculusPlatform) {
			OVRCameraRig cameraRig = FindObjectOfType<OVRCameraRig> ();
			mainCameraObject = cameraRig.centerEyeAnchor.gameObject;
		}

		// CameraObjects follows the main camera with an identity local transform.
		CameraObjects.transform.parent = mainCameraObject.transform;
		CameraObjects.transform.localPosition = Vector3.zero;
		CameraObjects.transform.localRotation = Quaternion.identity;
		CameraObjects.transform.localScale = Vector3.one;

		bool useGUIBasedPointer = false;

		if (IsGoogleVRPlatform) {
			// The handheld pointer is used only on Google VR with a Daydream viewer; every other
			// case shows the gaze point.
			useGUIBasedPointer = GvrSettings.ViewerPlatform == GvrSettings.ViewerPlatformType.Daydream;
		}

		ControllerManager.instance.ShowGazePoint = !useGUIBasedPointer;
		ControllerManager.instance.ShowHandheldController = useGUIBasedPointer;

	}
}
