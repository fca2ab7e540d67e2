/*
 * Shows a summary of the finished order chosen in GO_FinishedDatesOrders, with its items grouped
 * by menu item and its fees and checkout total. OnInit links the adapter, layout and transition
 * parts back to the view. The adapter merges repeated items into one cell each and sets the
 * layout's cell count; the layout then fills those cells and writes the header and total labels.
 * The transition starts its tweens from the chosen cell's size and position, so the panel grows
 * out of that cell. Every part reads goFinishedDatesOrders.chosenFOCell, so a cell must be chosen
 * before the view is shown.
 */
using System;
using System.Collections.Generic;
using POS.UI;
using POS.Business;
using POS.Data;
using UnityEngine;
using RMS.Data;


public class GO_FinishedOrderSum: StaticGraphicalObject<GO_FinishedOrderSum> {
    public GO_FinishedDatesOrders goFinishedDatesOrders;
    public Adapter_FinishedOrderSum  adapter;
    public Layout_FinishedOrderSum   layoutL;
    public Trans_FinishedOrderSum    trans;


    /// <summary>
    /// Each part gets both its base GO and its typed go back-reference. The content stays hidden
    /// and fully transparent until the view is shown.
    /// </summary>
    protected override void OnInit() {
        Adapter = adapter; adapter.GO = adapter.go = this;
        Layout = layoutL; layoutL.GO = layoutL.go = this;
        Trans = trans; trans.GO = trans.go = this;
        Rect.alpha = 0f;
        Trans.GrTransObj.SetActive(false);
        ContentGr.SetActive(false);
    }

    /// <summary>
    /// The tween start is found again on every show because the chosen cell can differ each time.
    /// Alpha stays 0 until OnTurnVisible sets it to 1.
    /// </summary>
    protected override void OnShow() {
        MGUI.UIState = GUIState.ViewFOSum;
        ContentGr.SetActive(true);
        Trans.FindTargetTransform();
        Rect.alpha = 0f;
    }

    /// <summary>
    /// Hiding hands control back to the finished-order list of the parent view.
    /// </summary>
    protected override void OnHide() {
        goFinishedDatesOrders.BackToFOFromFOSum();
    }

    /// <summary>
    /// Objects are switched off only after the hide transition ends, so the closing animation can
    /// still be seen.
    /// </summary>
    protected override void OnDoneWaitTransition() {
        if(vState == ViewState.Hidden) {
            Trans.GrTransObj.SetActive(false);
            ContentGr.SetActive(false);
        }
    }

    protected override void OnTurnVisible() {
        Rect.alpha = 1f;
    }

