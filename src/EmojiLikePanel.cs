/*
 * Finds the sticker buttons under this panel by sticker name. Start gathers the child EmojiItem
 * components, and buttonWithStickerName looks one up and returns the Button on the same
 * GameObject.
 */
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

public class EmojiLikePanel : MonoBehaviour {
    private EmojiItem[] Items;

    private void Start() {
        string[] stickers = new string[9];
        int first =
            int.Parse("1F601", NumberStyles.HexNumber);

        for (int i = 0; i < 9; i++) {
            stickers[i] = char.ConvertFromUtf32(first + i);
        }

        Items = GetComponentsInChildren<EmojiItem>();
    }

    private EmojiItem ItemWithStickerName(string stickerName) {
        // Items stays null until Start runs, so a lookup made earlier logs a warning and gets
        // null.
        if (Items == null) {
            TordelinPlugin.LogDebug("[Warning] Missing EmojiItems");
            return null;
        }

        foreach (EmojiItem e in Items) {
            if (e.StickerName.Equals(stickerName)) {
                return e;
            }
        }
        return null;
    }

    public Button buttonWithStickerName(string stickerName) {
        EmojiItem item = ItemWithStickerName(stickerName);
        if (item != null) {
            // Null if the matching GameObject has no Button.
            return item.gameObject.GetComponent<Button>();
        }
        return null;
    }
}
