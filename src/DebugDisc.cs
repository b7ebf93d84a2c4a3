/*
 * Toggles a debug canvas and its scroll content on and off from controller input, but only while
 * DebugManager.isDebugMode is set. Start publishes the component through the static Instance and
 * hides both the canvas and the content. Update shows or hides them when either thumbstick click
 * is released, or when the index trigger has been held longer than two seconds. Showing takes
 * effect at once, while hiding is deferred by one frame through a coroutine.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class DebugDisc : MonoBehaviour
{
    /// <summary>
    /// Assigned in Start, so AnyInstanceVisible reads false before any instance has started.
    /// </summary>
    public static DebugDisc Instance;

    public class OptionLevel
    {
        public List<string> Titles;
        public int selectedIndex;

        public OptionLevel(string[] titles)
        {
            Titles = new List<string>(titles);
        }
    }

    public static bool AnyInstanceVisible
    {
        get
        {
            return null != Instance && Instance.Visible;
        }
    }

    public bool Visible
    {
        get
        {
            // Visible depends only on the canvas enabled flag, not on whether the content object
            // is active.
            return DiscCanvas.enabled;
        }
    }

    public Canvas DiscCanvas;
    public ScrollRect mScroll;
    private List<OptionLevel> levels;

    // Use this for initialization
    void Start()
    {
        Instance = this;
        levels = new List<OptionLevel>()
        {
            new OptionLevel(new string[]{"Portal Modify", "Tour Record", "Pano Res"})
        };

        // The content is deactivated together with the canvas so that both start hidden.
        mScroll.content.gameObject.SetActive(false);
        this.DiscCanvas.enabled = false;
    }


    private float IndexTriggerDownTime;
    private bool longPressTriggered = false;
    // Update is called once per frame
    void Update()
    {
       
        if (!DebugManager.isDebugMode)
        {
            return;
        }

        if (OVRInput.GetUp(OVRInput.Button.PrimaryThumbstick, OVRInput.Controller.Active)
            || OVRInput.GetUp(OVRInput.Button.SecondaryThumbstick, OVRInput.Controller.Active))
        {
            //first option: click one thumb button to see this
            if(Visible) {
				Hide();
			} else {
				Show();
			}
        }

        if (OVRInput.GetDown(OVRInput.Button.PrimaryIndexTrigger, OVRInput.Controller.Active))
        {
            // Records when the press started and re-arms the long press for this new press.
            IndexTriggerDownTime = Time.time;
            longPressTriggered = false;
        }

        if (OVRInput.GetUp(OVRInput.Button.PrimaryIndexTrigger, OVRInput.Controller.Active))
        {
            IndexTriggerDownTime = 0;
        }

        // Fires at most once per press, because longPressTriggered stays true until the next
        // trigger down. For example, a press starting at 10.0 s calls handleLongPress on the first
        // frame after 12.0 s.
        if (!longPressTriggered && OVRInput.Get(OVRInput.Button.PrimaryIndexTrigger, OVRInput.Controller.Active))
        {
            var deltaTime = Time.time - IndexTriggerDownTime;
            if (deltaTime > 2)
            {
                longPressTriggered = true;
                handleLongPress();
            }
        }
    }

    private void handleLongPress()
    {
        //second option: hold right index trigger to see this
        if (Visible)
        {
            Hide();
        }
        else
        {
            Show();
        }

    }

    private void Show()
    {
        this.DiscCanvas.enabled = true;
        mScroll.content.gameObject.SetActive(true);
    }

    IEnumerator DelayHide()
    {
        // Waits one frame before disabling, so Visible still reads true during the rest of this
        // frame.
        yield return null;
        this.DiscCanvas.enabled = false;
        mScroll.content.gameObject.SetActive(false);
    }

    private void Hide()
    {
        StartCoroutine(DelayHide());
    }
}
