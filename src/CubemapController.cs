using UnityEngine;

/// <summary>
/// The IPanoRenderer for cubemap panos (decoded from vertical strips), twin of SphereController:
/// one cube per eye, the data counting as stereo only with exactly two eye cubemaps. On Oculus,
/// with the overlay enabled, the cubemaps go to the overlay and the cubes stay off.
/// </summary>
public class CubemapController : MonoBehaviour, IPanoRenderer
{
	private static int EYE_LEFT = 0;
	private static int EYE_RIGHT = 1;
	private static int EYE_MAX = 2;

	public Renderer leftEyeCube;
	public Renderer rightEyeCube;
	public CubemapOverlay overlay;
	public OVRCameraRig cameraRig;

	private PanoTextureData _textureData;
	private bool isStereo;
	private bool _FocusMono;
	private bool _visible;

	public bool FocusMono {
		set {
			_FocusMono = value;
			UpdateDisplay ();
		}
	}

	public void SetFocusMono(bool f)
	{
		FocusMono = f;
	}

	public bool Visible {
		get { return _visible; }
	}

	public void SetTextureData(PanoTextureData ptd)
	{
		_textureData = ptd;
		isStereo = ptd != null && ptd.TexIds.Length == EYE_MAX;
		leftEyeCube.material.mainTexture = EyeTexture (EYE_LEFT);
		rightEyeCube.material.mainTexture = EyeTexture (EYE_RIGHT);
		UpdateDisplay ();
	}

	public void Show()
	{
		_visible = true;
		UpdateDisplay ();
	}

	public void Hide()
	{
		_visible = false;
		UpdateDisplay ();
	}

	// 0 ~ 360; the yaw is negated as on the sphere. The overlay sits under this object.
	public void SetRotation(float value)
	{
		transform.localRotation = Quaternion.Euler (new Vector3 (0, -value, 0));
	}

	Texture EyeTexture(int eye)
	{
		if (_textureData == null || (eye == EYE_RIGHT && !isStereo))
			return null;
		return _textureData.cubemaps [eye];
	}

	/// <summary>
	/// Per-eye output only for shown stereo data without FocusMono; the cameras are left alone
	/// while hidden, since the sphere may be using them.
	/// </summary>
	void UpdateDisplay()
	{
		bool perEye = _visible && isStereo && !_FocusMono;
		if (_visible) {
			if (VRSDKManager.IsOculusPlatform) {
				cameraRig.usePerEyeCameras = perEye;
			} else {
				GalaCameraRig rig = FindObjectOfType<GalaCameraRig> ();
				rig.usePerEyeCameras = perEye;
			}
		}
		bool useOverlay = VRSDKManager.SupportOculusOverlay && overlay != null && overlay.enabled;
		leftEyeCube.enabled = _visible && !useOverlay;
		rightEyeCube.enabled = perEye && !useOverlay;
		if (overlay != null) {
			Texture left = _visible ? EyeTexture (EYE_LEFT) : null;
			overlay.textures [EYE_LEFT] = left;
			overlay.textures [EYE_RIGHT] = perEye ? EyeTexture (EYE_RIGHT) : left;
		}
	}
}
