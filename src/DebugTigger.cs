/*
 * Hidden tap trigger on a UI element. Each pointer click raises tapCount: the third click shows
 * help, and the tenth flips debug mode and resets the count. A single click not followed by
 * another within 0.3 seconds opens the purchase view through SceneCanvas.TapIap instead. Pointer
 * enter and exit reset the count.
 */
using System;
using Evmeria.Tordelin.Api;
using Evmeria.Tordelin.Models;
using UnityEngine;
using UnityEngine.EventSystems;

public class DebugTigger : MonoBehaviour,
IPointerEnterHandler,
IPointerExitHandler,
IPointerClickHandler,
ITouchpadTapHandler
{
    private Camera mainCamera;
    private int tapCount;
    private float lastClickTime;
    private int tapCountRequired = 10;
    private int helpTapCountRequired = 3;
    private bool enableOnClickTigger = true;

    void Start ()
    {
        this.mainCamera = Camera.main;
    }
	
    void Update()
    {
        // Example: one click at t=5.0 and an Update at t=5.31 gives 0.31 > 0.3, so the count
        // resets and TapIap runs. A second click before then makes the count 2, and this check no
        // longer applies.
        if (tapCount == 1 && Time.time-lastClickTime > 0.3f)
        {
            tapCount = 0;
            FindObjectOfType<SceneCanvas>().TapIap();
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        tapCount = 0;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        tapCount = 0;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (!this.enableOnClickTigger)
        {
            return;
        }
        tapCount++;
        lastClickTime = Time.time;
        // Equality, so help shows only on the exact third click and not again as the count goes on
        // to ten.
        if(tapCount == helpTapCountRequired)
        {
            FindObjectOfType<SceneCanvas>().ShowHelp();
        }
        if (tapCount >= tapCountRequired)
        {
            tapCount = 0;
            DebugManager.ChangeDebugMode();
            
        }
    }

    public void OnTap() { }

    /// <summary>
    /// Counts touchpad single taps only while the camera looks nearly straight down (dot with down
    /// above 0.9). Any other touch type, or looking away, resets the count.
    /// </summary>
    private void OnTouchHandler(System.Object sender, System.EventArgs e)
    {
        OVRTouchpad.TouchArgs touchArgs = (OVRTouchpad.TouchArgs)e;
        if (touchArgs.TouchType != OVRTouchpad.TouchEvent.SingleTap)
        {
            this.tapCount = 0;
            return;
        }

        // Check camera is looking near down
        Vector3 camForward = this.mainCamera.transform.forward;
        Vector3 checkForward = Vector3.down;
        float dot = Vector3.Dot(camForward, checkForward);
        bool checkOk = dot > 0.9f;
        if (checkOk)
        {
            this.tapCount++;
        }
        else
        {
            tapCount = 0;
        }

        if (tapCount >= tapCountRequired)
        {
            tapCount = 0;
            DebugManager.ChangeDebugMode();

        }
    }
}
