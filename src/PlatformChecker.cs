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
		bool remove = false;

		if (VRSDKManager.IsOculusPlatform) {
			remove = SupportOculusGearVR;
		} else if (VRSDKManager.IsDaydreamDevice) {
			remove = SupportDaydream;
		} else if (VRSDKManager.IsCardboardDevice) {
			remove = SupportCardboardAndroid;
		}

		if (!remove) {
			DestroyImmediate(this.gameObject);
		}
	}		
}
