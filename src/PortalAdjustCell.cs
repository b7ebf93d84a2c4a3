/*
 * Steps a property of the portal being edited by a fixed amount when the thumbstick is released to
 * the right or left while this cell is selected. The Depth type changes srcDepth, and every other
 * type changes srcScale.
 */
using UnityEngine;

public class PortalAdjustCell : MonoBehaviour
{
    public enum EditingType
    {
        Depth,
        Scale,
        Yaw,
        Pitch
    }


    public EditingType type;
    private DiscCell cell;
    public int Step = 10;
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
            int delt = 0;
            if (OVRInput.GetUp(OVRInput.Button.PrimaryThumbstickRight, OVRInput.Controller.Active))
            {
                delt = Step;
            }
            if (OVRInput.GetUp(OVRInput.Button.PrimaryThumbstickLeft, OVRInput.Controller.Active))
            {
                delt = -Step;
            }

            // If both directions are released in the same frame, left wins because it is checked
            // last.
            if (delt != 0)
            {
                //portal
                var portal = PortalDebugPanel.EditingPortal;
                var depth = portal.hotspot.srcDepth;
                var scale = portal.hotspot.srcScale;
                if (type == EditingType.Depth)
                {
                    depth = depth + delt;
                }
                else
                {
                    scale = scale + delt;
                }
                
                // A change that would make depth or scale zero or negative is dropped. For
                // example, depth 5 with Step 10 to the left gives -5, and nothing is applied.
                if (depth > 0 && scale > 0)
                {
                    portal.UpdateHotspot(depth, scale);
                }

            }

        }
    }
}
