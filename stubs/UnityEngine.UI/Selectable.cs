// Stand-in for Unity's UnityEngine.UI Selectable, Button, Toggle and Slider: hold state and fire their events, draw nothing.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public struct SpriteState
	{
		public Sprite highlightedSprite, pressedSprite;
	}

	public class Selectable : UIBehaviour
	{
		public bool interactable = true;
		public Graphic targetGraphic;
		public SpriteState spriteState;

		// Falls back to the Graphic on the same object, as the engine does when none is set.
		public Image image {
			get { if (targetGraphic == null) targetGraphic = GetComponent<Graphic>(); return targetGraphic as Image; }
			set { targetGraphic = value; }
		}

		// False when this or an enclosing enabled CanvasGroup is not interactable.
		public virtual bool IsInteractable()
		{
			if (!interactable) return false;
			for (Transform t = transform; t != null; t = t.parent) {
				CanvasGroup g = t.GetComponent<CanvasGroup>();
				if (g != null && g.enabled && !g.interactable) return false;
			}
			return true;
		}

		public virtual void Select()
		{
			EventSystem es = EventSystem.current;
			if (es != null) es.SetSelectedGameObject(gameObject);
		}
	}

	public class Button : Selectable, IPointerClickHandler
	{
		public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick = new ButtonClickedEvent();

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (IsActive() && IsInteractable()) onClick.Invoke();
		}
	}

	public class Toggle : Selectable, IPointerClickHandler
	{
		public class ToggleEvent : UnityEvent<bool> { }
		public ToggleEvent onValueChanged = new ToggleEvent();
		bool m_IsOn;
		// Setting a different value fires onValueChanged with it.
		public bool isOn { get { return m_IsOn; } set { if (m_IsOn == value) return; m_IsOn = value; onValueChanged.Invoke(value); } }

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (IsActive() && IsInteractable()) isOn = !isOn;
		}
	}

	public class Slider : Selectable
	{
		public class SliderEvent : UnityEvent<float> { }
		public SliderEvent onValueChanged = new SliderEvent();
		public float minValue = 0f, maxValue = 1f;
		float m_Value;
		// Clamped to [minValue, maxValue]; a change fires onValueChanged.
		public float value {
			get { return m_Value; }
			set {
				float v = Math.Max(Math.Min(minValue, maxValue), Math.Min(Math.Max(minValue, maxValue), value));
				if (v == m_Value) return;
				m_Value = v;
				onValueChanged.Invoke(v);
			}
		}
	}
}
