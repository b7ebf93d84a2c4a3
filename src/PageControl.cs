using UnityEngine;

/// <summary>
/// The previous and next page buttons under the page view; MainContent disables and flashes them.
/// </summary>
public class PageControl : MonoBehaviour
{
	public HoverSelectAbleItem ToPrevItem;
	public HoverSelectAbleItem ToNextItem;
}
