/*
 * Shows a pop-up list of guide questions, filtered by the screen the user came from, and can swap
 * that list for an answer prefab. The adapter and the transition each read the second-to-last
 * entry of MGUI._UIStatesList under a lock. Both treat the order view as ViewM when ViewM is in
 * the stack and the order panel is Mini, and both keep the questions whose context matches. The
 * transition counts these matches to size the pad and its clip region, while the adapter builds
 * the cell list. The two filters must stay the same, or the pad size will not fit the cells.
 */
using POS.Business;
using POS.Data;
using UnityEngine;

public class GO_Guides : StaticGraphicalObject<GO_Guides> {
    public GameObject    grDisplayParentPanel;
    public GO_TableOrder GoTableOrder;
    public Adapter_Guides  adapter;
    public Layout_Guides   layoutL;
    public Trans_Guides    trans;

    /// <summary>
    /// The field is static, so an answer object left from an earlier show can still be found and
    /// destroyed in OnShow.
    /// </summary>
    public static GameObject answearObj;

    protected override void OnInit() {
        Adapter = adapter; adapter.GO = adapter.go = this;
        Layout = layoutL; layoutL.GO = layoutL.go = this;
        Trans = trans; trans.GO = trans.go = this;
        Rect.alpha = 0f;
        grDisplayParentPanel.SetActive(false);
    }

    protected override void OnShow() {
        MGUI.UIState = GUIState.GuideQuestions;
        grDisplayParentPanel.SetActive(true);
        ContentGr.SetActive(true);

        // Removes any answer prefab still open from last time before the list is shown again.
        if(answearObj != null) Object.Destroy(answearObj);
        Trans.FindTargetTransform();
        Rect.alpha = 0f;
    }

    protected override void OnDoneWaitTransition() {
        if(vState == ViewState.Hidden) {
            grDisplayParentPanel.SetActive(false);
        }
    }

    protected override void OnTurnVisible() {
        Rect.alpha = 1f;
    }

    /// <summary>
    /// The answer is created under grDisplayParentPanel and given a back-reference so it can call
    /// DoneShowAnswear. The question list and the transition object are hidden while it is shown.
    /// </summary>
    public void ShowAnswear(GameObject gAnswearPrefab) {
        answearObj = NGUITools.AddChild(grDisplayParentPanel, gAnswearPrefab);
        answearObj.GetComponent<GuideAnswearPrefab>().goGuide = this;
        trans.GrTransObj.SetActive(false);
        ContentGr.SetActive(false);
    }

    /// <summary>
    /// Brings the list back and destroys the answer object.
    /// </summary>
    public void DoneShowAnswear() {
        ContentGr.SetActive(true);
        trans.GrTransObj.SetActive(true);
        Destroy(answearObj);
    }
}
[System.Serializable] public class Adapter_Guides : Adapter {
    [System.NonSerialized] internal GO_Guides go;

    /// <summary>
    /// Questions holds every guide question with its context. curChildAdapters holds the matching
    /// subset, made of the same instances.
    /// </summary>
    public Adapter_GuideCell[] Questions;

    public System.Collections.Generic.List<Adapter_GuideCell> curChildAdapters = new System.Collections.Generic.List<Adapter_GuideCell>();

    protected override void OnBindData() {
        curChildAdapters.Clear();

        GUIState curState;
        bool     orderMDialog;

        lock (MGUI._UIStatesList){
            // Reads the entry before the last one, so the list must hold at least two entries.
            curState = MGUI._UIStatesList[MGUI._UIStatesList.Count - 2];
            orderMDialog = MGUI._UIStatesList.Contains(GUIState.ViewM);
        }

        // Coming from the order view with ViewM in the stack, a Mini order panel selects the ViewM
        // questions. Any other panel state keeps the ViewOrder questions.
        if(curState == GUIState.ViewOrder && orderMDialog) {
            if (GO_TableOrder.stt == Stt.Mini) {
                curState = GUIState.ViewM;
            } else if (GO_TableOrder.stt == Stt.Dock || GO_TableOrder.stt == Stt.Custom) {
                curState = GUIState.ViewOrder;
            }

        }

        for (int i = 0; i < Questions.Length; i++) {
            if(Questions[i].context == curState) {
                curChildAdapters.Add(Questions[i]);
            }
        }

        go.layoutL.NeededCellCount = curChildAdapters.Count;
    }

    protected override void OnReSet() {
        curChildAdapters.Clear();
    }
}
[System.Serializable] public class Layout_Guides : LayoutList {
    [System.NonSerialized] internal GO_Guides go;

    protected override void OnOnDoLayout() {
        CreateCellObjects();
        ReArrange();
    }

    /// <summary>
    /// Besides its adapter, each cell gets goGuides so it can call back into this view.
    /// </summary>
    protected override void OnCreateCellObjects() {
        for (int i = 0; i < Cells.Count; i++) {
            Cells[i].Init();
            Cells[i].Adapter = (Cells[i] as GO_GuidesCell).adapter = go.adapter.curChildAdapters[i];
            (Cells[i] as GO_GuidesCell).goGuides = go;
            Cells[i].LayOuting();
        }
    }
}
[System.Serializable] public class Trans_Guides : Transistor {
    [System.NonSerialized] internal GO_Guides go;

    public TweenHeight    twPadH;
    public TweenWidth     twPadW;
    public TweenPosition  twPos;

    protected override void OnFindTargetTransform() {
        // The pop-up tween starts from the last touch point, converted by
        // MT.BotLeftToCenterPerspective.
        twPos.from = MT.BotLeftToCenterPerspective(UICamera.lastTouchPosition);

        // Recounts from zero using the same filter as OnBindData, so the pad size is known before
        // binding.
        go.layoutL.NeededCellCount = 0;

        GUIState curState;
        bool     orderMDialog;

        lock (MGUI._UIStatesList){
            curState = MGUI._UIStatesList[MGUI._UIStatesList.Count - 2];
            orderMDialog = MGUI._UIStatesList.Contains(GUIState.ViewM);
        }

        if(curState == GUIState.ViewOrder && orderMDialog) {
            if (GO_TableOrder.stt == Stt.Mini) {
                curState = GUIState.ViewM;
            } else if (GO_TableOrder.stt == Stt.Dock || GO_TableOrder.stt == Stt.Custom) {
                curState = GUIState.ViewOrder;
            }

        }

        for (int i = 0; i < go.adapter.Questions.Length; i++) {
            if(go.adapter.Questions[i].context == curState) {
                go.layoutL.NeededCellCount++;
            }
        }

        // Height is padding, plus one row of 60 plus padding per question and per prefix object,
        // plus padding. For example, padding 10 with 3 questions and 1 prefix gives 10 + 4*70 + 10
        // = 300.
        Size.x = 450 + 5;
        Size.y = go.layoutL.Padding;
        Size.y += (go.layoutL.NeededCellCount + go.layoutL.PrefixObjs.Length) * (60 + go.layoutL.Padding);
        Size.y += go.layoutL.Padding;

        twPadH.to = (int)Size.y;
        twPadW.to = (int)Size.x;

        UIPanel p      = GO.ContentGr.GetComponent<UIPanel>();
        // The clip height is capped at the screen height; the x, y and z values are kept.
        p.baseClipRegion = (Size.y < MGUI.whl.height? new Vector4(p.baseClipRegion.x, p.baseClipRegion.y, p.baseClipRegion.z, Size.y) : new Vector4(p.baseClipRegion.x, p.baseClipRegion.y, p.baseClipRegion.z, MGUI.whl.height));
    }
}
