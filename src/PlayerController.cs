using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The flat-screen video player's controls: the control UI, the swipe tip for album videos and a
/// label for loading and error messages. A Menu, so MenuNavigator brings it in front of the user.
/// </summary>
public class PlayerController : Menu
{
	public GameObject mainControllerUi;
	public GameObject SwipTipObject;
	public Text LoadingText;

	public void ShowLoading(string msg)
	{
		LoadingText.text = msg;
		LoadingText.gameObject.SetActive (true);
	}

	public void HideLoading()
	{
		LoadingText.gameObject.SetActive (false);
	}
}
