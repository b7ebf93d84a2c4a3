using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The on-screen keyboard. Show opens it for one entry, Enter hands the typed text to that
/// entry's callback and closes it; Hide closes it without an answer. Keyboard is the keys' object
/// (a child, so the manager stays findable while it is closed).
/// </summary>
public class KeyboardManager : MonoBehaviour
{
	public GameObject Keyboard;
	public Text InputText;

	private Action<string> onEnter;

	void Awake()
	{
		Keyboard.SetActive (false);
	}

	public void Show(Action<string> callback)
	{
		onEnter = callback;
		InputText.text = string.Empty;
		Keyboard.SetActive (true);
	}

	public void Hide()
	{
		onEnter = null;
		Keyboard.SetActive (false);
	}

	public void Enter(string text)
	{
		InputText.text = text;
		Action<string> callback = onEnter;
		Hide ();
		if (callback != null) {
			callback (text);
		}
	}
}