    /// <summary>
    /// Reprints the chosen order. Success shows a normal toast, and failure shows an override-type
    /// toast.
    /// </summary>
    public void RePrint(){
        if(goFinishedDatesOrders.chosenFOCell.adapter.foData.Reprint())MGUI.Toast(ToastType.Normal, 1, Localization.Get("Tst-PrintDone"));
        else MGUI.Toast(ToastType.Overide, 2, Localization.Get("Tst-PrintFailed"));
    }
}
[System.Serializable] public class Adapter_FinishedOrderSum : Adapter {
    [NonSerialized] internal GO_FinishedOrderSum go;

    public System.Collections.Generic.List<Adapter_FinishedOrderSumsCell> curChildAdapters = new System.Collections.Generic.List<Adapter_FinishedOrderSumsCell>();

    /// <summary>
    /// Builds one cell adapter per distinct MenuItemID, in the order each ID first appears. A
    /// repeat only increments quan on the existing cell. For example, items A, B, A give two cells,
    /// and A's cell gets one extra increment. The dictionary is used only to find existing cells;
    /// curChildAdapters keeps the order.
    /// </summary>
    protected override void OnBindData() {
        curChildAdapters.Clear();

        Dictionary<ulong, Adapter_FinishedOrderSumsCell> d = new Dictionary<ulong, Adapter_FinishedOrderSumsCell>();

        var foDatas = go.goFinishedDatesOrders.chosenFOCell.adapter.foData.Items;

        for (int i = 0; i < foDatas.Length; i++){
            if(d.ContainsKey(foDatas[i].MenuItemID)) {
                d[foDatas[i].MenuItemID].quan ++;
            }
            else{
                Adapter_FinishedOrderSumsCell a = new Adapter_FinishedOrderSumsCell(foDatas[i]);
                curChildAdapters.Add(a);
                d[foDatas[i].MenuItemID] = a;
            }
        }
        // The layout indexes curChildAdapters by cell index, so the cell count must equal the list
        // count.
        go.layoutL.NeededCellCount = curChildAdapters.Count;
    }

    protected override void OnReSet() {
        curChildAdapters.Clear();
    }
}
[System.Serializable] public class Layout_FinishedOrderSum : LayoutList {
    [NonSerialized] internal GO_FinishedOrderSum go;

    public UILabel lbName;
    public UILabel lbDetail;

    public UILabel lbOrderSumLabel;
    public UILabel lbOrderSumVal;

    protected override void OnOnDoLayout() {
        CreateCellObjects();
        ReArrange();
        UpdateVisual();
    }

    /// <summary>
    /// Pairs Cells[i] with curChildAdapters[i]. This relies on NeededCellCount having been set in
    /// OnBindData.
    /// </summary>
    protected override void OnCreateCellObjects() {
        for (int i = 0; i < Cells.Count; i++) {
            Cells[i].Init();
            Cells[i].Adapter = (Cells[i] as GO_FinishedOrderSumsCell).adapter = go.adapter.curChildAdapters[i];
            Cells[i].LayOuting();
        }
    }

    public void UpdateVisual() {
        // The header text comes from the chosen cell's layout part. The total labels are cleared
        // first, so nothing from a previous order stays when Order is null.
        var fDC = go.goFinishedDatesOrders.chosenFOCell.layoutC;
        lbName.text = "[sub]" + fDC.time + " " + fDC.dayOfWeek + " " + fDC.date + "[/sub]\n " + fDC.tableName;
        lbDetail.text = fDC.staffName + "\n" + fDC.oid;
        lbOrderSumLabel.text = lbOrderSumVal.text = string.Empty;

        var fo = go.goFinishedDatesOrders.chosenFOCell.adapter.foData;
        if(fo.Order==null) return;

        string add = string.Empty;

        var fees = fo.Fees;
        // When there are fees, the label column opens with the before-fees heading and the value
        // column with TotalPrice. add holds two line breaks, which set the order total apart from
        // the fee rows.
        if(fees!=null && fees.Length > 0){
            add = "\n\n";
            lbOrderSumLabel.text = Localization.Get("str-TotalAdd").ToUpperInvariant();
            lbOrderSumVal.   text = " " +   (string) fo.Order.TotalPrice;
            foreach (AppliedFee appliedFee in fees){
                // A fee whose fixed amount for this total is below 0.01 in size is skipped for
                // both its name and its value, so the two columns stay row-aligned.
                if(Math.Abs(appliedFee.ToFixed(fo.Order.TotalPrice).Value) < 0.01m)continue;
                lbOrderSumLabel.text += "\n" + appliedFee.Name;
                FeeColor(appliedFee, fo.Order.TotalPrice);
            }

        }

        // Without fees, add is empty and both labels hold only the order total.
        lbOrderSumLabel.text += add+ Localization.Get("str-OrderTotal").ToUpperInvariant();
        lbOrderSumVal.   text += add+   (string) fo.Order.CheckoutPrice;
    }

    /// <summary>
    /// Appends the fee's fixed value in a colour chosen by its sign. Zero or positive values get an
    /// explicit "+", for example 2.5 becomes "+2.5". Negative values keep their own minus sign, for
    /// example -1 stays "-1", and use the other colour.
    /// </summary>
    void FeeColor(AppliedFee AF, Price price){
        var pr = AF.ToFixed(price).FixedValue;
        if(pr >= 0) {
            lbOrderSumVal.text += MT.LbColor("\n+" +(string) pr, "1265ba");
        }
        else {
            lbOrderSumVal.text += MT.LbColor("\n" + (string) pr, "db102d");
        }
    }
}
[System.Serializable] public class Trans_FinishedOrderSum    : Transistor {
    [NonSerialized] internal GO_FinishedOrderSum go;

    public TweenWidth    twW;
    public TweenHeight   twH;
    public TweenPosition twPos;
    /// <summary>
    /// The tween size starts at the chosen cell's widget size. Its position starts at the cell's
    /// position, offset by half the width and by minus half the height through MT.VecAdd. For
    /// example, a 300x80 cell gives offsets of 150 and -40.
    /// </summary>
    protected override void OnFindTargetTransform() {
        twW.from = Mathf.RoundToInt(go.goFinishedDatesOrders.chosenFOCell.GetComponent<UIWidget>().width);
        twH.from = Mathf.RoundToInt(go.goFinishedDatesOrders.chosenFOCell.GetComponent<UIWidget>().height);
        twPos.transform.position = go.goFinishedDatesOrders.chosenFOCell.transform.position;
        MT.VecAdd(twPos.transform, 1,     twW.from * .5f);
        MT.VecAdd(twPos.transform, 2,   twH.from     *-.5f);
        // Stores the moved position as the position tween's start value.
        twPos.SetStartToCurrentValue();
    }
}
