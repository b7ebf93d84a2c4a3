/*
 * Lets a UI Text show emoji by running the shared ShowOffEmoji instance's text setter as a
 * coroutine.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public static class TextExtensions
{

    public static void SetEmojiText(this Text text, String str)
    {
        ShowOffEmoji mgr = ShowOffEmoji.Instance;
        mgr.StartCoroutine(mgr.SetUITextThatHasEmoji(text, str));
    }

}
