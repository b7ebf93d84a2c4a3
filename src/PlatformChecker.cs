/*
 * Removes its own GameObject on wake unless the platform detected by VRSDKManager has its support
 * flag set; if no platform flag is set, it is also removed.
 */
using UnityEngine;

public class PlatformChecker : MonoBehaviour {

	public bool SupportOculusGearVR = true;
	public bool SupportOculusRift = true;
	public bool SupportDaydream = true;
	public bool SupportCardboardAndroid = true;
	public bool SupportCardboardiOS = true;

	public bool SupportEditorOSX = true;

	void Awake ()
	{
		bool supported = false;

		if (VRSDKManager.IsOculusPlatform) {
			supported = SupportOculusGearVR;
		} else if (VRSDKManager.IsDaydreamDevice) {
			supported = SupportDaydream;
		} else if (VRSDKManager.IsCardboardDevice) {
			supported = SupportCardboardAndroid;
		}

		if (!supported) {
			DestroyImmediate(this.gameObject);
		}
	}		
}
