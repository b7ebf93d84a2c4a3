// Stand-in for Unity's UnityEngine.UI Selectable, Button, Toggle and Slider: hold state and fire their events, draw nothing.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public struct SpriteState
	{
		public Sprite highlightedSprite;
	}

	public class Selectable : UIBehaviour
	{
		public bool interactable = true;
		public Graphic targetGraphic;
		public SpriteState spriteState;

		// Falls back to the Graphic on the same object, as the engine does when none is set.
		public Image image {
			get { if (targetGraphic == null) targetGraphic = GetComponent<Graphic>(); return targetGraphic as Image; }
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
	}

	public class Button : Selectable, IPointerClickHandler
	{
		public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick = new ButtonClickedEvent();

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (isActiveAndEnabled && IsInteractable()) onClick.Invoke();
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
			if (isActiveAndEnabled && IsInteractable()) isOn = !isOn;
		}
	}

	public class Slider : Selectable
	{
		public float value;
	}
}
