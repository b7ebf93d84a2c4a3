using UnityEngine;

/// <summary>
/// Shows the swipe guide over the black screen the first time an album is opened; it goes after
/// five seconds or on a controller tap.
/// </summary>
public class GuideController : MonoBehaviour
{
	public static readonly string PREFS_SWIPE_GUIDE_SHOWN_KEY = "PREFS_SWIPE_GUIDE_SHOWN_KEY";

	public GameObject SwipeGuide;

	public void showSwipeGuide()
	{
		if (PlayerPrefs.GetInt (PREFS_SWIPE_GUIDE_SHOWN_KEY) > 0) {
			return;
		}
		PlayerPrefs.SetInt (PREFS_SWIPE_GUIDE_SHOWN_KEY, 1);

		Tip tip = new Tip ();
		tip.Duration = 5;
		tip.BackgroundDismissable = true;
		tip.Contents = SwipeGuide;
		SwipeGuide.SetActive (false);
		BlackScreenTips.Instance.ShowTip (tip);
	}
}
