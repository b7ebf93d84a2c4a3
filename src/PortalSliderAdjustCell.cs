/*
 * Adjusts one hotspot value of the portal being edited while this cell is selected, and keeps the
 * slider showing the current value. The change uses an accelerating speed driven by the summed
 * thumbsticks, a touchpad swipe held longer than 0.3 s, or fixed dpad steps. Speed builds while
 * input is held and drops to zero as soon as input stops. Changes go through portal.UpdateHotspot
 * with all four values, and are dropped if depth or scale would not stay positive.
 */
using UnityEngine;
using UnityEngine.UI;

public class PortalSliderAdjustCell : MonoBehaviour
{
    public PortalAdjustCell.EditingType type;
    /// <summary>
    /// How fast speed grows per second at full thumbstick deflection.
    /// </summary>
    public float acceleration = 5;
    public float touchpadAcceleration = 2;

    public Slider slider;
    private DiscCell cell;
    private float speed;
    private Vector2 touchDownPosition;
    private float touchDownTime;
    // Use this for initialization
    void Start()
    {
        cell = GetComponent<DiscCell>();
    }

    // Update is called once per frame
    void Update()
    {

        if (cell.IsSelected && null != PortalDebugPanel.EditingPortal)
        {

            var input = OVRInput.Get(OVRInput.Axis2D.PrimaryThumbstick, OVRInput.Controller.Active);
            var input2 = OVRInput.Get(OVRInput.Axis2D.SecondaryThumbstick, OVRInput.Controller.Active);
            // Both sticks are summed, so x can reach 2 when both are pushed fully right.
            input = input + input2;
            var h = input.x;

            var acc = acceleration;

            // touchDownTime doubles as the held flag: a nonzero value means a touch is in
            // progress.
            if (OVRInput.GetDown(OVRInput.Touch.PrimaryTouchpad, OVRInput.Controller.Active))
            {
                touchDownPosition = OVRInput.Get(OVRInput.Axis2D.PrimaryTouchpad, OVRInput.Controller.Active);
                touchDownTime = Time.time;
            } else if (OVRInput.GetUp(OVRInput.Touch.PrimaryTouchpad, OVRInput.Controller.Active))
            {
                touchDownTime = 0;
                touchDownPosition = Vector2.zero;
            } else if (touchDownTime > 0)
            {
                var deltaTime = Time.time - touchDownTime;
                // After 0.3 s the swipe distance from the touch-down point replaces stick input,
                // and the gentler touchpad acceleration is used. For example, a swipe of 0.5 to
                // the right gives h = 0.5.
                if (deltaTime > 0.3f)
                {
                    var currentPosition = OVRInput.Get(OVRInput.Axis2D.PrimaryTouchpad, OVRInput.Controller.Active);
                    var dir = currentPosition - touchDownPosition;
                    h = dir.x;
                    acc = touchpadAcceleration;
                }
            }


            // dpad for precise adjustment
            float dpadH = 0;
            bool isDpad = false;
            if (OVRInput.GetUp(OVRInput.Button.DpadRight, OVRInput.Controller.Active))
            {
                isDpad = true;
                dpadH = 0.1f;
            }
            else if (OVRInput.GetUp(OVRInput.Button.DpadLeft, OVRInput.Controller.Active))
            {
                OVRInput.GetUp(OVRInput.Button.Left, OVRInput.Controller.Active);

                isDpad = true;
                dpadH = -0.1f;
            }

            // Stick readings of 0.0001 or less are treated as no input.
            if (Mathf.Abs(h)> 0.0001f || isDpad)
            {
                // Speed accumulates over time. With acc 5 and h 1 at 60 fps it grows by about
                // 0.083 each frame, so the value changes faster the longer input is held.
                speed = speed + acc * Time.deltaTime * h;
                if (isDpad)
                {
                    // A dpad press replaces the accumulated speed with a fixed step of 0.1 either
                    // way.
                    speed = dpadH;
                }

                var portal = PortalDebugPanel.EditingPortal;
                var depth = portal.hotspot.srcDepth;
                var scale = portal.hotspot.srcScale;
                var yaw = portal.hotspot.srcYaw;
                var pitch = portal.hotspot.srcPitch;

                switch (type)
                {
                    case PortalAdjustCell.EditingType.Depth:
                        depth = depth + speed;
                        break;
                    case PortalAdjustCell.EditingType.Scale:
                        scale = scale + speed;
                        break;
                    case PortalAdjustCell.EditingType.Yaw:
                        yaw = yaw + speed;
                        break;
                    case PortalAdjustCell.EditingType.Pitch:
                        pitch = pitch + speed;
                        break;
                }
                
                // An edit that would leave depth or scale zero or negative is not applied, though
                // speed keeps its value.
                if (depth > 0 && scale > 0)
                {
                    portal.UpdateHotspot(depth, scale, yaw, pitch);
                }

            }
            else
            {
                // Releasing input resets the accumulated speed, so the next press starts slow.
                speed = 0;
            }
        }
        else
        {
            // A touch released while the cell was not selected must not count as held on.
            touchDownTime = 0;
        }

        // The slider is refreshed every frame whether or not the cell is selected, so it follows
        // edits made by other cells.
        if (null != PortalDebugPanel.EditingPortal)
        {
            var hotspot = PortalDebugPanel.EditingPortal.hotspot;
            switch (type)
            {
                case PortalAdjustCell.EditingType.Depth:
                    slider.value = hotspot.srcDepth;
                    break;
                case PortalAdjustCell.EditingType.Scale:
                    slider.value = hotspot.srcScale;
                    break;
                case PortalAdjustCell.EditingType.Yaw:
                    slider.value = hotspot.srcYaw;
                    break;
                case PortalAdjustCell.EditingType.Pitch:
                    slider.value = hotspot.srcPitch;
                    break;
            }
        }
        else
        {
            // With no portal selected the slider rests at 1.
            slider.value = 1;
        }

    }
}
