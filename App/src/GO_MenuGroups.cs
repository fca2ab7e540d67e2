/*
 * Picks a menu group for the menu view in one of two modes, set by MGUI.ShowMenuGroupsWithMenu &&
 * MGUI.WideScreen. In the docked mode it is a fixed-width, near full-height column at the top left
 * that fills from top to bottom. Otherwise it is a pop-up pad anchored at the bottom of the screen
 * that closes after a pick. The adapter puts a null "ungrouped" cell first, then every populated
 * group; the transition matches this with MenuGroup.Count + 1 cells. curMenuGroup and
 * curLayoutMenuGroup hold the selection. When docked, ChooseGroup refreshes the menu at once;
 * otherwise it goes back, and the menu is refreshed in OnDoneWaitTransition once the pad is
 * hidden.
 */
using POS.Business;
using POS.Data;
using RMS.Data;

using UnityEngine;


public class GO_MenuGroups : StaticGraphicalObject<GO_MenuGroups> {
    public ViewMenu              viewMenu;
    public GO_TableOrder         go_TableOrder;
    public Adapter_MenuGroups    adapter;
    public Layout_MenuGroups     layoutL;
    public Trans_MenuGroups      trans;

    /// <summary>
    /// A null value means the ungrouped menu, shown through ShowNonGroupedData.
    /// </summary>
    public MenuGroup             curMenuGroup;
    public Layout_MenuGroupsCell curLayoutMenuGroup;

    protected override void OnInit() {
        Adapter = adapter; adapter.GO = adapter.GO = this;
        Layout = layoutL; layoutL.GO = layoutL.GO = this;
        Trans = trans; trans.GO = trans.GO = this;
        Rect.alpha = 0f;
        Trans.GrTransObj.SetActive(false);
        ContentGr.SetActive(false);
    }

    /// <summary>
    /// The pivot and fill direction are changed only when the mode differs from the current layout,
    /// so ReArrange runs only after a real switch.
    /// </summary>
    protected override void OnShow() {
        MGUI.UIState = GUIState.ViewGrM;
        ContentGr.SetActive(true);
        Trans.FindTargetTransform();
        Rect.alpha = 0f;

        if(MGUI.ShowMenuGroupsWithMenu && MGUI.WideScreen) {
            if(!layoutL.TopToBot) {
                layoutL.scroll.contentPivot = UIWidget.Pivot.Top;
                layoutL.TopToBot = true;
                layoutL.ReArrange();
            }
        }
        if(!MGUI.ShowMenuGroupsWithMenu || !MGUI.WideScreen) {
            if(layoutL.TopToBot) {
                layoutL.scroll.contentPivot = UIWidget.Pivot.Bottom;
                layoutL.TopToBot = false;
                layoutL.ReArrange();
            }
        }
    }

    /// <summary>
    /// The selection is cleared only when the state has already moved to ViewT.
    /// </summary>
    protected override void OnHide() {
        if(MGUI.UIState == GUIState.ViewT){
            curMenuGroup = null;
            if(curLayoutMenuGroup != null) curLayoutMenuGroup.HighLight(false);
            curLayoutMenuGroup = null;
        }
    }

    /// <summary>
    /// In pop-up mode, once hidden, the menu is refilled for the chosen group unless a search text
    /// is active, so search results are not overwritten. Docked, the view only switches off when
    /// the state is ViewT.
    /// </summary>
    protected override void OnDoneWaitTransition() {
        if(!MGUI.ShowMenuGroupsWithMenu || !MGUI.WideScreen) {
            if(vState == ViewState.Hidden) {
                if(string.IsNullOrEmpty(ViewMenu.curSearch)) {
                    if(curMenuGroup != null) viewMenu.ShowGroupedData(curMenuGroup);
                    else                      viewMenu.ShowNonGroupedData();
                }

                Trans.GrTransObj.SetActive(false);
                ContentGr.SetActive(false);
                return;
            }
        }
        if(MGUI.UIState == GUIState.ViewT) {
            Trans.GrTransObj.SetActive(false);
            ContentGr.SetActive(false);
        }
    }

