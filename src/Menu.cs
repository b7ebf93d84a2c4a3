using UnityEngine;

/// <summary>
/// Base of the world-space menus. Reposition turns the menu around the main camera so it sits in
/// front of where the user looks, keeping its distance and height from the camera.
/// </summary>
public class Menu : MonoBehaviour
{
	public void Reposition()
	{
		Camera cam = Camera.main;
		if (cam == null)
			return;
		Transform c = cam.transform;
		Vector3 offset = transform.position - c.position;
		float height = offset.y;
		offset.y = 0;
		Vector3 forward = c.forward;
		forward.y = 0;
		// Looking straight up or down gives no heading; the menu stays where it is.
		if (forward.sqrMagnitude < 0.0001f)
			return;
		forward.Normalize();
		transform.position = c.position + forward * offset.magnitude + Vector3.up * height;
		transform.rotation = Quaternion.LookRotation(forward);
	}
}
