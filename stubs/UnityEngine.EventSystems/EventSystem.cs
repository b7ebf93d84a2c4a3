// Stand-in for Unity's UnityEngine.EventSystems UIBehaviour, EventSystem and BaseRaycaster: keep selection state, cast no rays.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour { }

	public class EventSystem : UIBehaviour
	{
		static readonly List<EventSystem> s_Systems = new List<EventSystem>();
		public static EventSystem current { get { return s_Systems.Count > 0 ? s_Systems[0] : null; } }
		void OnEnable() { s_Systems.Add(this); }
		void OnDisable() { s_Systems.Remove(this); }
	}

	public abstract class BaseRaycaster : UIBehaviour { }
}
