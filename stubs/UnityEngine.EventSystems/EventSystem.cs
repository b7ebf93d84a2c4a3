// Stand-in for Unity's UnityEngine.EventSystems UIBehaviour, EventSystem and BaseRaycaster: keep selection state, cast no rays.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		public virtual bool IsActive() { return isActiveAndEnabled; }
	}

	public class EventSystem : UIBehaviour
	{
		static readonly List<EventSystem> s_Systems = new List<EventSystem>();
		public static EventSystem current { get { return s_Systems.Count > 0 ? s_Systems[0] : null; } }
		public GameObject currentSelectedGameObject { get; private set; }
		public void SetSelectedGameObject(GameObject selected) { currentSelectedGameObject = selected; }
		void OnEnable() { s_Systems.Add(this); }
		void OnDisable() { s_Systems.Remove(this); }
	}

	public struct RaycastResult
	{
		public GameObject gameObject;
		public BaseRaycaster module;
		public float distance;
	}

	public abstract class BaseRaycaster : UIBehaviour
	{
		public virtual void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList) { }
	}
}
