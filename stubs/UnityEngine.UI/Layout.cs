// Stand-in for Unity's UnityEngine.UI ScrollRect, layout groups, LayoutRebuilder and GraphicRaycaster: hold settings, lay out and cast nothing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class ScrollRect : UIBehaviour
	{
		public RectTransform content;
	}

	public class HorizontalLayoutGroup : UIBehaviour { public float spacing; }

	public static class LayoutRebuilder
	{
		public static void MarkLayoutForRebuild(RectTransform rect) { }
	}

	public class GraphicRaycaster : BaseRaycaster { }
}
