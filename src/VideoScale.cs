/*
 * Lets a vertical drag on the primary touchpad resize the video object while its renderer is
 * shown.
 */
using UnityEngine;

using Debug = UnityEngine.Debug;

public class VideoScale : MonoBehaviour
{
	private Transform tf;

	/// <summary>
	/// Set from the object's x scale in Start; touchDownScale keeps the value from touch-down, so
	/// each drag scales from where it began.
	/// </summary>
	float currentScale = 1;
	float touchDownScale = 1;

	bool touchDown = false;
	Vector2 touchDownPosition;
	float touchDownTime;

	[SerializeField]
	MeshRenderer
		videoRender;

	// Use this for initialization
	void Start ()
	{
		tf = this.transform;
		currentScale = tf.localScale.x;
	}

	// Update is called once per frame
	void Update ()
	{
		if (!videoRender.enabled) {
			return;
		}
		if (OVRInput.GetDown (OVRInput.Touch.PrimaryTouchpad)) {
			touchDownTime = Time.time;
			touchDown = true;
			touchDownScale = currentScale;
			touchDownPosition = OVRInput.Get (OVRInput.Axis2D.PrimaryTouchpad);
			TordelinPlugin.LogDebug (string.Format ("[VideoScale] TouchDown: {0}", touchDownPosition));
		} else if (OVRInput.GetUp (OVRInput.Touch.PrimaryTouchpad)) {
			touchDown = false;
			touchDownTime = 0;
			touchDownPosition = Vector2.zero;
			TordelinPlugin.LogDebug (string.Format ("[VideoScale] TouchUp"));
		} else if (touchDown && Time.time - touchDownTime > 0.2f) {
			Vector2 pos = OVRInput.Get (OVRInput.Axis2D.PrimaryTouchpad);
			Vector2 delta = pos - touchDownPosition;
			// Only a mostly vertical drag scales. With 1 at touch-down and a delta.y of 0.6, the
			// scale becomes 1.3, clamped to between 0.1 and 5, and z stays 1.
			if (Mathf.Abs (delta.x) < Mathf.Abs (delta.y)) {
				float scale = touchDownScale + delta.y / 2;
				scale = Mathf.Max (scale, 0.1f);
				scale = Mathf.Min (scale, 5f);
				currentScale = scale;
				TordelinPlugin.LogDebug (string.Format ("[VideoScale] pos:{0} delta:{1} scale:{2}", pos, delta, scale));
				tf.localScale = new Vector3 (currentScale, currentScale, 1);
			} else {
				TordelinPlugin.LogDebug (string.Format ("[VideoScale] pos:{0} delta:{1}", pos, delta));
			}
		}
	}
}
