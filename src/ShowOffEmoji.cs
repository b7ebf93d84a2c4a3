using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Puts text that may hold emoji into UI Text components. TextExtensions.SetEmojiText runs
/// SetUITextThatHasEmoji on the scene's instance, which is created when the scene has none.
/// </summary>
public class ShowOffEmoji : MonoBehaviour
{
	private static ShowOffEmoji _instance;

	public static ShowOffEmoji Instance {
		get {
			if (_instance == null) {
				_instance = FindObjectOfType<ShowOffEmoji> ();
			}
			if (_instance == null) {
				_instance = new GameObject ("ShowOffEmoji").AddComponent<ShowOffEmoji> ();
			}
			return _instance;
		}
	}

	public IEnumerator SetUITextThatHasEmoji(Text text, string str)
	{
		// Emoji stay in the string as they are; nothing draws them separately here.
		text.text = str;
		yield break;
	}
}
