/*
 * Shows one content object at a time in a ScrollRect, kept as a stack whose last entry is the
 * visible one. PushContent hides the current content and shows the new one. Pop goes back one
 * step, and the starting content is never removed.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

[RequireComponent(typeof(ScrollRect))]
public class ScrollViewContentNavigator : MonoBehaviour {

	ScrollRect ScrollView;
	List<GameObject> ContentsStack = new List<GameObject> ();

	// Use this for initialization
	void Start ()
    {
		ScrollView = GetComponent<ScrollRect> ();
		if (ScrollView.content != null) {
			ContentsStack.Add(ScrollView.content.gameObject);
		}
	}

	public void PushContent(GameObject content)
    {
		ContentsStack.Add (content);
		ScrollView.content.gameObject.SetActive (false);
		content.SetActive (true);
		ScrollView.content = content.transform as RectTransform;
	}

	public void Pop()
    {
		if (ContentsStack.Count <= 1) { // Don't remove only content
			return;
		}
		ContentsStack.RemoveAt (ContentsStack.Count - 1);
		// After the removal, the new last entry is the content to show again.
		GameObject content = ContentsStack [ContentsStack.Count - 1];
		ScrollView.content.gameObject.SetActive (false);
		content.SetActive (true);
		ScrollView.content = content.transform as RectTransform;
	}
}
