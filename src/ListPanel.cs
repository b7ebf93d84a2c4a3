/*
 * Base class for controller-driven menu panels. It holds a list of DiscCell rows, moves a single
 * selection up and down with wrap-around, and routes confirm and back presses to virtual hooks.
 * Subclasses override OnSelectCell to act on SelectedIndex and may override OnBack, whose default
 * pops the navigator. Input is polled in Update each frame, on button release.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class ListPanel : MonoBehaviour {

    public ScrollViewContentNavigator Navigator;
    public List<DiscCell> Cells;

    private ScrollRect scrollView;

    public int SelectedIndex
    {
        get;
        private set;
    }

    public virtual void Awake()
    {
        // Navigator must be assigned before Awake, since its ScrollRect is fetched here.
        scrollView = Navigator.GetComponent<ScrollRect>();

        // Cells assigned in the inspector take priority; otherwise every DiscCell under this
        // object is gathered in hierarchy order.
        if(Cells == null || Cells.Count == 0)
        {
            var cells = GetComponentsInChildren<DiscCell>();
            Cells = new List<DiscCell>(cells);
        }

        if(Cells.Count > 0)
        {
            // SelectedIndex starts at 0, so highlighting the first cell keeps the highlight and
            // the index in step.
            Cells[0].IsSelected = true;
        }
    }

    // Update is called once per frame
    public virtual void Update()
    {

        if (OVRInput.GetUp(OVRInput.Button.DpadDown, OVRInput.Controller.Active)
            || OVRInput.GetUp(OVRInput.Button.PrimaryThumbstickDown, OVRInput.Controller.Active)
            || OVRInput.GetUp(OVRInput.Button.SecondaryThumbstickDown, OVRInput.Controller.Active)
            )
        {
            SelectNextCell();
        }

        if (OVRInput.GetUp(OVRInput.Button.DpadUp, OVRInput.Controller.Active)
            || OVRInput.GetUp(OVRInput.Button.PrimaryThumbstickUp, OVRInput.Controller.Active)
            || OVRInput.GetUp(OVRInput.Button.SecondaryThumbstickUp, OVRInput.Controller.Active)
            )
        {
            SelectPrevCell();
        }

        if (OVRInput.GetUp(OVRInput.Button.One, OVRInput.Controller.Active))
        {
            ConfirmCurrentSelectedCell();
        }

        if (OVRInput.GetUp(OVRInput.Button.Two, OVRInput.Controller.Active))
        {
            Back();
        }
    }

    private void Back()
    {
		OnBack ();
    }

    private void SelectNextCell()
    {
        int newIndex = SelectedIndex + 1;
        // Wraps to the top: with 5 cells, index 4 moves to 0. With no cells newIndex becomes 0,
        // the range check below fails, and nothing moves.
        if (newIndex >= Cells.Count) newIndex = 0;

        if (newIndex < Cells.Count && newIndex >= 0)
        {
            Cells[SelectedIndex].IsSelected = false;
            Cells[newIndex].IsSelected = true;
            SelectedIndex = newIndex;
            ScrollToCell(Cells[newIndex]);
        }
    }

    private void SelectPrevCell()
    {
        int newIndex = SelectedIndex - 1;
        // Wraps to the bottom: with 5 cells, index 0 moves to 4. With no cells newIndex is -1 and
        // nothing changes.
        if (newIndex < 0) newIndex = Cells.Count - 1;

        if (newIndex < Cells.Count && newIndex >= 0)
        {
            Cells[SelectedIndex].IsSelected = false;
            Cells[newIndex].IsSelected = true;
            SelectedIndex = newIndex;
            ScrollToCell(Cells[newIndex]);
        }
    }

    private void ScrollToCell(DiscCell cell)
    {
    }

    private void ConfirmCurrentSelectedCell()
    {
        OnSelectCell();
    }

    public virtual void OnSelectCell()
    {
        
    }

    public virtual void OnBack()
    {
        if(null != Navigator)
        {
            Navigator.Pop();
        }
    }

    /// <summary>
    /// Highlights the cell at idx and makes it the selected one.
    /// </summary>
    public void SelectIndex(int idx)
    {
        for (int i = 0; i < Cells.Count; i++)
        {
            // Every other cell loses its highlight. idx is stored as given, so the caller must
            // keep it within the cell range.
            Cells[i].IsSelected = (i == idx);
        }
        SelectedIndex = idx;
    }
}
