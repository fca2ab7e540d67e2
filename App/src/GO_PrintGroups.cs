/*
 * Picks a printing group: a null entry first, then every populated group. The current choice is
 * highlighted each time the view becomes visible. Choosing a group stores it, goes back, and
 * switches the bar view to it. The layout fills its cells by index from the adapter's list and
 * places the pad at the bottom of the screen, 160 left of the right edge.
 */
using System;
using POS.Business;
using POS.Data;
using POS.UI;
using UnityEngine;


public class GO_PrintGroups: StaticGraphicalObject<GO_PrintGroups> {
    public Adapter_PrintGroups adapter;
    public Layout_PrintGroups  layoutL;
    public Trans_PrintGroups   trans;

    /// <summary>
    /// A null value matches the leading cell, whose printGroup is null.
    /// </summary>
    public PrintingGroup curPrintGroup;


    protected override void OnInit() {
        Adapter = adapter; adapter.GO     = this;
        Layout = layoutL; layoutL.GO   = this;
        Trans = trans; trans.GO     = trans.go = this;
        Rect.alpha = 0f;
        Trans.GrTransObj.SetActive(false);
        ContentGr.SetActive(false);
    }

    /// <summary>
    /// The tween target is found while the content is active, and alpha stays 0 until
    /// OnTurnVisible.
    /// </summary>
    protected override void OnShow() {
        MGUI.Toast("bar: " + (POS.UI.UIOperator.IsUpdatable(UIViews.Bar) ? "ok" : "hm"));
        MGUI.UIState = GUIState.ViewGrP;
        ContentGr.SetActive(true);
        Trans.FindTargetTransform();
        Rect.alpha = 0f;
    }

    protected override void OnDoneWaitTransition() {
        if(vState == ViewState.Hidden) {
            Trans.GrTransObj.SetActive(false);
            ContentGr.SetActive(false);
        }
    }

    protected override void OnTurnVisible() {
        Rect.alpha = 1f;
        // Cells match the selection by ID, and the null cell matches a null selection.
        for (int i = 0; i < layoutL.Cells.Count; i++) {
            if(curPrintGroup != null && (layoutL.Cells[i].Adapter as Adapter_PrintGroupsCell).printGroup != null && curPrintGroup.ID == (layoutL.Cells[i].Adapter as Adapter_PrintGroupsCell).printGroup.ID) {
                (layoutL.Cells[i] as GO_PrintGroupsCell).layoutC.HighLight(true);
            }
            else if(curPrintGroup == null && (layoutL.Cells[i].Adapter as Adapter_PrintGroupsCell).printGroup == null) {
                (layoutL.Cells[i] as GO_PrintGroupsCell).layoutC.HighLight(true);
            }
            else {
                (layoutL.Cells[i] as GO_PrintGroupsCell).layoutC.HighLight(false);
            }
        }
    }

    public void ResolutionChanged() {
        layoutL.ReArrange();
    }

    /// <summary>
    /// The group is stored before going back and is then passed to GO_Bar.SwitchPrintGroup.
    /// </summary>
    public void ChooseGroup(PrintingGroup gPrintGroup) {
        curPrintGroup = gPrintGroup;
        MGUI.GoBack();
        GO_Bar.SwitchPrintGroup(curPrintGroup);
    }
}
[System.Serializable] public class Adapter_PrintGroups : Adapter {
    public System.Collections.Generic.List<Adapter_PrintGroupsCell> curChildAdapters = new System.Collections.Generic.List<Adapter_PrintGroupsCell>();

    protected override void OnBindData() {
        curChildAdapters.Clear();
        curChildAdapters.Add(new Adapter_PrintGroupsCell(null));
        PrintingGroup[] array;
        PrintingGroup.Populate(out array);

        for (int i = 0; i < array.Length; i++) {
            curChildAdapters.Add(new Adapter_PrintGroupsCell(array[i]));
        }
    }
    protected override void OnReSet() {
        curChildAdapters.Clear();
    }
}
[System.Serializable] public class Layout_PrintGroups    : LayoutList {
    [NonSerialized] internal GO_PrintGroups go;

    protected override void OnOnDoLayout() {
        CreateCellObjects();
        ReArrange();
    }

    protected override void OnCreateCellObjects() {
        for (int i = 0; i < Cells.Count; i++) {
            Cells[i].Init();
            // The adapter is assigned only when the child list exists; otherwise the cell keeps
            // its current adapter.
            if(GO_PrintGroups.s.adapter?.curChildAdapters != null)Cells[i].Adapter   = (Cells[i] as GO_PrintGroupsCell).adapter = GO_PrintGroups.s.adapter?.curChildAdapters[i];
            Cells[i] .LayOuting();
        }
    }

    protected override void OnReArrange() {
        // For a screen 1280 wide, x = 640 - 160 = 480, at the bottom edge.
        MT.VecPos2(GO_PrintGroups.ContentGr.transform, MGUI.whl.width * .5f - 160, MGUI.whl.height * -.5f);
    }
}
