/*
 * Computes the table order panel's position, its size and how much the backdrop dims in each panel
 * state, then writes these targets into the width, height, position and alpha tweens.
 * OnFindTargetTransform starts the tweens at the table entity's background and picks a FindTarget
 * method by state; ApplyTarget then rounds and applies the result. Each FindTarget method first
 * calls FindOtherSizes, which sets the header labels and buttons and measures the header and
 * footer groups whose heights feed the size formulas. The chosen state is shared through the
 * static GO_TableOrder.stt.
 */
using UnityEngine;

using Business = POS.Business;
using Data = RMS.Data;

[System.Serializable]
public class Trans_TableOrder : Transistor
{
    internal GO_TableOrder go;
    public TweenHeight twH;
    public TweenWidth twW;
    public TweenPosition twPos;
    public TweenAlpha twAlpha;
    /// <summary>
    /// Heights of the header and footer groups, measured by FindOtherSizes; contentSizeY is the
    /// space ApplyTarget leaves between them after removing a further 20.
    /// </summary>
    internal float sizeOtherTop, sizeOtherBot, contentSizeY;
    public EntityTable entTable;
    public UISprite padBG;
    public GameObject grOtherTopList, grOtherBotList;
    public GameObject grOtherTopSum, grOtherBotSum;
    public GameObject buttDeleteCancelledOrder;
    /// <summary>
    /// Copy of the table background's start position and size, taken each time the target is found.
    /// </summary>
    internal Vector3 posHid, sizeHid;
    /// <summary>
    /// Float geometry saved when entering a sum state from a non-sum one, and restored by
    /// FindTarget_FLOAT(true).
    /// </summary>
    Vector3 posFloat, sizeFloat;
    /// <summary>
    /// One-shot flags set by FindTarget_EXPAND and cleared by StartOtherMovement: expanding keeps
    /// the content visible and dontDisableBot keeps the footer active.
    /// </summary>
    bool expanding, dontDisableBot;
    public GameObject buttShowSum;
    public GameObject buttOnlineConfirm;
    public GameObject buttOnlineDeliver;
    public GameObject buttCancelOnly;
    /// <summary>
    /// Target alpha for twAlpha; the FindTarget methods set it and ApplyTarget copies it.
    /// </summary>
    float dimAlpha = 0.6f;
    
    protected override void OnInitTrans()
    {
        GrOtherObjTop.SetActive(false);
        GrOtherObjBot.SetActive(false);
        grOtherTopSum.SetActive(false);
        grOtherBotSum.SetActive(false);
    }
    
    protected override void OnFindTargetTransform()
    {
        twPos.transform.position = entTable.bg.transform.position;
        twPos.SetStartToCurrentValue();
        twW.from = entTable.bg.width;
        twH.from = entTable.bg.height;
        MT.VecCopy(twPos.from, out posHid);
        MT.VecCopy(new Vector3(twW.from, twH.from), out sizeHid);
        dimAlpha = 0.6f;
        // refreshing is a one-shot flag that is cleared here before the current state is
        // recomputed; a Mini state matches no branch, so ApplyTarget reuses the existing Pos and
        // Size.
        if (StaticGraphicalObject<GO_TableOrder>.s.refreshing) {
            StaticGraphicalObject<GO_TableOrder>.s.refreshing = false;
            if (GO_TableOrder.stt == Stt.Float)
                FindTarget_FLOAT(false);
            else if (GO_TableOrder.stt == Stt.Dock)
                FindTarget_DOCK();
            else if (GO_TableOrder.stt == Stt.SumDock || GO_TableOrder.stt == Stt.SumFloat)
                FindTarget_SUM();
        }
        else if (Adapter_TableOrder.order == null) {
            // Without an order no FindTarget method runs here before ApplyTarget.
            StaticGraphicalObject<GO_TableOrder>.s.UnFocusRevealMenu();
        }
        else
            FindTarget_FLOAT(false);
        ApplyTarget();
    }
    
