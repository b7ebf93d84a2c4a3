using UnityEngine;

/// <summary>
/// The Daydream controller's app button works as the back key. VRSDKManager adds it on Daydream.
/// </summary>
public class GVRController : MonoBehaviour
{
	public PhotoShpereBase photoShpere;
	public SceneCanvas sceneCanvas;

	void Update()
	{
		if (GvrController.AppButtonUp) {
			sceneCanvas.HandleBackButton ();
		}
	}
}
