// Stand-in for Unity's UnityEngine.UI Graphic, MaskableGraphic, Text, Image and RawImage: hold what they would show, draw nothing.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
		public Color color = Color.white;
		public bool raycastTarget = true;
	}

	public abstract class MaskableGraphic : Graphic { }

	public class Text : MaskableGraphic
	{
		public string text = "";
		public int fontSize = 14;
	}

	public class Image : MaskableGraphic
	{
		public Sprite sprite;
		Sprite m_OverrideSprite;
		float m_FillAmount = 1f;
		// Shown sprite: the override when set, else sprite.
		public Sprite overrideSprite { get { return m_OverrideSprite != null ? m_OverrideSprite : sprite; } set { m_OverrideSprite = value; } }
		public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Math.Clamp(value, 0f, 1f); } }
	}

	public class RawImage : MaskableGraphic
	{
		public Texture texture;
		public Rect uvRect = new Rect(0f, 0f, 1f, 1f);
	}
}
