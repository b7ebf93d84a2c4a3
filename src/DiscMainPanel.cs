/*
 * Main debug menu list: confirming a row pushes a sub-panel onto the navigator, except row 3,
 * which reparents DebugRoot onto the right hand anchor and back.
 */
using UnityEngine;

public class DiscMainPanel : ListPanel
{
    
    public Transform DebugRoot;
    public GameObject PortalContent;
    public GameObject TourContent;
    public GameObject ResContent;
    public GameObject OtherContent;

    private Transform rightHandAnchor;

    // Use this for initialization
    void Start()
    {
        // Expects an OVRCameraRig in the scene, because row 3 needs its right hand anchor.
        var camRig = FindObjectOfType<OVRCameraRig>();
        this.rightHandAnchor = camRig.rightHandAnchor;
    }

    public override void OnSelectCell()
    {
        base.OnSelectCell();
        if (SelectedIndex == 0)
        {
            Navigator.PushContent(PortalContent);
        }
        else if (SelectedIndex == 1)
        {
			Navigator.PushContent(TourContent);
        }
        else if (SelectedIndex == 2)
        {
            Navigator.PushContent(ResContent);
        }
		else if(SelectedIndex == 3)
		{
			var cell = Cells[SelectedIndex];
			// A null parent means DebugRoot is detached, so it is attached to the hand. The cell
			// label then shows the next action.
			if (DebugRoot.parent == null)
			{
				DebugRoot.parent = rightHandAnchor;
				cell.MainText.text = "Detach";
			}
			else
			{
				DebugRoot.parent = null;
				cell.MainText.text = "Attach";
			}
		}
        else if(SelectedIndex == 4)
        {
            Navigator.PushContent(OtherContent);    
        }
    }

    public override void OnBack()
    {
        base.OnBack();
    }


}
