/*
 * Queues this object as an untimed tip and marks it finished once more than five seconds have
 * passed since Show, which then runs the given callback.
 */
using UnityEngine; 
using System;

public class RemoveHeadsetTipUI : MonoBehaviour {

	Tip tip;
	private DateTime tipStart;
	private void Update() {
		if (tip != null && !tip.Finished) {
			if ((DateTime.Now - tipStart).TotalSeconds > 5) {
				tip.Finished = true;
				tip = null;
			}
		}
	}

	public void Show(Action callback) {
		tip = new Tip();
		tip.Duration = 0;
		tip.Contents = gameObject;
		tip.OnFinished = (obj) => {
			if (callback != null) {
				callback();
			}
		};
		tipStart = DateTime.Now;
		BlackScreenTips.Instance.ShowTip(tip);
	}


}
