using UnityEngine;

/// <summary>
/// The Oculus compositor layer that shows a cubemap pano, one cubemap per eye (left, right), under
/// the eye buffers. GearVRManager enables it on Gear VR; CubemapController then hands it the
/// textures instead of drawing its cubes. Null textures show nothing; nothing is composited here.
/// </summary>
public class CubemapOverlay : MonoBehaviour
{
	public Texture[] textures = new Texture[2];
}
