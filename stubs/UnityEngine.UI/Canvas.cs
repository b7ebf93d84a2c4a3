// Stand-in for Unity's UnityEngine.Canvas and UnityEngine.CanvasGroup (UI module, namespace UnityEngine): hold state, draw nothing.
namespace UnityEngine
{
	public class Canvas : Behaviour
	{
		public Camera worldCamera;
	}

	public class CanvasGroup : Behaviour
	{
		public float alpha = 1f;
		public bool interactable = true, blocksRaycasts = true;
	}
}