    protected override void OnTurnVisible() {
        Rect.alpha = 1f;
        // Highlighting runs only when the order panel is Dock or Mini. Cells match the selection
        // by ID, and the null cell matches a null selection.
        if(GO_TableOrder.stt != Stt.Dock && GO_TableOrder.stt != Stt.Mini) return;
        for (int i = 0; i < layoutL.Cells.Count; i++) {
            if(curMenuGroup != null && (layoutL.Cells[i].Adapter as Adapter_MenuGroupsCell).MenuGroup != null && curMenuGroup.ID == (layoutL.Cells[i].Adapter as Adapter_MenuGroupsCell).MenuGroup.ID) {
                (layoutL.Cells[i] as GO_MenuGroupsCell).layoutC.HighLight(true);
            }
            else if(curMenuGroup == null && (layoutL.Cells[i].Adapter as Adapter_MenuGroupsCell).MenuGroup == null) {
                (layoutL.Cells[i] as GO_MenuGroupsCell).layoutC.HighLight(true);
            }
            else {
                (layoutL.Cells[i] as GO_MenuGroupsCell).layoutC.HighLight(false);
            }
        }
    }

    public void ResolutionChanged() {
        layoutL.ReArrange();
    }

    /// <summary>
    /// LayoutMenuGroup may be null. The old highlight is cleared before the new one is set, and the
    /// menu search is reset for the new group before curMenuGroup changes.
    /// </summary>
    public void ChooseGroup(Layout_MenuGroupsCell LayoutMenuGroup, MenuGroup gMenuGroup) {
        if(curLayoutMenuGroup != null) curLayoutMenuGroup.HighLight(false);
        curLayoutMenuGroup = LayoutMenuGroup;
        if(curLayoutMenuGroup != null)curLayoutMenuGroup.HighLight(true);
        ViewMenu.DoSearchReset(gMenuGroup);
        curMenuGroup = gMenuGroup;
        // Docked, the menu refreshes right away. In pop-up mode the view goes back instead, and
        // the refresh happens in OnDoneWaitTransition.
        if(MGUI.WideScreen && MGUI.ShowMenuGroupsWithMenu){
            if(curMenuGroup != null) viewMenu.ShowGroupedData(curMenuGroup);
            else                      viewMenu.ShowNonGroupedData();
        }
        else MGUI.UIGoBack();
    }

    /// <summary>
    /// Clears the selection and shows the view. It then removes the first ViewGrM entry from
    /// MGUI._UIStatesList, under the lock that other readers of the list use.
    /// </summary>
    public void ResetAndShow() {
        curMenuGroup = null;
        if(curLayoutMenuGroup != null) curLayoutMenuGroup.HighLight(false);
        curLayoutMenuGroup = null;
        Show();
        lock (MGUI._UIStatesList)MGUI._UIStatesList.Remove(GUIState.ViewGrM);
    }

