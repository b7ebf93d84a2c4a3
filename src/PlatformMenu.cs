using UnityEngine;

/// <summary>
/// The Oculus back key (Escape on Android): back through the viewer and the menu, and quit from
/// the top of the menu. VRSDKManager removes it on Google VR, where GoogleVRManager handles Escape.
/// </summary>
public class PlatformMenu : MonoBehaviour
{
	public SceneCanvas sceneCanvas;

	void Update()
	{
		if (Input.GetKeyUp (KeyCode.Escape) && !sceneCanvas.HandleBackButton ()) {
			Application.Quit ();
		}
	}
}