    public void FindTarget_DOCK()
    {
        FindOtherSizes();
        GO_TableOrder.stt = Stt.Dock;
        padBG.spriteName = "PAD_Shadow_Large";
        padBG.bottomType = UIBasicSprite.AdvancedType.Sliced;
        Size.x = 410;
        // The 410-wide panel is centred 200 left of the right edge; with a width of 1280, Pos.x is
        // 440.
        Pos.x = MGUI.whl.width * 0.5f - 200;
        Pos.y = 0;
        Size.y = 890;
        // Wide screens get no dimming in the docked state.
        dimAlpha = MGUI.WideScreen ? 0f : 0.6f;
    }
    
    public void FindTarget_MINIMIZED()
    {
        FindOtherSizes();
        GO_TableOrder.stt = Stt.Mini;
        padBG.spriteName = "PAD-Round_Shadow";
        padBG.bottomType = UIBasicSprite.AdvancedType.Sliced;
        // Centred on the screen's right edge, 170 above the middle.
        Pos.x = MGUI.whl.width * 0.5f;
        Pos.y = 170;
        Size.x = 45;
        Size.y = 100;
        dimAlpha = 0;
    }
    
    public void FindTarget_FLOAT(bool returnToFloat)
    {
        FindOtherSizes();
        GO_TableOrder.stt = Stt.Float;
        padBG.spriteName = "PAD-Round_Shadow";
        padBG.bottomType = UIBasicSprite.AdvancedType.Sliced;
        // Returning from a sum view reuses the saved float geometry and skips the layout below.
        if (returnToFloat) {
            MT.VecCopy(posFloat, out Pos);
            MT.VecCopy(sizeFloat, out Size);
            return;
        }
        Size.x = 400;
        // Height is the header plus the footer plus padding at both ends, plus NeededCellCount and
        // half a cell, each 72 plus padding tall, plus one more padding. With a header of 100, a
        // footer of 80, padding of 10 and 4 cells, 100+80+20+369+10 gives 579.
        Size.y = sizeOtherTop + sizeOtherBot + (StaticGraphicalObject<GO_TableOrder>.s.layoutL.Padding) * 2;
        Size.y += (StaticGraphicalObject<GO_TableOrder>.s.layoutL.NeededCellCount + 0.5f) * (72 + StaticGraphicalObject<GO_TableOrder>.s.layoutL.Padding);
        Size.y += StaticGraphicalObject<GO_TableOrder>.s.layoutL.Padding;
        // A height that reaches the screen height becomes 890, the size used when docked.
        Size.y = Size.y < MGUI.whl.height ? Size.y : 890;
        // The panel goes 200 left of the table when a point 440 to its left is still on screen;
        // otherwise it sits 220 in from the left edge. When the two values are exactly equal,
        // neither branch runs.
        if (twPos.from.x - 270 - 170 > MGUI.whl.width * -0.5f)
            Pos.x = twPos.from.x - 200;
        else if (twPos.from.x - 270 - 170 < MGUI.whl.width * -0.5f)
            Pos.x = MGUI.whl.width * -0.5f + 220;
        // At full height the panel is centred vertically. Otherwise its top aligns with the
        // table's y when its bottom stays 20 above the screen bottom; failing that, it sits 20
        // above the bottom edge.
        if (Size.y >= 890) Pos.y = 0;
        else if (twPos.from.y - Size.y - 20 > MGUI.whl.height * -0.5f)
            Pos.y = twPos.from.y - Size.y * 0.5f;
        else if (twPos.from.y - Size.y - 20 < MGUI.whl.height * -0.5f)
            Pos.y = MGUI.whl.height * -0.5f + Size.y * 0.5f + 20;
    }
    
