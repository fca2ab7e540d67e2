/*
 * Drives the table-group picker that filters the table view. ChooseGroup resets the table view's
 * search with the chosen group, stores it in curTableGroup and navigates back. When the view turns
 * visible, the cell matching curTableGroup is highlighted. Once a hide transition finishes, the
 * table view is refreshed for that group, but only if there is no search text, and the picker's
 * objects are deactivated.
 */
using UnityEngine;

using POS.Business;

using RMS.Data;

using Shark;


public class GO_TableGroups : StaticGraphicalObject<GO_TableGroups>
{
    public ViewTable viewTable;

    public Adapter_TableGroups adapter;
    public Layout_TableGroups  layoutL;
    public Trans_TableGroups   trans;
    public  TableGroup curTableGroup;

    protected override void OnInit()
    {
        // The serialized adapter, layout and transition are linked back to this object, so each
        // can reach the others through it.
        Adapter = adapter;
        adapter.GO = this;

        Layout = layoutL;
        layoutL.GO = this;

        Trans = trans;
        trans.GO = trans.go = this;

        Rect.alpha = 0;

        Trans.GrTransObj.SetActive(false);
        ContentGr.SetActive(false);
    }

    protected override void OnShow()
    {
        MGUI.UIState = GUIState.ViewGrT;

        ContentGr.SetActive(true);

        Trans.FindTargetTransform();


        // Alpha stays 0 until OnTurnVisible sets it to 1.
        Rect.alpha = 0;
    }

    protected override void OnDoneWaitTransition()
    {
        if (vState == ViewState.Hidden)
        {
            // When a search is active, the table view is left as the search shows it.
            if (string.IsNullOrEmpty(ViewTable.curSearch))
            {
                // A null curTableGroup means the "no group" choice, so all tables are shown
                // ungrouped.
                if (curTableGroup != null)
                    viewTable.ShowGroupedData(curTableGroup);
                else
                    viewTable.ShowNonGroupedData();
            }
            Trans.GrTransObj.SetActive(false);
            ContentGr.SetActive(false);
        }
    }
    protected override void OnTurnVisible()
    {
        Rect.alpha = 1;
        // Exactly one kind of cell is lit. With curTableGroup ID 3, only the cell whose group has
        // ID 3 is highlighted. With curTableGroup null, only the leading null-group cell is
        // highlighted. All other cells are un-highlighted.
        for (var i = 0; i < layoutL.Cells.Count; i++)
        {
            if (curTableGroup != null && ((Adapter_TableGroupsCell)layoutL.Cells[i].Adapter).tableGroup != null &&
                ((Adapter_TableGroupsCell)layoutL.Cells[i].Adapter).tableGroup.ID == curTableGroup.ID)
            {
                ((GO_TableGroupsCell)layoutL.Cells[i]).layoutC.HighLight(true);
            }
            else if (curTableGroup == null && ((Adapter_TableGroupsCell)layoutL.Cells[i].Adapter).tableGroup == null)
            {
                ((GO_TableGroupsCell)layoutL.Cells[i]).layoutC.HighLight(true);
            }
            else
            {
                ((GO_TableGroupsCell)layoutL.Cells[i]).layoutC.HighLight(false);
            }
        }
    }

    public void ResolutionChanged()
    {
        layoutL.ReArrange();
    }

    public void ChooseGroup(TableGroup gTableGroup)
    {
       // SearchReset receives the new group directly. curTableGroup is then updated for the later
       // handlers that read it.
       viewTable.SearchReset(gTableGroup);
        curTableGroup = gTableGroup;
       MGUI.UIGoBack();
    }

}
