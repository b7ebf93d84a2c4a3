// Stand-in for Unity's UnityEngine.EventSystems handler interfaces and ExecuteEvents: calls the handlers on a target's live components.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler { }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
	public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }

	public static class ExecuteEvents
	{
		public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

		public static readonly EventFunction<IPointerClickHandler> pointerClickHandler = (h, d) => h.OnPointerClick((PointerEventData)d);

		// Runs functor on every component of target that implements T and is enabled (inactive objects get nothing).
		// Returns whether any handler was found; a handler's exception is logged, as the engine does.
		public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
		{
			if (target == null || !target.activeInHierarchy) return false;
			var handlers = new List<T>();
			foreach (var c in target.GetComponents<Component>())
				if (c is T h && (!(c is Behaviour b) || b.isActiveAndEnabled)) handlers.Add(h);
			foreach (var h in handlers) {
				try { functor(h, eventData); }
				catch (Exception e) { Debug.LogException(e); }
			}
			return handlers.Count > 0;
		}
	}
}