    /// <summary>
    /// Keeps the current Pos.x and width and regrows only the height, around the current position.
    /// </summary>
    public void FindTarget_EXPAND()
    {
        FindOtherSizes();
        expanding = true;
        twAlpha.from = dimAlpha = 0.6f;
        
        // A panel already at full height stays centred and keeps its size.
        if (Size.y >= 890) Pos.y = 0;
        else {
            Size.y = sizeOtherTop + sizeOtherBot + (StaticGraphicalObject<GO_TableOrder>.s.layoutL.Padding) * 2;
            Size.y += (StaticGraphicalObject<GO_TableOrder>.s.layoutL.NeededCellCount + 0.5f) * (72 + StaticGraphicalObject<GO_TableOrder>.s.layoutL.Padding);
            Size.y += StaticGraphicalObject<GO_TableOrder>.s.layoutL.Padding;
            Size.y = Size.y < MGUI.whl.height ? Size.y : 890;
            // If the grown panel overflows, it is pulled 20 inside the top or bottom edge. If it
            // already fits, it moves up by 40 plus half the padding and keeps its footer shown for
            // the next movement.
            if (Size.y >= 890) Pos.y = 0;
            else if (Pos.y + Size.y * 0.5f > MGUI.whl.height * 0.5f)
                Pos.y = MGUI.whl.height * 0.5f - Size.y * 0.5f - 20;
            else if (Pos.y - Size.y * 0.5f < MGUI.whl.height * -0.5f)
                Pos.y = MGUI.whl.height * -0.5f + Size.y * 0.5f + 20;
            else {
                Pos.y += 40 + (StaticGraphicalObject<GO_TableOrder>.s.layoutL.Padding) * 0.5f;
                dontDisableBot = true;
            }
        }
    }
    
    public void FindTarget_SUM()
    {
        FindOtherSizes();
        // Saving only after a non-sum state keeps switches between SumDock and SumFloat from
        // overwriting the float geometry.
        if (GO_TableOrder.laststt != Stt.SumDock && GO_TableOrder.laststt != Stt.SumFloat) {
            MT.VecCopy(Pos, out posFloat);
            MT.VecCopy(Size, out sizeFloat);
        }
        Size.x = 500;
        twAlpha.from = dimAlpha = 0.6f;
        if (GO_TableOrder.stt == Stt.SumDock) {
            padBG.spriteName = "PAD_Shadow_Large";
            padBG.bottomType = UIBasicSprite.AdvancedType.Sliced;
            // The docked sum panel is 500 wide, centred 250 left of the right edge, and full
            // height.
            Pos.x = MGUI.whl.width * 0.5f - 250;
            Pos.y = 0;
            Size.y = 890;
        }
        else if (GO_TableOrder.stt == Stt.SumFloat) {
            padBG.spriteName = "PAD_Bill";
            padBG.bottomType = UIBasicSprite.AdvancedType.Tiled;
            // Screens up to 660 wide centre the bill; otherwise x is clamped so the 500-wide
            // panel's half-width of 250 stays on screen.
            if (MGUI.whl.width <= 660)
                Pos.x = 0;
            else if (Pos.x - 250 < MGUI.whl.width * -0.5f)
                Pos.x = MGUI.whl.width * -0.5f + 250;
            else if (Pos.x + 250 > MGUI.whl.width * 0.5f)
                Pos.x = MGUI.whl.width * 0.5f - 250;
            Size.y = sizeOtherTop + sizeOtherBot + (StaticGraphicalObject<GO_TableOrder>.s.layoutL.Padding) * 2;
            Size.y += (StaticGraphicalObject<GO_TableOrder>.s.layoutL.NeededCellCount + 0.5f) * (72 + StaticGraphicalObject<GO_TableOrder>.s.layoutL.Padding);
            Size.y += StaticGraphicalObject<GO_TableOrder>.s.layoutL.Padding;
            // Fees add (count + 3) rows of 39 each, so two fees add 195.
            Size.y += Adapter_TableOrder.order != null && Adapter_TableOrder.order.Fees != null && Adapter_TableOrder.order.Fees.Length > 0 ?
                      (Adapter_TableOrder.order.Fees.Length + 3) * 39 : 0;
            Size.y = Size.y < MGUI.whl.height ? Size.y : 890;
            // A panel taller than three quarters of the screen is centred. Otherwise it returns to
            // the saved float y when its bottom stays 20 above the screen bottom, and failing that
            // it sits 20 above the bottom.
            if (Size.y > MGUI.whl.height * 0.75f) Pos.y = 0;
            else if (Pos.y - Size.y * 0.5f - 20 > MGUI.whl.height * -0.5f)
                Pos.y = posFloat.y;
            else if (Pos.y - Size.y * 0.5f < MGUI.whl.height * -0.5f)
                Pos.y = MGUI.whl.height * -0.5f + Size.y * 0.5f + 20;
            // A second clamp keeps the centre 270 from either edge, and screens narrower than 540
            // centre the panel.
            if (MGUI.whl.width < 540)
                Pos.x = 0;
            else if (Pos.x + 270 > MGUI.whl.width * 0.5f)
                Pos.x = MGUI.whl.width * 0.5f - 270;
            else if (Pos.x - 270 < MGUI.whl.width * -0.5f)
                Pos.x = MGUI.whl.width * -0.5f + 270;
        }
    }
    
