/*
 * Links sticker names to emoji strings, and plays a hover animation on a sticker button. On
 * pointer enter, each EmojiItem plays the Animator state named by its StickerName, and on pointer
 * exit it returns to the "None" state. The static StickerMap converts names to emoji.
 * StickerNameForEmoji builds the reverse EmojiMap from StickerMap on its first call, so the two
 * lookups stay in step as long as the StickerMap values are distinct.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Animator))]
public class EmojiItem : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
    private Animator animator;
    /// <summary>
    /// Reverse of StickerMap, from emoji to sticker name; it stays null until StickerNameForEmoji
    /// first runs.
    /// </summary>
    private static Dictionary<string, string> EmojiMap;
    private static readonly Dictionary<string, string> StickerMap =
        new Dictionary<string, string>(){
        { "sticker_fun", char.ConvertFromUtf32(int.Parse("1F61C", System.Globalization.NumberStyles.HexNumber)) },
        { "sticker_cool", char.ConvertFromUtf32(int.Parse("1F60E", System.Globalization.NumberStyles.HexNumber)) },
        { "sticker_haha", char.ConvertFromUtf32(int.Parse("1F604", System.Globalization.NumberStyles.HexNumber)) },
        { "sticker_joy", char.ConvertFromUtf32(int.Parse("1F602", System.Globalization.NumberStyles.HexNumber)) },
        { "sticker_like", char.ConvertFromUtf32(int.Parse("2764", System.Globalization.NumberStyles.HexNumber)) },   //  Red Heart
        { "sticker_love", char.ConvertFromUtf32(int.Parse("1F618", System.Globalization.NumberStyles.HexNumber)) },
        { "sticker_stare", char.ConvertFromUtf32(int.Parse("1F636", System.Globalization.NumberStyles.HexNumber)) },
        { "sticker_think", char.ConvertFromUtf32(int.Parse("1F610", System.Globalization.NumberStyles.HexNumber)) },
        { "sticker_wow", char.ConvertFromUtf32(int.Parse("1F62E", System.Globalization.NumberStyles.HexNumber)) },
    };
    /// <summary>
    /// Must match an Animator state name, because OnPointerEnter plays it directly.
    /// </summary>
    public string StickerName = "sticker_fun";

    private void Start() {
        animator = GetComponent<Animator>();
    }

    public void OnPointerEnter(PointerEventData eventData) {
        animator.Play(StickerName);
    }

    public void OnPointerExit(PointerEventData eventData) {
        animator.Play("None");
    }

    /// <summary>
    /// Unknown names fall back to the heart string instead of throwing.
    /// </summary>
    public static string EmojiForStickerName(string sticker_name) {
        if (!StickerMap.ContainsKey(sticker_name)) {
            return "❤";
        }
        return StickerMap[sticker_name];
    }

    public static string StickerNameForEmoji(string emoji) {
        if (EmojiMap == null) {
            EmojiMap = new Dictionary<string, string>();
            foreach (var pair in StickerMap) {
                // Dictionary.Add throws if two stickers ever share the same emoji value.
                EmojiMap.Add(pair.Value, pair.Key);
            }
        }
        if (!EmojiMap.ContainsKey(emoji)) {
            return "sticker_like";
        }
        return EmojiMap[emoji];
    }
}
