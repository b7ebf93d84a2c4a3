/*
 * Implements IPanoRenderer by sending textures to a left and a right Sphere and switching the
 * camera rig between shared and per-eye cameras. SetTextureData treats two texture ids as stereo.
 * For stereo content with metadata, it rescales the metadata before giving both eyes the
 * cropped-area shader. FocusMono forces a single shared view for stereo content. On Oculus the
 * assigned OVRCameraRig is used; otherwise it is the first GalaCameraRig found in the scene.
 */
using UnityEngine;
using Evmeria.Tordelin.Models;

public class SphereController : MonoBehaviour,IPanoRenderer {


	private static int EYE_LEFT = 0;
	private static int EYE_RIGHT = 1;
	private static int EYE_MAX = 2;

	public Sphere leftEyeSphere;
	public Sphere rightEyeSphere;

	public OVRCameraRig cameraRig;

	public bool isStereo{
		set;get;
	}

	private PanoTextureData _textureData;

	private bool _FocusMono = false;

	public bool FocusMono{
		get{
			return _FocusMono;
		}set{
			_FocusMono = value;
			// Setting the property immediately reapplies the rig and right-sphere state.
			UpdateTexture();
		}
	}

	public void SetFocusMono(bool f){
		FocusMono = f;
	}

	public void SetTextureData(PanoTextureData ptd){
		_textureData = ptd;
		if (ptd == null) {
			CleanTexture ();
			return;
		}
		// Exactly two ids means stereo; any other count sets only the left sphere.
		isStereo = ptd.TexIds.Length == EYE_MAX;
		if (isStereo) {
			GPanoMeta gMeta = ptd.content.PanoMeta;
			if (gMeta.GPano_FullPanoWidthPixels > 0) {
				//矫正量
				float raito = (float)ptd.Size.Width / (float)gMeta.GPano_CroppedAreaImageWidthPixels;
				gMeta.ScaleBy (raito);
				leftEyeSphere.SetCcTexture (ptd.Texs [EYE_LEFT], gMeta, ptd.content.avgInfo);
				rightEyeSphere.SetCcTexture (ptd.Texs [EYE_RIGHT], gMeta, ptd.content.avgInfo);
			} else {
				leftEyeSphere.SetTexture (ptd.Texs [EYE_LEFT]);
				rightEyeSphere.SetTexture (ptd.Texs [EYE_RIGHT]);
			}
		} else {
			leftEyeSphere.SetTexture(ptd.Texs[EYE_LEFT]);
		}
	}

	#region display support
	void CleanTexture(){
		leftEyeSphere.SetTexture(null);
		rightEyeSphere.SetTexture(null);
	}
	void UpdateTexture(){
		if (VRSDKManager.IsOculusPlatform) {
			// Per-eye cameras are used only for stereo content when mono is not forced.
			cameraRig.usePerEyeCameras = isStereo && !_FocusMono;
		} else {
			GalaCameraRig rig = FindObjectOfType<GalaCameraRig> ();
			rig.usePerEyeCameras = isStereo && !_FocusMono;
		}
		rightEyeSphere.enabled = isStereo && ! _FocusMono;

	}

	public void Show(){
		if (VRSDKManager.IsOculusPlatform) {
			cameraRig.usePerEyeCameras = isStereo;
		} else {
			GalaCameraRig rig = FindObjectOfType<GalaCameraRig> ();
			rig.usePerEyeCameras = isStereo;
		}
		leftEyeSphere.enabled = true;
		rightEyeSphere.enabled = isStereo;
	}
	public void Hide(){
		leftEyeSphere.enabled = false;
		rightEyeSphere.enabled = false;
	}
	/// <summary>
	/// Visibility follows the left sphere, which is shown for both mono and stereo content.
	/// </summary>
	public bool Visible{
		get{
			return leftEyeSphere.enabled;
		}
	}
	#endregion

	public void SetRotation(float value){
	    // Turns the parent about Y by -value degrees, with pitch and roll left at zero.
	    transform.parent.localRotation =  Quaternion.Euler(new Vector3(0,-value,0));
	}
}
