using System;
using UnityEngine;

/// <summary>
/// Turns a hand-held controller's touchpad swipes, which arrive as d-pad presses, into page and
/// pano navigation events: swipe left is Next, right Prev, up Last and down First, as with the
/// headset touchpad. While the debug disc is visible the d-pad edits its cells and raises nothing.
/// </summary>
public class GalaInputHandler : MonoBehaviour
{
	public enum InputEvent
	{
		Next,
		Prev,
		Last,
		First
	}

	public event Action<InputEvent> OnInputEvent;

	void Update()
	{
		if (DebugDisc.AnyInstanceVisible) {
			return;
		}
		if (OVRInput.GetUp (OVRInput.Button.DpadLeft, OVRInput.Controller.Active)) {
			Raise (InputEvent.Next);
		} else if (OVRInput.GetUp (OVRInput.Button.DpadRight, OVRInput.Controller.Active)) {
			Raise (InputEvent.Prev);
		} else if (OVRInput.GetUp (OVRInput.Button.DpadUp, OVRInput.Controller.Active)) {
			Raise (InputEvent.Last);
		} else if (OVRInput.GetUp (OVRInput.Button.DpadDown, OVRInput.Controller.Active)) {
			Raise (InputEvent.First);
		}
	}

	void Raise(InputEvent e)
	{
		if (OnInputEvent != null) {
			OnInputEvent (e);
		}
	}
}
