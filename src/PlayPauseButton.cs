using UnityEngine;

/// <summary>
/// Shows the icon of the action a tap would do: Play while paused, Pause while playing.
/// </summary>
public class PlayPauseButton : MonoBehaviour
{
	public enum ePlayPauseType
	{
		Play,
		Pause
	}

	public GameObject PlayIcon;
	public GameObject PauseIcon;

	public void ChangeToState(ePlayPauseType t)
	{
		PlayIcon.SetActive (t == ePlayPauseType.Play);
		PauseIcon.SetActive (t == ePlayPauseType.Pause);
	}
}