    public void ResetAndHide() {

        curMenuGroup = null;
        if(curLayoutMenuGroup != null) curLayoutMenuGroup.HighLight(false);
        curLayoutMenuGroup = null;
    }
}
[System.Serializable] public class Adapter_MenuGroups : Adapter {
    public System.Collections.Generic.List<Adapter_MenuGroupsCell> curChildAdapters = new System.Collections.Generic.List<Adapter_MenuGroupsCell>();

    protected override void OnBindData() {
        curChildAdapters.Clear();


        // The leading null cell is the "ungrouped" choice.
        curChildAdapters.Add(new Adapter_MenuGroupsCell(null));

        MenuGroup[] array;
        MenuGroup.Populate(out array);

        for (int i = 0; i < array.Length; i++){
            curChildAdapters.Add(new Adapter_MenuGroupsCell(array[i]));
        }

    }

    protected override void OnReSet() {
        curChildAdapters.Clear();
    }
}
[System.Serializable] public class Layout_MenuGroups : LayoutList {
    public UISprite padBG;
    public GameObject goPadDim;

    /// <summary>
    /// Docked, the pad background sits at depth -10 with no dim overlay. In pop-up mode it uses
    /// depth 16 and turns the dim overlay on.
    /// </summary>
    protected override void OnOnDoLayout() {
        CreateCellObjects();
        ReArrange();
        if(MGUI.ShowMenuGroupsWithMenu && MGUI.WideScreen) {
            padBG.depth = -10;
            goPadDim.SetActive(false);
        }
        else {
            padBG.depth = 016;
            goPadDim.SetActive(true);
        }
    }

    protected override void OnCreateCellObjects() {
        for (int i = 0; i < Cells.Count; i++) {
            Cells[i].Init();
            Cells[i].Adapter = (Cells[i] as GO_MenuGroupsCell).adapter = GO_MenuGroups.s.adapter.curChildAdapters[i];
            Cells[i].LayOuting();
        }
    }

    /// <summary>
    /// Docked, the pad sits near the top-left corner; for a 1920x1080 screen it goes to (-830,
    /// 415). Otherwise it sits at the bottom edge, 560 or 160 left of the right edge.
    /// </summary>
    protected override void OnReArrange() {
        if(MGUI.ShowMenuGroupsWithMenu && MGUI.WideScreen) {
            MT.VecPos2(GO_MenuGroups.ContentGr.transform, MGUI.whl.width * -.5f + 130, MGUI.whl.height * .5f - 125);
        }
        else if(MGUI.WideScreen && !ViewMenu.locked) {
            MT.VecPos2(GO_MenuGroups.ContentGr.transform, MGUI.whl.width * .5f - 560, MGUI.whl.height * -.5f);
        }
        else {
            MT.VecPos2(GO_MenuGroups.ContentGr.transform, MGUI.whl.width * .5f - 160, MGUI.whl.height * -.5f);
        }
    }
}
[System.Serializable] public class Trans_MenuGroups : Transistor {
    public TweenHeight twPadH;
    public TweenWidth  twPadW;
    protected override void OnFindTargetTransform() {
        // One more than the group count, to hold the leading null cell built by the adapter.
        GO_MenuGroups.s.layoutL.NeededCellCount = MenuGroup.Count + 1;

        UIPanel p      = GO.ContentGr.GetComponent<UIPanel>();

        // Docked, the width is 260 and both anchors are shifted by minus the screen width plus
        // 260. The pad spans the full screen height, and the clip region covers 260 by screen
        // height minus 105.
        if (MGUI.ShowMenuGroupsWithMenu && MGUI.WideScreen) {
            Size.x = 260;
            twPadW.to = (int) Size.x;
            GO_MenuGroups.s.trans.GrTransObj.GetComponent<UIWidget>().rightAnchor.absolute = - MGUI.whl.width + 260;
            GO_MenuGroups.s.trans.GrTransObj.GetComponent<UIWidget>().leftAnchor.absolute = -MGUI.whl.width + 260;

            Size.y = MGUI.whl.height - 105;
            twPadH.to = MGUI.whl.height;
            p.baseClipRegion = new Vector4(p.baseClipRegion.x, p.baseClipRegion.y, Size.x, Size.y);
        }
        else {
            Size.x = 320;
            twPadW.to = (int) Size.x;
            // In pop-up mode on a wide screen with the menu unlocked, the pad is shifted 400 left;
            // otherwise it keeps its anchors at zero.
            if(MGUI.WideScreen && !ViewMenu.locked) {
                GO_MenuGroups.s.trans.GrTransObj.GetComponent<UIWidget>().rightAnchor.absolute = -400;
                GO_MenuGroups.s.trans.GrTransObj.GetComponent<UIWidget>().leftAnchor.absolute = -400;
            }
            else {
                GO_MenuGroups.s.trans.GrTransObj.GetComponent<UIWidget>().rightAnchor.absolute = 00;
                GO_MenuGroups.s.trans.GrTransObj.GetComponent<UIWidget>().leftAnchor.absolute = 00;

            }


            // Height is padding, plus 60 plus padding per cell, plus padding. For example, padding
            // 10 and 5 groups (6 cells) give 10 + 6*70 + 10 = 440.
            Size.y = GO_MenuGroups.s.layoutL.Padding;
            Size.y += GO_MenuGroups.s.layoutL.NeededCellCount * (60 + GO_MenuGroups.s.layoutL.Padding);
            Size.y += GO_MenuGroups.s.layoutL.Padding;
            twPadH.to = (int) Size.y;

            // The clip height is capped at the screen height.
            p.baseClipRegion = (Size.y < MGUI.whl.height? new Vector4(p.baseClipRegion.x, p.baseClipRegion.y, p.baseClipRegion.z, Size.y) : new Vector4(p.baseClipRegion.x, p.baseClipRegion.y, p.baseClipRegion.z, MGUI.whl.height));
        }
    }
}
