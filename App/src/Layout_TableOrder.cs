/*
 * Lays out the order panel in each of its states: list (Dock, Float), minimized (Mini) and summary
 * (SumFloat, SumDock). OnOnDoLayout drives a layout pass: UpdateVisual refreshes the price,
 * buttons and colors, cells are created and paired with Adapter_TableOrder.curChildAdapters, each
 * cell is resized for its state, and OnReArrange positions and clips the scroll panel.
 * GO_TableOrder.stt picks the state-specific helpers. UpdateVisual_LockOrder applies relative
 * offsets when the order is locked or unlocked, and undoes them on the next call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using POS;
using POS.Business;
using POS.Data;

[System.Serializable]
public class Layout_TableOrder : LayoutList
{
    internal GO_TableOrder go;
    
    public KBInput kbInput;
    
    public UILabel lbTitle;
    public UILabel lbDetail;
    public UILabel lbTopPrice;
    public UILabel lbBotPrice;
    public UILabel lbFeesLabel;
    public UILabel lbFeesVal;
    public UILabel lbOLTitle;
    public UILabel lbOLDetail;
    
    public GameObject buttOpenMenu;
    public GameObject buttSaveOrder;
    public GameObject iconArrow;
    public GameObject buttCheckOutA;
    public GameObject buttCheckOutB;
    public UISprite bgButtShowSum;

    public UILabel lbButtEditOrder;
    public UI2DSprite iconButtEditOrder;
    public UISprite dimBG;
    public Transform sepeTopSum;
    public UI2DSprite iconButtLock;
    public Sprite iconLock, iconUnlock;

    /// <summary>
    /// Saved when the order locks, and reused on unlock to move the content back.
    /// </summary>
    Vector2 offsetFromCenter;

    float clipZ = 0;
    bool activeness;

    public UIScrollView scrll;
    public MGUICenterOnChild childSnapper;
    /// <summary>
    /// Only the Bot fields here and on the next line have initializers; the Top fields default to
    /// 0.
    /// </summary>
    public int childSnapOffSetListTop, childSnapOffSetListBot = - 73;
    public int childSnapOffSetSumTop, childSnapOffSetSumBot = - 66;

    public UIWidget bgButtCheckoutA, bgButtCheckoutB, bgButtCheckoutBb;

    string strTotal = string.Empty;

    /// <summary>
    /// The order of steps matters: visuals and price come first, then cells are created and sized
    /// for the state. ReArrange positions the panel before the cells lay themselves out.
    /// </summary>
    protected override void OnOnDoLayout()
    {
        UpdateVisual();

        CreateCellObjects();

        if (GO_TableOrder.stt == Stt.Dock || GO_TableOrder.stt == Stt.Float)
        {
            for (int i = 0; i < Cells.Count; i++)
            {
                ((Layout_TableOrdersCell)Cells[i].Layout).ReSizeForList();
            }
        }
        else if (GO_TableOrder.stt == Stt.SumFloat || GO_TableOrder.stt == Stt.SumDock)
        {
            for (int i = 0; i < Cells.Count; i++)
            {
                ((Layout_TableOrdersCell)Cells[i].Layout).ReSizeForSum();
            }
        }
        
        ReArrange();
        
        for (int i = 0; i < Cells.Count; i++)
        {
            Cells[i].gameObject.SetActive(true);
            Cells[i].LayOuting();

            // The last cell hides its background.
            if (i == Cells.Count-1)
                ((Layout_TableOrdersCell)Cells[i].Layout).bg.gameObject.SetActive(false);
        }

        // Snapping is on only when there are more than 8 cells.
        childSnapper.enabled = Cells.Count > 8;
    }

    /// <summary>
    /// Refreshes labels and buttons for the current state. Adapter_TableOrder.table must already be
    /// bound, because the trash-table checks below dereference it.
    /// </summary>
    public void UpdateVisual()
    {
        POS.Business.Currency[] _CS;

        POS.Business.Currency.Populate(out _CS);

        // Falls back to the first currency, or null when there is none, if VALS.CurCurrencyIndex
        // is out of range; the exception is swallowed.
        POS.Business.Currency _CurrentCurrency = _CS.FirstOrDefault();
        try
        {
            _CurrentCurrency = _CS[VALS.CurCurrencyIndex];
        }
        catch (Exception)
        {
        }

        if (MGUI.UIState == GUIState.ViewOrder || MGUI.UIState == GUIState.EditorItem)
        {
            grFeesFinal.SetActive(false);
            Adapter_TableOrder.UpdateTotalPrice();

            // A null price leaves strTotal null, so the top label shows the no-items text.
            strTotal =
                Adapter_TableOrder.curPrice != null ?
                    Localization.Get("viewOrderSum") + ":  " + (string)Adapter_TableOrder.curPrice.ConvertTo((RMS.Data.CurrencyData)_CurrentCurrency) :
                    null;
                        
            lbTopPrice.text =
                string.IsNullOrEmpty(strTotal) ?
                    Localization.Get("noOrderedItem") :
                    strTotal + "    [pop]";

            buttSaveOrder.SetActive(GO_TableOrder.changed);

            // EditorItem and EditorOrder are removed from the shared state list under its lock.
            lock (MGUI._UIStatesList)
            {
                MGUI._UIStatesList.Remove(GUIState.EditorItem);
                MGUI._UIStatesList.Remove(GUIState.EditorOrder);
            }
        }

        if (GO_TableOrder.stt == Stt.Dock)
        {
            UpdateVisual_DOCK();
        }
        else if (GO_TableOrder.stt == Stt.Float)
        {
            UpdateVisual_FLOAT();
        }
        else if (GO_TableOrder.stt == Stt.Mini)
        {
            UpdateVisual_MINIMIZED();
        }
        else if (GO_TableOrder.stt == Stt.SumFloat || GO_TableOrder.stt == Stt.SumDock)
        {
            UpdateVisual_SUM();
        }

        // The button for deleting a cancelled order shows only on the trash table, and only when
        // neither save nor open-menu is visible. It has to run after the state-specific updates
        // that toggle those two buttons.
        StaticGraphicalObject<GO_TableOrder>.s.trans.buttDeleteCancelledOrder.SetActive(
            !buttSaveOrder.activeSelf &&
            !buttOpenMenu.activeSelf  && 
            Adapter_TableOrder.table.ID == MGUI.TrashTableID);
        
        iconArrow.SetActive(GO_TableOrder.stt == Stt.Mini);

        if (Adapter_TableOrder.table.ID == MGUI.TrashTableID)
        {
            bgButtShowSum.gameObject.SetActive(false);
        }
        else
        {
            bgButtShowSum.gameObject.SetActive(true);
            // Online orders tint the button cyan; others are orange.
            bgButtShowSum.color =
                (StaticGraphicalObject<GO_TableOrder>.s.adapter != null && StaticGraphicalObject<GO_TableOrder>.s.adapter.IsOnline) ?
                    MC.mCyan(-1f) :
                    MC.JalmezaOrange;

        }
    }

    void UpdateVisual_DOCK()
    {

    }

    void UpdateVisual_MINIMIZED()
    {

    }

    void UpdateVisual_FLOAT()
    {
        // Open-menu shows when no menu is open and the table isn't the trash table.
        buttOpenMenu.SetActive(
            !GO_TableOrder.hasMenu &&
            !( Adapter_TableOrder.table.ID == MGUI.TrashTableID ) );
    }

    /// <summary>
    /// In the summary view, colors follow the online state, the checkout buttons depend on the
    /// staff working areas, and the fee lines are listed.
    /// </summary>
    void UpdateVisual_SUM()
    {
        bool isOnline =
            StaticGraphicalObject<GO_TableOrder>.s.adapter != null &&
            StaticGraphicalObject<GO_TableOrder>.s.adapter.IsOnline;

        bgButtCheckoutA.color = isOnline ? MC.mCyan(-1f) : MC.mGreen(-1f);
        lbButtEditOrder.color = isOnline ? MC.mCyan(-1f) : MC.JalmezaOrange;
        lbButtEditOrder.text = isOnline ? Localization.Get("orderFeeDisc") : Localization.Get("orderNoteFeeDisc");
        iconButtEditOrder.color = isOnline ? MC.mCyan(-1f) : MC.JalmezaOrange;

        POS.Business.Staff staff = POS.Business.Staff.Current;
        POS.Business.TableGroup[] workingAreas = staff != null ? staff.WorkingAreas : null;
        bool hasWorkingAreas = workingAreas != null && workingAreas.Length > 0;

        // With no working areas the set holds ulong.MaxValue, but hasWorkingAreas is false, so no
        // table counts as out of area. A missing table looks up group 0.
        HashSet<ulong> workingAreaIDs =
            hasWorkingAreas ?
                new HashSet<ulong>(workingAreas.Select(p => p.ID)) :
                new HashSet<ulong> { ulong.MaxValue };

        ulong? tableGroupID = Adapter_TableOrder.table != null ? (ulong?)Adapter_TableOrder.table.GroupID : null;
        bool outOfWorkingArea = hasWorkingAreas && !workingAreaIDs.Contains(tableGroupID ?? 0ul);

        // Out-of-area checkout buttons lose their colliders and drop to 0.01 alpha, so they cannot
        // be tapped.
        buttCheckOutA.GetComponent<BoxCollider>().enabled = !outOfWorkingArea;
        buttCheckOutA.GetComponent<UIWidget>().alpha = outOfWorkingArea ? 0.01f : 1f;
        buttCheckOutB.GetComponent<BoxCollider>().enabled = !outOfWorkingArea;
        buttCheckOutB.GetComponent<UIWidget>().alpha = outOfWorkingArea ? 0.01f : 1f;

        buttOpenMenu.SetActive(false);
        buttSaveOrder.SetActive(false);

        // Both columns start with a newline, so each fee name lines up with its value row.
        lbFeesLabel.text = lbFeesVal.text = "\n";

        if (go != null && StaticGraphicalObject<GO_TableOrder>.s.adapter != null && Adapter_TableOrder.order != null)
        {
            lbBotPrice.text = (string)Adapter_TableOrder.order.CheckoutPrice;

            if (Adapter_TableOrder.order.Fees != null)
            {
                RMS.Data.AppliedFee[] fees = Adapter_TableOrder.order.Fees;

                if (fees.Length > 0)
                {
                    grFeesFinal.SetActive(true);
                    lbFeesLabel.text += Localization.Get("str-TotalAdd").ToUpperInvariant();
                    lbFeesVal.text += (string)Adapter_TableOrder.order.TotalPrice;

                    // Fees whose fixed amount against the total is under 0.01 in size are skipped;
                    // each other fee adds a name line and a colored value line.
                    for (int i = 0; i < fees.Length; i++)
                    {
                        if (Math.Abs(fees[i].ToFixed(Adapter_TableOrder.order.TotalPrice).Value) < 0.01m)
                            continue;

                        lbFeesLabel.text += "\n" + fees[i].Name;
                        lbFeesVal.text += MT.FeeLBcolor(fees[i], Adapter_TableOrder.order.TotalPrice);
                    }

                    lbFeesLabel.text += "\n";
                    lbFeesVal.text += "\n";
                    // The order note goes under the fee names only when fees exist.
                    lbFeesLabel.text += Adapter_TableOrder.order.NoteText;
                }
                else
                {
                    grFeesFinal.SetActive(false);
                }
            }
            else
            {
                grFeesFinal.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Toggles the locked layout. Each call applies deltas, so lock and unlock must alternate, and
    /// unlock reuses the offsetFromCenter saved by the last lock.
    /// </summary>
    public void UpdateVisual_LockOrder()
    {
        buttEditOrder.SetActive(!GO_TableOrder.locked);
        buttCloseSum.SetActive(!GO_TableOrder.locked);

        bgButtCheckoutA.transform.parent.gameObject.SetActive(!GO_TableOrder.locked);
        bgButtCheckoutB.transform.parent.gameObject.SetActive(!GO_TableOrder.locked);

        dimBG.color =
            GO_TableOrder.locked ?
                new Color(0.25f, 0.25f, 0.25f, 1f) :
                new Color(0, 0, 0, 0.6f);

        // Below 999 the pad height shifts by 100 (900 becomes 800 when locked, then 900 again on
        // unlock). At 999 or more it is set to 855 when locked or 999 when unlocked.
        if (StaticGraphicalObject<GO_TableOrder>.s.trans.padBG.height < 999)
            StaticGraphicalObject<GO_TableOrder>.s.trans.padBG.height += GO_TableOrder.locked ? -100 : 100;
        else
            StaticGraphicalObject<GO_TableOrder>.s.trans.padBG.height = GO_TableOrder.locked ? 855 : 999;
        
        iconButtLock.sprite2D = GO_TableOrder.locked ? iconLock : iconUnlock;

        MT.VecAdd(lbDetail.transform, 1, GO_TableOrder.locked ? 40 : -40);

        // Saved only when locking, so the unlock shift below reverses the lock shift exactly.
        if (GO_TableOrder.locked)
        {
            offsetFromCenter =
                new Vector2(StaticGraphicalObject<GO_TableOrder>.s.trans.Pos.x,
                    StaticGraphicalObject<GO_TableOrder>.s.trans.Pos.y);
        }

        MT.VecAdd(StaticGraphicalObject<GO_TableOrder>.ContentGr.transform, 1,
            offsetFromCenter.x * (GO_TableOrder.locked ? -1 : 1));

        MT.VecAdd(StaticGraphicalObject<GO_TableOrder>.ContentGr.transform, 2,
            offsetFromCenter.y * (GO_TableOrder.locked ? -1 : 1));

        MT.VecAdd(StaticGraphicalObject<GO_TableOrder>.s.trans.GrTransObj.transform, 1,
            offsetFromCenter.x * (GO_TableOrder.locked ? -1 : 1));

        MT.VecAdd(StaticGraphicalObject<GO_TableOrder>.s.trans.GrTransObj.transform, 2,
            offsetFromCenter.y * (GO_TableOrder.locked ? -1 : 1));

        // Tall panels (Size.y at least 890) grow the clip height by 73 when locked and move the
        // top, separator and bottom groups. Shorter panels move only the top group and separator,
        // by 50.
        if (StaticGraphicalObject<GO_TableOrder>.s.trans.Size.y >= 890f)
        {
            UIPanel panel = StaticGraphicalObject<GO_TableOrder>.ContentGr.GetComponent<UIPanel>();

            panel.baseClipRegion = new Vector4(
                panel.baseClipRegion.x,
                panel.baseClipRegion.y,
                panel.baseClipRegion.z,
                panel.baseClipRegion.w + (GO_TableOrder.locked ? 73 : -73));

            MT.VecAdd(StaticGraphicalObject<GO_TableOrder>.s.trans.GrOtherObjTop.transform, 2, GO_TableOrder.locked ? -21.5f : 21.5f);
            MT.VecAdd(sepeTopSum, 2, GO_TableOrder.locked ? 56.5f : -56.5f);
            MT.VecAdd(StaticGraphicalObject<GO_TableOrder>.s.trans.GrOtherObjBot.transform, 2, GO_TableOrder.locked ? -37.5f : 37.5f);
        }
        else
        {
            MT.VecAdd(StaticGraphicalObject<GO_TableOrder>.s.trans.GrOtherObjTop.transform, 2, GO_TableOrder.locked ? -50 : 50);
            MT.VecAdd(sepeTopSum, 2, GO_TableOrder.locked ? 50 : -50);
        }

        // Resets scrolling after the clip region and content have moved.
        scrll.ResetPosition();
    }

    /// <summary>
    /// Pairs each cell with the adapter at the same index. curChildAdapters must have at least
    /// Cells.Count entries; Adapter_TableOrder.OnBindData sets NeededCellCount from its count.
    /// </summary>
    protected override void OnCreateCellObjects()
    {
        if (DontSpawnNewCells)
            return;

        for (int i = 0; i < Cells.Count; i++)
        {
            Cells[i].Init();
            Cells[i].Adapter = ((GO_TableOrdersCell)Cells[i]).adapter = Adapter_TableOrder.curChildAdapters[i];
        }
    }

    protected override void OnReArrange()
    {
        UIPanel panel = StaticGraphicalObject<GO_TableOrder>.ContentGr.GetComponent<UIPanel>();

        // Defaults for each pass are a zero clip height and visible groups; Mini keeps clipZ at 0
        // and hides the groups.
        clipZ = 0f;
        activeness = true;

        // Puts title and detail at -183 and 139 on axis 1; the summary layout puts detail at 189
        // instead.
        if (MGUI.UIState == GUIState.ViewOrder)
        {
            MT.VecPos(lbTitle.transform, 1, -183f);
            MT.VecPos(lbDetail.transform, 1, 139f);
        }

        // Checkout backgrounds go back to the default offset and heights; the tall summary layout
        // overrides them.
        MT.VecPos(bgButtCheckoutA.transform, 2, -0.5f);
        MT.VecPos(bgButtCheckoutB.transform, 2, -0.5f);

        bgButtCheckoutA.height = bgButtCheckoutB.height = 98;
        bgButtCheckoutBb.height = 90;

        if (GO_TableOrder.stt == Stt.Dock)
        {
            ReArrange_DOCK();
        }
        else if (GO_TableOrder.stt == Stt.Float)
        {
            ReArrange_FLOAT();
        }
        else if (GO_TableOrder.stt == Stt.Mini)
        {
            ReArrange_MINIMIZED();
        }
        else if (GO_TableOrder.stt == Stt.SumFloat || GO_TableOrder.stt == Stt.SumDock)
        {
            ReArrange_SUM();
        }

        panel.baseClipRegion = new Vector4(
            panel.baseClipRegion.x,
            panel.baseClipRegion.y,
            panel.baseClipRegion.z,
            clipZ);

        // Places the panel at the top of the content area: y = Pos.y + Size.y/2 - sizeOtherTop -
        // 10. For example, Pos.y 0, Size.y 900 and sizeOtherTop 150 give 0 + 450 - 150 - 10 = 290.
        MT.VecPos2(panel.transform,
                StaticGraphicalObject<GO_TableOrder>.s.trans.Pos.x,
                StaticGraphicalObject<GO_TableOrder>.s.trans.Pos.y +
                    StaticGraphicalObject<GO_TableOrder>.s.trans.Size.y*0.5f -
                    StaticGraphicalObject<GO_TableOrder>.s.trans.sizeOtherTop - 10
            );

        // Shifts the clip center down by half the content height, so the clipped area hangs below
        // the panel origin.
        panel.clipOffset = new Vector2(0, StaticGraphicalObject<GO_TableOrder>.s.trans.contentSizeY*-0.5f);

        StaticGraphicalObject<GO_TableOrder>.ContentGr.SetActive(activeness);
        StaticGraphicalObject<GO_TableOrder>.s.trans.GrOtherObjTop.SetActive(activeness);
        StaticGraphicalObject<GO_TableOrder>.s.trans.GrOtherObjBot.SetActive(activeness);
        
        // Stops any running spring so the scroll view does not animate after the panel moves.
        scrll.DisableSpring();
    }

    void ReArrange_DOCK()
    {
        // Dock and Float clip to the full content height and use the list snap offsets.
        clipZ = StaticGraphicalObject<GO_TableOrder>.s.trans.contentSizeY;
        childSnapper.manualOffsetTop = childSnapOffSetListTop;
        childSnapper.manualOffsetBot = childSnapOffSetListBot;
    }

    void ReArrange_MINIMIZED()
    {
        activeness = false;
    }

    void ReArrange_FLOAT()
    {
        clipZ = StaticGraphicalObject<GO_TableOrder>.s.trans.contentSizeY;
        childSnapper.manualOffsetTop = childSnapOffSetListTop;
        childSnapper.manualOffsetBot = childSnapOffSetListBot;
    }

    void ReArrange_SUM()
    {
        MT.VecPos(lbTitle.transform, 1, -183f);
        MT.VecPos(lbDetail.transform, 1, 189f);

        // On panels at least 890 tall the checkout backgrounds grow from 98 to 198 high and move
        // 100 down on axis 2.
        if (StaticGraphicalObject<GO_TableOrder>.s.trans.Size.y >= 890f)
        {
            MT.VecPos(bgButtCheckoutA.transform, 2, -100f);
            MT.VecPos(bgButtCheckoutB.transform, 2, -100f);
            bgButtCheckoutA.height = bgButtCheckoutB.height = 198;
            bgButtCheckoutBb.height = 110;
        }

        clipZ = StaticGraphicalObject<GO_TableOrder>.s.trans.contentSizeY;
        childSnapper.manualOffsetTop = childSnapOffSetSumTop;
        childSnapper.manualOffsetBot = childSnapOffSetSumBot;
    }

    protected override void OnOnReSet()
    {
        // Back to defaults: cells may spawn again, save is hidden and open-menu is shown.
        DontSpawnNewCells = false;
        buttSaveOrder.SetActive(false);
        buttOpenMenu.SetActive(true);
    }

    public GameObject buttEditOrder;
    public GameObject buttCloseSum;

    public GameObject grFeesFinal;
}
