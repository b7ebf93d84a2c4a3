using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A button with a label and two looks: state 0 keeps the Button's own sprites, state 1 uses
/// State1Normal and State1Sprites (e.g. liked, slide playing, tour playing).
/// </summary>
public class LabeledStateButton : MonoBehaviour
{
	public static class ButtonState
	{
		public const int Normal = 0;
		public const int Tapped = 1;
	}

	public Text Label;
	public Sprite State1Normal;
	public SpriteState State1Sprites;

	private Button button;
	private Sprite state0Normal;
	private SpriteState state0Sprites;

	public int State {
		set {
			if (button == null) {
				// The state-0 look is whatever the Button shows before the first change.
				button = GetComponent<Button> ();
				if (button == null)
					return;
				state0Normal = button.image.sprite;
				state0Sprites = button.spriteState;
			}
			button.image.sprite = (value == ButtonState.Tapped) ? State1Normal : state0Normal;
			button.spriteState = (value == ButtonState.Tapped) ? State1Sprites : state0Sprites;
		}
	}
}
