/*
 * Places a panorama hotspot marker and reacts to the pointer. UpdatePosition turns the hotspot's
 * depth, scale, yaw and pitch into the parent's local position, scale and rotation. Pointer enter
 * and exit start a scale ease that Update runs. A click either hands this portal to the debug
 * panel or raises OnClick. Controller input can also switch edit modes that change the hotspot's
 * depth or scale. The hotspot must be set before UpdatePosition runs, and Start must run before
 * the animation or the label is used.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Evmeria.Tordelin.Models;
using System;

public class Portal : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler {

	MeshRenderer _renderer;
	MeshFilter _meshFilter;

	public PanoHotspot hotspot { get; set; }

	public event Action<Portal> OnClick;

	bool isPointerEnter;

	float defaultScale = 1.0f;
	float largeScale = 2.0f;

	TextMesh _textMesh;

	bool editing;
	/// <summary>
	/// Awake increments this and OnDestroy decrements it, so HasInstance is true while any Portal
	/// exists.
	/// </summary>
	static int InstanceCount;

	bool isRight;

	public static bool HasInstance
	{
		get 
		{
			return InstanceCount > 0;
		}
	}

	void Awake()
	{
		InstanceCount++;
	}

	void OnDestroy()
	{
		InstanceCount--;
	}

	// Use this for initialization
	void Start () {
		_renderer = GetComponent<MeshRenderer> ();
		_meshFilter = GetComponent<MeshFilter> ();

		// The label is looked up among the parent's children because UpdatePosition moves and
		// scales the parent, carrying label and marker together.
		_textMesh = transform.parent.GetComponentInChildren<TextMesh> ();


		// Hover targets come from the prefab's own scale. For example, 2 gives a large scale of
		// 2.6 and sLength 0.6, so at speed 1 the ease takes 0.6 s.
		defaultScale = this.transform.localScale.x;
		largeScale = defaultScale * 1.3f;

		sLength = largeScale - defaultScale;
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		// While a debug disc is visible, a click selects the portal for editing instead of raising
		// OnClick.
		if (DebugDisc.AnyInstanceVisible) {
			PortalDebugPanel.EditingPortal = this;
		} else {
			TordelinPlugin.LogDebug ("Portal OnClick");
			if (null != OnClick) {
				OnClick (this);
			}
		}
	}

	float startTime = 0;
	float sLength = 0;
	float speed = 1f;

	public void OnPointerEnter(PointerEventData eventData)
	{
		isPointerEnter = true;
		startTime = Time.time;
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		startTime = Time.time;
		isPointerEnter = false;
	}

	void Update()
	{
		UpdateScaleAnimate ();
	}

	void UpdateScaleAnimate()
	{
		// A startTime of 0 means idle. Lerp clamps, so a fraction above 1 still sets the exact end
		// scale on the final frame before the timer is cleared.
		if (startTime == 0) {
			return;
		}
		var distCovered = (Time.time - startTime) * speed;
		var fracJourney = distCovered / sLength;

		if (isPointerEnter) {
			var s = Mathf.Lerp (defaultScale, largeScale, fracJourney);
			transform.localScale = new Vector3 (s, s, s);
		} else {
			var s	= Mathf.Lerp (largeScale, defaultScale, fracJourney);
			transform.localScale = new Vector3 (s, s, s);
		}

		if (fracJourney > 1.0f) {
			startTime = 0;
		}
	}

	enum EditMode
	{
		None,
		Depth,
		Scale
	}

	EditMode editMode = EditMode.None;

	/// <summary>
	/// Colours the marker by edit mode: white for none, green for depth, red for scale. It also
	/// refreshes the label.
	/// </summary>
	void UpdateEditMode()
	{
		Color c;
		switch (editMode) {
		case EditMode.None:
			c = Color.white;
			break;
		case EditMode.Depth:
			c = Color.green;
			break;
		case EditMode.Scale:
			c = Color.red;
			break;
		default:
			c = Color.white;
			break;
		}

		var m = _renderer.material;
		m.SetColor ("_Color", c);
		UpdateTextMesh ();
	}

	public void SetSelected(bool s)
	{
		var m = _renderer.material;
		m.SetColor ("_Color", s ? Color.green : Color.white);
		// Selection tints the marker green; otherwise emission is set to a fixed grey.
		m.SetColor ("_EmissionColor", s ? Color.green : new Color(0.669f, 0.669f, 0.669f, 1.0f));
	}

	void UpdateDebugInput()
	{
		// Modes switch only while hovered or already editing. Pressing the active mode's button
		// again turns editing off. The return skips adjustment in the frame of a switch.
		if (isPointerEnter || (editMode != EditMode.None)) {
			EditMode em = EditMode.None;

			if (OVRInput.GetUp (OVRInput.Button.PrimaryShoulder) || OVRInput.GetUp (OVRInput.Button.PrimaryHandTrigger) ) {
				em = Portal.EditMode.Depth;
			} 

			if (OVRInput.GetUp (OVRInput.Button.SecondaryShoulder) || OVRInput.GetUp (OVRInput.Button.SecondaryHandTrigger)) {
				em = Portal.EditMode.Scale;
			}

			if (em != Portal.EditMode.None) {
				if (editMode != EditMode.None && editMode == em) {
					editMode = EditMode.None;
				} else {
					editMode = em;
				}
				UpdateEditMode ();
				return;
			} 
		}

		if (editMode == EditMode.None) {
			return;
		}

		float deltaScale = 0;
		float deltaDepth = 0;

		var lt = OVRInput.Get (OVRInput.Axis1D.PrimaryIndexTrigger);
		var rt = OVRInput.Get (OVRInput.Axis1D.SecondaryIndexTrigger);

		if (Mathf.Abs (lt) > 0.0001f || Mathf.Abs (rt) > 0.0001f) {
			if (editMode == EditMode.Scale) {
				// A fully pressed trigger changes scale by 20 per second, or depth by 1 per
				// second. The left trigger lowers the value and the right trigger raises it.
				deltaScale -= lt * 20 * Time.deltaTime;
				deltaScale += rt * 20 * Time.deltaTime;
			} else {
				deltaDepth -= lt * 1 * Time.deltaTime;
				deltaDepth += rt * 1 * Time.deltaTime;
			}
		}

		if (deltaScale != 0 || deltaDepth != 0) {
			hotspot.srcDepth += deltaDepth;
			hotspot.srcScale += deltaScale;
			UpdatePosition ();
			UpdateTextMesh ();
		}
	}

	public void UpdateHotspot(float depth, float scale)
	{
		hotspot.srcDepth = depth;
		hotspot.srcScale = scale;
		UpdatePosition ();
	}

	/// <summary>
	/// Caps depth and scale at 999 and shifts out-of-range angles once. For example, yaw -30
	/// becomes 330, and pitch -100 becomes -10.
	/// </summary>
	public void UpdateHotspot(float depth, float scale, float yaw, float pitch)
	{
		depth = Mathf.Min (depth, 999);
		scale = Mathf.Min (scale, 999);
		hotspot.srcDepth = depth;
		hotspot.srcScale = scale;

		if (yaw < 0) {
			yaw += 360;
		}

		if (yaw > 360) {
			yaw -= 360;
		}
		hotspot.srcYaw = yaw;

		if (pitch < -90) {
			pitch += 90;
		}

		if (pitch > 90) {
			pitch -= 90;
		}

		hotspot.srcPitch = pitch;	
		UpdatePosition ();
	}

	void UpdateTextMesh()
	{
		_textMesh.text = string.Format("d:{0:0.00} s:{1:0.00}", hotspot.srcDepth, hotspot.srcScale);

		// The label's scale is set to the world distance that spans 30 pixels at its screen depth,
		// which keeps it about the same on-screen size. It is then turned to face the camera.
		var dist = 30;
		Camera _cam = Camera.main;
		var camScreenP = _cam.WorldToScreenPoint (_textMesh.transform.position);
		var camScreenP2 = new Vector3 (camScreenP.x + dist, camScreenP.y, camScreenP.z);
		var camWorldP = _cam.ScreenToWorldPoint (camScreenP2);
		_textMesh.transform.localScale = Vector3.one * (_textMesh.transform.position - camWorldP).magnitude;
		_textMesh.transform.rotation = _cam.transform.rotation;
	}

	public void UpdatePosition()
	{
		var depth = hotspot.srcDepth;
		// A non-positive scale is reset to 1. The world scale is a quarter of srcScale, so
		// srcScale 4 gives 1.
		if (hotspot.srcScale <= 0) {
			hotspot.srcScale = 1.0f;
		}
		var scale = 0.25f * hotspot.srcScale;
		// A non-positive depth is derived from pitch. The hotspot is written back with srcScale
		// 120, which equals 0.25 × 120 = 30, so later calls take the normal path.
		if (depth <= 0) {
			depth = CalcDistance(hotspot);
			scale = 30;
			hotspot.srcScale = 120;
			hotspot.srcDepth = depth;
		}
		depth = Mathf.Min (depth, 999);
		scale = Mathf.Min (scale, 999);

		// Create a vector at the desired distance, in front of our camera
		Vector3 position = new Vector3(0.0f, 0.0f, depth);
		// Rotate it to the direction we want to move
		position = Quaternion.Euler(hotspot.srcPitch, hotspot.srcYaw-180, 0) * position;

		// Tilt eases with pitch: srcPitch 0 gives 70°, 5 gives 80°, and an absolute value of 10 or
		// more gives 90°.
		float maxPitch = 10f;
		var p = 1.0f - Mathf.Min (maxPitch, Mathf.Abs(hotspot.srcPitch)) / maxPitch;
		var pitch = 90.0f - 20.0f * p;
		Quaternion newRotation = Quaternion.Euler(pitch, hotspot.srcYaw-180, 0);

		transform.parent.localPosition = position;
		transform.parent.localScale = new Vector3(scale, scale, scale);
		transform.parent.localRotation = newRotation;
	}

	/// <summary>
	/// Finds the distance along the hotspot's pitch to a plane 50 units away. For example, pitch
	/// -30 gives an angle of 60, cos 0.5 and depth 100. Near pitch 0, the result is capped at 900.
	/// </summary>
	float CalcDistance(PanoHotspot hotspot)
	{
		float depthMax = 0;
		float eyeHeight = 1.7f;
		depthMax = 1;
		float offsetY = 0;
		offsetY = 20;
		eyeHeight = 50;
		depthMax = 30;
		float depthMin = 900;
		float angleOfArrow = 90 - Mathf.Abs (hotspot.srcPitch);
		float cosValueOfArrow = Mathf.Cos (angleOfArrow * Mathf.Deg2Rad);
		float depth = 0;
		if (cosValueOfArrow > 0) {
			depth = eyeHeight / cosValueOfArrow;
		} else {
			depth = depthMin;
		}
		depth = Mathf.Min (depth, depthMin);
		return depth;
	}

}
