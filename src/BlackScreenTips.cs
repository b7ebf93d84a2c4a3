/*
 * Shows queued tips one at a time over a faded background, reachable through the static Instance
 * set in Awake. The tip being shown stays at the head of the queue until EndCurrentTip dequeues
 * it, so Update fades the background in when the queue fills and out once it is empty, raising
 * OnDisplayChanged each time. A tip ends when it is marked Finished, through a button release when
 * BackgroundDismissable, or once a positive Duration has passed since its content finished fading
 * in.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;


public class BlackScreenTips : MonoBehaviour {

	public static BlackScreenTips Instance;

	private Queue<Tip> tips = new Queue<Tip>();
	private Tip currentTip;
	private bool tipFading;
	private DateTime tipStart;

	public Fader BackgroundFader;

	public Fader ContentFader;
	public Fader ContentBgFader;
	Canvas ContentCanvas;

	public bool display;

	void Awake() {
		Instance = this;
		ContentCanvas = ContentBgFader.GetComponent<Canvas>();
	}

	public void ShowTip(Tip t) {
		tips.Enqueue(t);
	}

	void Update () {
		processInput();


		if (tips.Count > 0 && !display) {
			BackgroundFader.gameObject.SetActive(true);
			BackgroundFader.StartFadeIn(null);
			ContentBgFader.StartFadeIn(null);
			ContentBgFader.Group.alpha = 0;
			ContentBgFader.Group.blocksRaycasts = true;
			ContentBgFader.Group.interactable = true;
			ContentCanvas.enabled = true;

			display = true;
			
			if (OnDisplayChanged != null) OnDisplayChanged(display);
		}

		if (tips.Count == 0 && display) {
			display = false;

			if (OnDisplayChanged != null) OnDisplayChanged(display);

			ContentBgFader.StartFadeOut(null);
			ContentBgFader.Group.blocksRaycasts = false;
			ContentBgFader.Group.interactable = false;
			BackgroundFader.StartFadeOut((fader, finish) => {
				if (finish) {
					ContentCanvas.enabled = false;
					fader.gameObject.SetActive(false);
				}
			} );
		}

		// Peek rather than Dequeue keeps tips.Count counting the current tip, which the display
		// checks above rely on.
		if (tips.Count > 0 && currentTip == null) {
			currentTip = tips.Peek();
			tipStart = DateTime.Now;
			ContentCanvas.enabled = currentTip != null && currentTip.Contents != null;
			tipFading = true;
			// The timer restarts when the fade-in completes, so with Duration 3 the tip closes
			// three seconds after it is fully visible; tipFading blocks dismissal until then.
			ContentFader.StartFadeIn((fader, finish) => {
				tipFading = false;
				tipStart = DateTime.Now;
				if (currentTip.Contents != null) {
					currentTip.Contents.SetActive(true);
				}
			});
		}

		// Check if the current tip is finished and needs to be dismissed
		if (currentTip != null && !tipFading) {
			if (currentTip.Finished || 
				(currentTip.Duration > 0 && (DateTime.Now - tipStart).TotalSeconds > currentTip.Duration)) {
				// With another tip waiting, the content fades out before the switch; the last tip
				// ends at once, and the next frame starts the background fade-out.
				if (tips.Count > 1) {
					tipFading = true;
					ContentFader.StartFadeOut((fader, finish) => {
						tipFading = false;
						EndCurrentTip();
					});
				} 
				else 
				{
					EndCurrentTip();
				}
			}
		}

	}

	private void EndCurrentTip() {
		if (currentTip.Contents != null) {
			currentTip.Contents.SetActive(false);
		}
		if (currentTip.OnFinished != null) {
			currentTip.OnFinished(currentTip);
		}
		currentTip = null;
		tips.Dequeue();
	}


	private void processInput() {
		if (currentTip == null) { return; }

		if (currentTip.BackgroundDismissable) {
			if (OVRInput.GetUp(OVRInput.Button.One, OVRInput.Controller.Active) ||
				OVRInput.GetUp(OVRInput.Button.PrimaryIndexTrigger, OVRInput.Controller.Active) ||
				OVRInput.GetUp(OVRInput.Button.SecondaryIndexTrigger, OVRInput.Controller.Active)) {
					currentTip.Finished = true;
			}
		}
	}


	// Events
	public delegate void DisplayCallback(bool display);

	public event DisplayCallback OnDisplayChanged;

}