    public void ApplyTarget()
    {
        // Rounding keeps the tween targets on whole-unit positions and sizes.
        Pos.x = Mathf.RoundToInt(Pos.x);
        Pos.y = Mathf.RoundToInt(Pos.y);
        Size.x = Mathf.RoundToInt(Size.x);
        Size.y = Mathf.RoundToInt(Size.y);
        // For example, a height of 579 with a header of 100 and a footer of 80 leaves 379 for
        // content.
        contentSizeY = Size.y - sizeOtherTop - sizeOtherBot - 20;
        twPos.to.x = Pos.x;
        twPos.to.y = Pos.y;
        twAlpha.to = dimAlpha;
        twW.to = Mathf.RoundToInt(Size.x);
        // A full-height panel tweens to 999 rather than 890.
        twH.to = Size.y >= 890 ? 999 : Mathf.RoundToInt(Size.y);
        // The header and footer groups are pinned to the panel's top and bottom edges.
        MT.VecPos2(GrOtherObjTop.transform, Pos.x, Pos.y + Size.y * 0.5f);
        MT.VecPos2(GrOtherObjBot.transform, Pos.x, Pos.y + Size.y * -0.5f);
    }
    
    public void FindOtherSizes()
    {
        // h3 is the header label height plus 60 and is used to offset the action buttons; it stays
        // 0 when there is no adapter.
        float h1 = 0, h2 = 0, h3 = 0;
        if (StaticGraphicalObject<GO_TableOrder>.s.adapter != null) {
            if (StaticGraphicalObject<GO_TableOrder>.s.adapter.IsOnline) {
                StaticGraphicalObject<GO_TableOrder>.s.layoutL.lbTitle.gameObject.SetActive(false);
                StaticGraphicalObject<GO_TableOrder>.s.layoutL.lbDetail.gameObject.SetActive(false);
                StaticGraphicalObject<GO_TableOrder>.s.layoutL.lbOLTitle.gameObject.SetActive(true);
                StaticGraphicalObject<GO_TableOrder>.s.layoutL.lbOLDetail.gameObject.SetActive(true);
                StaticGraphicalObject<GO_TableOrder>.s.layoutL.lbOLTitle.text = StaticGraphicalObject<GO_TableOrder>.s.adapter.OLTitle;
                StaticGraphicalObject<GO_TableOrder>.s.layoutL.lbOLDetail.text = StaticGraphicalObject<GO_TableOrder>.s.adapter.OLDetail;
                h1 = NGUIMath.CalculateRelativeWidgetBounds(StaticGraphicalObject<GO_TableOrder>.s.layoutL.lbOLTitle.transform, true).size.y;
                h2 = NGUIMath.CalculateRelativeWidgetBounds(StaticGraphicalObject<GO_TableOrder>.s.layoutL.lbOLDetail.transform, true).size.y;
                // Online orders stack their two labels, so both heights add; other orders use the
                // taller label.
                h3 = h1 + h2 + 60;
            } else {
                StaticGraphicalObject<GO_TableOrder>.s.layoutL.lbTitle.gameObject.SetActive(true);
                StaticGraphicalObject<GO_TableOrder>.s.layoutL.lbDetail.gameObject.SetActive(true);
                StaticGraphicalObject<GO_TableOrder>.s.layoutL.lbOLTitle.gameObject.SetActive(false);
                StaticGraphicalObject<GO_TableOrder>.s.layoutL.lbOLDetail.gameObject.SetActive(false);
                StaticGraphicalObject<GO_TableOrder>.s.layoutL.lbTitle.text = StaticGraphicalObject<GO_TableOrder>.s.adapter.Title;
                StaticGraphicalObject<GO_TableOrder>.s.layoutL.lbDetail.text = StaticGraphicalObject<GO_TableOrder>.s.adapter.Detail;
                h1 = NGUIMath.CalculateRelativeWidgetBounds(StaticGraphicalObject<GO_TableOrder>.s.layoutL.lbTitle.transform, true).size.y;
                h2 = NGUIMath.CalculateRelativeWidgetBounds(StaticGraphicalObject<GO_TableOrder>.s.layoutL.lbDetail.transform, true).size.y;
                h3 = (h1 > h2 ? h1 : h2) + 60;
            }
        } else {
            StaticGraphicalObject<GO_TableOrder>.s.layoutL.lbOLDetail.text = StaticGraphicalObject<GO_TableOrder>.s.layoutL.lbOLTitle.text =
                StaticGraphicalObject<GO_TableOrder>.s.layoutL.lbDetail.text = StaticGraphicalObject<GO_TableOrder>.s.layoutL.lbTitle.text = string.Empty;
        }
        if (MGUI.UIState == GUIState.ViewOrder) {
            // Button visibility follows the online flags. Sum shows when offline or delivering,
            // confirm when waiting and not accepted, deliver when online but neither delivering
            // nor waiting, and cancel-only when waiting and accepted.
            buttShowSum.SetActive(!StaticGraphicalObject<GO_TableOrder>.s.adapter.IsOnline || StaticGraphicalObject<GO_TableOrder>.s.adapter.IsDelivering);
            buttOnlineConfirm.SetActive(StaticGraphicalObject<GO_TableOrder>.s.adapter.IsWaiting && !StaticGraphicalObject<GO_TableOrder>.s.adapter.IsAccepted);
            buttOnlineDeliver.SetActive(StaticGraphicalObject<GO_TableOrder>.s.adapter.IsOnline && !StaticGraphicalObject<GO_TableOrder>.s.adapter.IsDelivering && !StaticGraphicalObject<GO_TableOrder>.s.adapter.IsWaiting);
            buttCancelOnly.SetActive(StaticGraphicalObject<GO_TableOrder>.s.adapter.IsWaiting && StaticGraphicalObject<GO_TableOrder>.s.adapter.IsAccepted);

            MT.VecPos(buttShowSum.transform, 2, h3 * -1);
            MT.VecPos(buttOnlineConfirm.transform, 2, h3 * -1);
            MT.VecPos(buttOnlineDeliver.transform, 2, h3 * -1);
            MT.VecPos(buttCancelOnly.transform, 2, h3 * -1);
        }
        else if (MGUI.UIState == GUIState.ViewOrderSum) {
            MT.VecPos(StaticGraphicalObject<GO_TableOrder>.s.layoutL.buttEditOrder.transform, 2, h3 * -1);
            
        }
        GrTransObj.SetActive(true);
        // The groups are switched on only for measuring, since the bounds ignore inactive widgets;
        // their previous active states are restored afterwards.
        bool o1 = GrOtherObjTop.activeSelf, o2 = GrOtherObjBot.activeSelf;
        GrOtherObjTop.SetActive(true);
        GrOtherObjBot.SetActive(true);
        if (MGUI.UIState == GUIState.ViewOrder) {
            // On the trash table the list header is hidden, and the footer list, the
            // delete-cancelled button and the save button appear only with the ManageTableMap
            // permission.
            if (Adapter_TableOrder.table.ID == MGUI.TrashTableID) {
                grOtherTopList.SetActive(false);
                grOtherBotList.SetActive(Business.Staff.Current.IsAny(Data.StaffPermissions.ManageTableMap));
                buttDeleteCancelledOrder.SetActive(grOtherBotList.activeSelf);
                StaticGraphicalObject<GO_TableOrder>.s.layoutL.buttSaveOrder.SetActive(Business.Staff.Current.IsAny(Data.StaffPermissions.ManageTableMap));
            } else {
                grOtherTopList.SetActive(true);
                grOtherBotList.SetActive(true);
                buttDeleteCancelledOrder.SetActive(false);
                StaticGraphicalObject<GO_TableOrder>.s.layoutL.buttSaveOrder.SetActive(true);
            }
            grOtherTopSum.SetActive(false);
            grOtherBotSum.SetActive(false);
            StaticGraphicalObject<GO_TableOrder>.s.layoutL.buttOpenMenu.SetActive(Adapter_TableOrder.table.ID != MGUI.TrashTableID);
            sizeOtherTop = NGUIMath.CalculateRelativeWidgetBounds(GrOtherObjTop.transform, false).size.y - 18;
            sizeOtherBot = NGUIMath.CalculateRelativeWidgetBounds(GrOtherObjBot.transform, false).size.y - 18;
        } else if (MGUI.UIState == GUIState.ViewOrderSum) {
            grOtherTopList.SetActive(false);
            StaticGraphicalObject<GO_TableOrder>.s.trans.grOtherBotList.SetActive(false);
            buttDeleteCancelledOrder.SetActive(false);
            grOtherTopSum.SetActive(true);
            StaticGraphicalObject<GO_TableOrder>.s.trans.grOtherBotSum.SetActive(true);
            sizeOtherTop = NGUIMath.CalculateRelativeWidgetBounds(GrOtherObjTop.transform, false).size.y - 20;
            sizeOtherBot = NGUIMath.CalculateRelativeWidgetBounds(GrOtherObjBot.transform, false).size.y - 13;
        }
        GrOtherObjTop.SetActive(o1);
        GrOtherObjBot.SetActive(o2);
        StaticGraphicalObject<GO_TableOrder>.s.layoutL.buttOpenMenu.SetActive(false);
    }
    
    /// <summary>
    /// Starts the move toward the computed target from wherever the tweens currently are, hiding
    /// the header and, unless flagged otherwise, the footer and content. It resets both one-shot
    /// flags and sets GO_TableOrder to Showing before StartShowing.
    /// </summary>
    public void StartOtherMovement()
    {
        ApplyTarget();
        twW.SetStartToCurrentValue();
        twH.SetStartToCurrentValue();
        twPos.SetStartToCurrentValue();
        GrOtherObjBot.SetActive(dontDisableBot);
        dontDisableBot = false;
        GrOtherObjTop.SetActive(false);
        if (expanding) {
            expanding = false;
        } else {
            StaticGraphicalObject<GO_TableOrder>.ContentGr.SetActive(false);
        }
        StaticGraphicalObject<GO_TableOrder>.s.layoutL.DontSpawnNewCells = true;
        StaticGraphicalObject<GO_TableOrder>.vState = ViewState.Showing;
        StartShowing();
    }
}
