/*
 * Keeps exactly one of the Buttons active at a time, and Start applies the initial ActiveIndex,
 * which defaults to 0.
 */
using UnityEngine;
using UnityEngine.UI;

public class ExclusiveButton : MonoBehaviour {

	public Button[] Buttons;

	public int ActiveIndex { get; private set; }

	void Start()
	{
		ActiveButtonAtIndex (ActiveIndex);
	}

	public void ActiveButtonAtIndex(int idx)
	{
		// Out-of-range indices, including any index when Buttons is empty, change nothing.
		if (idx >= 0 && idx < Buttons.Length) {
			ActiveIndex = idx;
			for (var i = 0; i < Buttons.Length; ++i) {
				Buttons [i].gameObject.SetActive (i == idx);
			}
		}
	}

}
