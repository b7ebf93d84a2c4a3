using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Shows a highlight behind an item while it is hovered or selected. Selection tints the highlight
/// AppColor.MainColor, and unselecting resets it to white. Disabling dims the item and blocks hover
/// and flashing. Flash briefly shows the highlight and the child Button's highlighted sprite, then
/// restores the display from Selected and Hovered.
/// </summary>
public class HoverSelectAbleItem : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
    public bool Selected;
    public bool Hovered;
    public bool Disabled;
    public Graphic HighlightBg;

    public void OnPointerEnter (PointerEventData eventData) {
      if (!Disabled) {
        Hovered = true;
        HighlightBg.enabled = true;
      }
    }

    public void OnPointerExit (PointerEventData eventData) {
      Hovered = false;
      // A selected item keeps its highlight after the pointer leaves.
      if (!Selected) {
        HighlightBg.enabled = false;
      }
    }

    public void SetSelected (bool s) {
      Selected = s;
      if (Selected) {
        HighlightBg.color = AppColor.MainColor;
        HighlightBg.enabled = true;
      } else {
        HighlightBg.color = Color.white;
        HighlightBg.enabled = Hovered;
      }
    }

    public void SetDisabled (bool s) {
      if (Disabled != s) {
        Disabled = s;
        CanvasGroup g = GetComponent<CanvasGroup>();
        if (g != null) {
          g.alpha = (s) ? 0.5f : 1f;
        }

        Button b = GetComponentInChildren<Button>();
        if (b != null) {
          b.interactable = !Disabled;
        }
      }
    }

    public void Flash() {
      if (!Disabled) {
        StartCoroutine(DoFlash());
        Button b = GetComponentInChildren<Button>();
        if (b != null) {
          StartCoroutine(DoButtonFlash(b));
        }
      }
    }

    private IEnumerator DoButtonFlash(Button button) {
      button.interactable = true;
      // The sprite is swapped by hand while the Button component is off. After 0.2 seconds it is
      // restored, and interactable is set again from the current Disabled flag.
      button.enabled = false;
      Sprite normalSp = button.image.sprite;
      button.image.sprite = button.spriteState.highlightedSprite;

      yield return new WaitForSeconds(0.2f);

      button.image.sprite = normalSp;
      button.interactable = !Disabled;
      button.enabled = true;
    }

    private IEnumerator DoFlash() {
      HighlightBg.enabled = true;
      yield return new WaitForSeconds(0.2f);
      HighlightBg.enabled = Selected || Hovered;
    }
}
