/*
 * Queues this object as an untimed tip, hidden until shown, whose callback receives true after the
 * dismiss button and false after the cancel button, each of which finishes the tip.
 */
using UnityEngine; 
using System;

public class TipUI : MonoBehaviour
{
	Tip tip;

	public void ShowOculusEventTip(Action<bool> callback) {
		tip = new Tip();
		tip.Duration = 0;
		tip.Contents = gameObject;

		gameObject.SetActive(false);

		tip.OnFinished = (obj) => {
			if (callback != null) {
				callback(obj.userData);
			}
		};
		BlackScreenTips.Instance.ShowTip(tip);
	}

	public void TapOnDismissButton() {
		if (tip != null) {
			tip.userData = true;
			tip.Finished = true;
		}
	}

	public void TapOnCancelButton() {
		if (tip != null) {
			tip.userData = false;
			tip.Finished = true;
		}	
	}


}
