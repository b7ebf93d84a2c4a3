// Stand-in for Unity's UnityEngine.EventSystems BaseEventData and PointerEventData: plain data the host fills.

namespace UnityEngine.EventSystems
{
	public class BaseEventData
	{
		// eventSystem may be null: the host taps without an EventSystem object in the scene.
		public BaseEventData(EventSystem eventSystem) { }
	}

	public class PointerEventData : BaseEventData
	{
		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
	}
}
