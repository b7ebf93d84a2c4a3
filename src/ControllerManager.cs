using UnityEngine;

/// <summary>
/// Chooses between the gaze pointer and the hand-held controller pointer, and remembers which
/// Touch controller was used last (its laser is the one TouchController shows).
/// </summary>
public class ControllerManager : MonoBehaviour
{
	public static ControllerManager instance;

	public static OVRInput.Controller LastUsedTouchController = OVRInput.Controller.None;

	public GameObject GazePointer;
	public GameObject HandheldController;

	private bool showGazePoint;

	public bool ShowGazePoint {
		get { return showGazePoint; }
		set {
			showGazePoint = value;
			if (GazePointer != null)
				GazePointer.SetActive (value);
		}
	}

	public bool ShowHandheldController {
		set {
			if (HandheldController != null)
				HandheldController.SetActive (value);
		}
	}

	void Awake()
	{
		instance = this;
	}

	void Update()
	{
		// Both Touch controllers active together leave the last single one in place.
		OVRInput.Controller active = OVRInput.GetActiveController ();
		if (active == OVRInput.Controller.LTouch || active == OVRInput.Controller.RTouch) {
			LastUsedTouchController = active;
		}
	}
}
