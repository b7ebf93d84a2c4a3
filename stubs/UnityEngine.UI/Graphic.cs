// Stand-in for Unity's UnityEngine.UI Graphic, MaskableGraphic, Text, Image and RawImage: hold what they would show, draw nothing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
		public Color color = Color.white;
	}

	public abstract class MaskableGraphic : Graphic { }

	public class Text : MaskableGraphic
	{
		public string text = "";
	}

	public class Image : MaskableGraphic
	{
		public Sprite sprite;
		Sprite m_OverrideSprite;
		// Shown sprite: the override when set, else sprite.
		public Sprite overrideSprite { get { return m_OverrideSprite != null ? m_OverrideSprite : sprite; } set { m_OverrideSprite = value; } }
	}

	public class RawImage : MaskableGraphic
	{
		public Texture texture;
	}
}
