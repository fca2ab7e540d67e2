/*
 * Drives the table order panel: it shows an order's items in cells, takes added items, saves edits
 * and runs checkout and online order actions. Item and order edits are sent to the data layer as a
 * batch of calls, some synchronous and some asynchronous. Each outcome is stored in a succeed_*
 * field, and saveProgress counts the calls still pending. LateUpdate polls that counter to show
 * the result toasts, move on to the sum view or go back, and also enforces an idle timeout. Save,
 * sum view and checkout first check that the order has not changed since it was bound, and they
 * need the current table to be locked by this client.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using POS.Business;
using RMS.Data;
using POS.Data;

/// <summary>
/// Holds one panel whose static members (stt, hasMenu, changed, locked, TimeToBackToTableView) are
/// shared with every caller and reached through s. Adapter, layout and transition helpers are wired
/// back to this object in OnInit.
/// </summary>
public class GO_TableOrder : StaticGraphicalObject<GO_TableOrder>
{
    public GO_OrderUnLock go_OrderUnLock;
    public GO_CheckOut go_CheckOut;
    public GO_EditorOrder    go_EditorOrder;

    #region Stt * laststt
    /// <summary>
    /// Backing field for stt; read it through the property so laststt stays in step.
    /// </summary>
    static Stt pst;
    internal static Stt laststt;
    /// <summary>
    /// Each assignment moves the old value into laststt, even when the value is the same. Assigning
    /// stt to itself therefore makes laststt equal the current state.
    /// </summary>
    public static Stt stt
    {
        get { return pst; }
        set
        {
            laststt = pst;
            pst = value;
        }
    }
    #endregion

    #region Main & Related    (Adapter, Layout, Trans)
    //References
    public ViewTable viewTable;
    public ViewMenu viewMenu;
    public GameObject loadingIndicator;

    //Info for pass info to cell
    public Adapter_TableOrder adapter;
    public Layout_TableOrder layoutL;

    //Window Animation
    public Trans_TableOrder trans;
    public Trans_MenuItemFly transMenuItem;//Visual fly thing
    #endregion

    public GO_MenuGroups go_MenuGroups;

    public GameObject buttBack;
    #region Init
    
    /// <summary>
    /// Links the adapter, layout and both transitions to this object, starts the menu item fly
    /// transition, then hides the panel fully until OnShow runs.
    /// </summary>
    protected override void OnInit()
    {
        Adapter = adapter;
        adapter.GO = adapter.go = this;

        base.Layout = layoutL;
        layoutL.GO = layoutL.go = this;

        base.Trans = trans;
        trans.GO = trans.go = this;

        transMenuItem.GO = transMenuItem.go = this;
        transMenuItem.InitTrans();

        // Starts invisible with the transition and content groups off, so nothing shows before the
        // first transition.
        Rect.alpha = 0;
        Trans.GrTransObj.SetActive(false);
        ContentGr.SetActive(false);
    }
    #endregion

    /// <summary>
    /// Sets the UI state to ViewOrder, binds the order data and finds the transition target. Alpha
    /// stays 0 here; OnTurnVisible later sets it to 1.
    /// </summary>
    protected override void OnShow()
    {
        MGUI.UIState = GUIState.ViewOrder;

        layoutL.iconArrow.SetActive(false);

        ContentGr.SetActive(true);

        adapter.BindData();
        Trans.FindTargetTransform();

        Rect.alpha = 0f;
    }

    /// <summary>
    /// Clears all per-order flags, returns to the Float state and stops the idle timer. It then
    /// unlocks and forgets the current table so a later session starts clean, and resets the order
    /// editor.
    /// </summary>
    protected override void OnReSet()
    {
        hasMenu = changed = checkedOutToTable = savingToShowSum = false;

        stt = Stt.Float;
        TimeToBackToTableView = 0;
        
        // Unlock is asynchronous, so Table.Current is cleared without waiting for the unlock to
        // finish.
        if (Table.Current != null)
        {
            Table.UnlockASync(Table.Current);
            Table.Current = null;
        }

        GO_EditorOrder.ReSet();
    }
    /// <summary>
    /// Runs when a transition ends. Once hidden, it turns off the panel's groups and shows the
    /// table view again. Once shown, it brings up the menu and, on wide screens, the menu groups if
    /// they are not already shown.
    /// </summary>
    protected override void OnDoneWaitTransition()
    {
        if (vState == ViewState.Hidden)
        {
            Trans.GrTransObj.SetActive(false);

            ContentGr.SetActive(false);
            ViewTable.Show();
            buttBack.SetActive(false);
            viewTable.loadingIndicator.SetActive(false);
        }
        else if (vState == ViewState.Shown)
        {
            // The vState check avoids showing the menu again when it is already visible.
            if (hasMenu && ViewMenu.vState != ViewState.Shown)
                ViewMenu.Show();

            if (MGUI.WideScreen && hasMenu
                && MGUI.ShowMenuGroupsWithMenu && GO_MenuGroups.vState != ViewState.Shown)
                go_MenuGroups.ResetAndShow();

            viewTable.loadingIndicator.SetActive(false);
            loadingIndicator.SetActive(false);
        }
    }
    protected override void OnTurnVisible()
    {
        Rect.alpha = 1;
        loadingIndicator.SetActive(false);
    }

    #region Modify Behaving
    /// <summary>
    /// Switches to the table, menu and order layout once. The UI state stack becomes ViewT, ViewM,
    /// ViewOrder, hasMenu is set, and the table view hides. Later calls return at once while
    /// hasMenu stays true.
    /// </summary>
    public void MakeMenuVisible()
    {
        if (hasMenu) return;
        viewTable.loadingIndicator.SetActive(true);

        // The state list is shared through MGUI, so it is rebuilt under its lock.
        lock(MGUI._UIStatesList)
        {
            MGUI._UIStatesList.Clear();
            MGUI._UIStatesList.Add(GUIState.ViewT);
            MGUI._UIStatesList.Add(GUIState.ViewM);
            MGUI._UIStatesList.Add(GUIState.ViewOrder);
        }

        hasMenu = true;
        ViewTable.Hide();
    }

    /// <summary>
    /// When set, DoTryToHide skips the reveal-menu branch and hides the panel completely.
    /// </summary>
    public static Boolean TrashTable = false;

    /// <summary>
    /// Static entry point that routes to the shared instance s.
    /// </summary>
    public static void TryToHide()
    {
        s.DoTryToHide();
    }

    /// <summary>
    /// Either folds the panel aside so the menu stays visible, or hides it completely and returns
    /// to the table view only.
    /// </summary>
    public void DoTryToHide()
    {
        // The panel only folds aside when a menu is open, no checkout happened, no back-to-table
        // is in progress, no trash request is set and the state is not Mini. Dock only counts on
        // narrow screens. For example, Dock on a wide screen falls through to the full hide.
        if (hasMenu && !checkedOutToTable && !MGUI.BackUntilTable
            && (stt != Stt.Dock || (stt == Stt.Dock && !MGUI.WideScreen))
            && stt != Stt.Mini && !TrashTable)
        {
            UnFocusRevealMenu();
            return;
        }

        // Makes the hide tween start from the hidden position and size, with alpha starting at 0
        // further down.
        MT.VecCopy(trans.posHid, out trans.twPos.from);
        trans.twW.from = Mathf.RoundToInt(trans.sizeHid.x);
        trans.twH.from = Mathf.RoundToInt(trans.sizeHid.y);

        trans.padBG.spriteName = "PAD-Round_Shadow";
        trans.padBG.bottomType = UIBasicSprite.AdvancedType.Sliced;

        ViewTable.s.loadingIndicator.SetActive(true);
        // Leaves only the table state on the UI stack before the menu, the menu groups and this
        // panel hide.
        lock (MGUI._UIStatesList)
        {
            MGUI._UIStatesList.Clear();
            MGUI._UIStatesList.Add(GUIState.ViewT);
        }
        ViewMenu.Hide();

        trans.twAlpha.from = 0;
        go_MenuGroups.ResetAndHide();
        Hide();
    }

    /// <summary>
    /// Opens the menu layout if needed, then moves the panel to the dock target on wide screens or
    /// to the minimized target otherwise.
    /// </summary>
    public void UnFocusRevealMenu()
    {
        if (!hasMenu)
            MakeMenuVisible();

        if (MGUI.WideScreen)
            trans.FindTarget_DOCK();
        else
            trans.FindTarget_MINIMIZED();
        trans.StartOtherMovement();
    }

    /// <summary>
    /// Only acts from the Mini state, where it moves the panel back to the dock target.
    /// </summary>
    public void UnMinimized()
    {
        if (stt != Stt.Mini)
            return;

        trans.FindTarget_DOCK();
        trans.StartOtherMovement();
    }

    /// <summary>
    /// Sets savingToShowSum before saving, so that LateUpdate opens the order sum after a
    /// successful save instead of going back.
    /// </summary>
    internal void SaveToShowSum()
    {
        savingToShowSum = true;
        SaveOrderItems();
    }

    #endregion Modify Behaving

    #region Controling

    /// <summary>
    /// Tries a synchronous lock of the current table. If that fails, it restores the hidden groups
    /// and the loading state, and prompts that another client holds the table.
    /// </summary>
    public bool CanLockTable()
    {
        if (Table.Lock(Table.Current) == false)
        {
            Rect.alpha = 1;
            trans.grOtherBotList.SetActive(true);
            trans.grOtherTopList.SetActive(true);
            trans.GrOtherObjTop.SetActive(true);
            trans.GrOtherObjBot.SetActive(true);
            loadingIndicator.SetActive(false);
            MGUI.Prompt(Localization.Get("CantDo"), Localization.Get("str-TableLockedByOther"));
            return false;
        }
        return true;
    }

    /// <summary>
    /// Hides the panel and shows loading, then starts the save 0.2 s later. The IsInvoking check
    /// keeps repeated taps from queuing a second save.
    /// </summary>
    public void SaveOrderItems()
    {
        if (!IsInvoking("StartSavingOrderItems"))
        {
            Rect.alpha = 0;
            loadingIndicator.SetActive(true);
            trans.GrOtherObjTop.SetActive(false);
            trans.GrOtherObjBot.SetActive(false);
            Invoke("StartSavingOrderItems", 0.2f);
        }
    }
    /// <summary>
    /// Stops if there is no current table or the order changed since it was bound. In that case
    /// CheckOrderHasChangedSince has already restored the UI and prompted for a refresh.
    /// </summary>
    internal void StartSavingOrderItems()
    {
        if (Table.Current == null)
        {
            Debug.LogError("CurTable==null");
            return;
        }
        if (CheckOrderHasChangedSince())
            return;
        DoSaveOrderItems();
    }
    /// <summary>
    /// Compares each cell's wanted quantity, fee, discount and note with its saved items and sends
    /// only the differences. Outcomes land in succeed_A/D/F/N, and LateUpdate reports them.
    /// </summary>
    public void DoSaveOrderItems()
    {
        if (!CanLockTable())
            return;

        // saveProgress -1 means idle, so a second save is ignored while one is in flight or
        // waiting for LateUpdate.
        if (saveProgress != -1)
            return;

        var Ais = new List<OrderingItem>();
        var Dis = new List<OrderedItem>();
        var Fis = new List<OrderedItemUpdateData>();
        var Nis = new List<OrderedItemUpdateData>();
        // For each cell, Quan is the wanted count and bs the saved count. For example, Quan 3 and
        // bs 5 give min 3 and max 5: entries 3 and 4 are cancelled and 0 to 2 get any fee or note
        // update. Quan 4 and bs 2 instead create two new items.
        for (int i = 0; i < Adapter_TableOrder.curChildAdapters.Count; i++)
        {
            Adapter_TableOrdersCell aCell = Adapter_TableOrder.curChildAdapters[i];
            int bs = aCell.orderedItems.Count;
            // smaller = normal item
            // larger = cancel
            // equal = price/note updated

            int min = Math.Min(aCell.Quan, bs);
            int max = Math.Max(aCell.Quan, bs);
            // Fee and discount are compared as text, so null and empty forms compare as equal
            // strings. A cell with no saved items counts as different, but with bs 0 the update
            // loop below does not run.
            var isDifFee = bs < 1 || aCell.orderedItems[0].ExtraFee+"" != aCell.Fee+"" || aCell.orderedItems[0].Discount+"" != aCell.Disc+"";
            var isDifNote = bs < 1 || aCell.NoteText != aCell.orderedItems[0].NoteText;

            // Fee and note changes only go to items that are kept, the first min entries.
            for (int j = 0; j < min; j++)
            {
                if (isDifFee)
                    Fis.Add(new OrderedItemUpdateData(aCell.orderedItems[j], aCell.Fee, aCell.Disc));
                if (isDifNote)
                    Nis.Add(new OrderedItemUpdateData(aCell.orderedItems[j], aCell.NoteText));
            }

            // The extra range from min to max is either cancelled (when fewer are wanted) or
            // created as new ordering items (when more are wanted).
            for (int j = min; j < max; j++)
            {
                if (aCell.Quan < bs)
                    Dis.Add(aCell.orderedItems[j]);
                else
                {
                    var ai = OrderingItem.Create(aCell.MIID, aCell.Fee, aCell.Disc, aCell.Scale,
                        MT.LinesToComas(aCell.NoteText));
                    Ais.Add(ai);
                }
            }
        }

        // Each flag is 1 when there is work to do and 0 when there is none. Callbacks later
        // overwrite it with 1 or -1.
        succeed_A = Ais.Count > 0 ? 1 : 0;
        succeed_D = Dis.Count > 0 ? 1 : 0;
        succeed_F = Fis.Count > 0 ? 1 : 0;
        succeed_N = Nis.Count > 0 ? 1 : 0;

        // Only the three asynchronous calls are counted as pending. AddItems is synchronous, so
        // its result is set directly below.
        saveProgress = succeed_D + succeed_F + succeed_N;

        // AddItems returns before the asynchronous calls start, and its result sets succeed_A to 1
        // or -1.
        if (succeed_A > 0)
            succeed_A = Table.Current.AddItems(Ais.ToArray()) ? 1 : -1;

        if (succeed_D > 0)
            OrderedItem.CancelASync(CancelItemsCB, null, Dis.ToArray());

        if (succeed_F > 0)
            OrderedItem.UpdateFeeASync(UpdateFeeCB, null, Fis.ToArray());
        if (succeed_N > 0)
            OrderedItem.UpdateNoteASync(Nis.ToArray(), UpdateNoteCB, null);
    }

    /// <summary>
    /// Each callback records its outcome and lowers the pending count. When the count reaches 0,
    /// LateUpdate handles the result on the next frame.
    /// </summary>
    private void CancelItemsCB(bool result, object state)
    {
        succeed_D = (result ? 1 : -1);
        saveProgress--;
    }
    private void UpdateFeeCB(bool result, object state)
    {
        succeed_F = (result ? 1 : -1);
        saveProgress--;
    }
    private void UpdateNoteCB(bool result, object state)
    {
        succeed_N = (result ? 1 : -1);
        saveProgress--;
    }

    /// <summary>
    /// Same delayed start as SaveOrderItems, but for order-level fee, discount and note edits. It
    /// hides the list groups instead of the top and bottom groups.
    /// </summary>
    public void SaveOrderEdit()
    {
        if (!IsInvoking("StartSavingOrderEdit"))
        {
            Rect.alpha = 0;
            loadingIndicator.SetActive(true);
            trans.grOtherBotList.SetActive(false);
            trans.grOtherTopList.SetActive(false);
            Invoke("StartSavingOrderEdit", 0.2f);
        }
    }
    internal void StartSavingOrderEdit()
    {
        if (Table.Current == null)
        {
            Debug.LogError("CurTable==null");
            return;
        }
        if (CheckOrderHasChangedSince())
            return;
        DoSaveOrderEdit();
    }
    /// <summary>
    /// Sends the order editor's buffered fee, discount and note when they differ, using the same
    /// saveProgress counter and LateUpdate reporting as item saves.
    /// </summary>
    public void DoSaveOrderEdit()
    {
        if (!CanLockTable())
            return;

        if (saveProgress != -1)
            return;

        // Falls back to the table's order when no current order is set.
        if (MGUI.CurOrder == null)
            MGUI.CurOrder = Table.Current.Order;

        // Any non-null buffered fee or discount counts as a change. The note only counts when it
        // differs from the stored note.
        succeed_FO = (MGUI.CurOrder != null && (go_EditorOrder.adapter.bufFee != null || go_EditorOrder.adapter.bufDisc != null)) ? 1 : 0;
        succeed_NO = (MGUI.CurOrder != null && MGUI.CurOrder.NoteText != go_EditorOrder.adapter.bufNote) ? 1 : 0;

        // Both order calls are asynchronous, so both are counted as pending.
        saveProgress = succeed_FO + succeed_NO;

        if (succeed_FO > 0)
            MGUI.CurOrder.UpdateASync(go_EditorOrder.adapter.bufFee, go_EditorOrder.adapter.bufDisc, UpdateOrderFeeCB, null);
        if (succeed_NO > 0)
            MGUI.CurOrder.UpdateASync(go_EditorOrder.adapter.bufNote, UpdateOrderNoteCB, null);
    }

    private void UpdateOrderFeeCB(bool result, object state)
    {
        succeed_FO = (result ? 1 : -1);
        saveProgress--;
    }
    private void UpdateOrderNoteCB(bool result, object state)
    {
        succeed_NO = (result ? 1 : -1);
        saveProgress--;
    }
    #endregion


    #region Update

    /// <summary>
    /// Pushes the idle deadline 30 s past the current real time.
    /// </summary>
    public static void ExtendTimeToBackToTableView()
    {
        TimeToBackToTableView = RealTime.time + TimeToBackToTableViewInterval;
    }
    public static float TimeToBackToTableView = 0f;
    public const float TimeToBackToTableViewInterval = 30f;
    /// <summary>
    /// Handles the idle timeout first, then reports a finished save once saveProgress reaches 0.
    /// </summary>
    public void LateUpdate()
    {
        // The timeout only applies while the panel is shown in the order or order sum state and a
        // deadline is set. A deadline of 0 turns it off.
        if (TimeToBackToTableView > 0 && vState == ViewState.Shown)
            if (MGUI.UIState == GUIState.ViewOrder || MGUI.UIState == GUIState.ViewOrderSum)
                if (RealTime.time > TimeToBackToTableView)
                {
                    // A locked order never times out. The deadline keeps moving forward by 30 s
                    // instead.
                    if (locked) { ExtendTimeToBackToTableView(); return; }
                    Debug.Log("unlock from IDLE");
                    TimeToBackToTableView = 0;
                    MGUI.BackUntilTable = true;
                    MGUI.UIGoBack();
                    return;
                }



        // A value of -1 (idle) or anything above 0 (calls pending) skips the rest.
        if (saveProgress != 0)
            return;

        // Success needs no -1 outcome. Categories with nothing to do stay 0 and still count as
        // success.
        bool success =
            succeed_F >= 0 && succeed_N >= 0 &&
            succeed_A >= 0 && succeed_D >= 0 &&
            succeed_FO >= 0 && succeed_NO >= 0;

        if (success)
            MGUI.Toast(ToastType.Overide, 1f, Localization.Get("Tst-SavedOrder"));
        else
        {
            // On failure, each category that ran shows its own saved or failed toast.
            if (succeed_F != 0)
                MGUI.Toast(ToastType.Overide, 1f, Localization.Get(succeed_F > 0 ? "Tst-SavedFee" : "Tst-SaveFeeFailed"));
            if (succeed_N != 0)
                MGUI.Toast(ToastType.Overide, 1f, Localization.Get(succeed_N > 0 ? "Tst-SavedNote" : "Tst-SaveNoteFailed"));
            if (succeed_A != 0)
                MGUI.Toast(ToastType.Overide, 1f, Localization.Get(succeed_A > 0 ? "Tst-SavedNewItems" : "Tst-SaveNewItemsFailed"));
            if (succeed_D != 0)
                MGUI.Toast(ToastType.Overide, 1f, Localization.Get(succeed_D > 0 ? "Tst-DeletedItem" : "Tst-DeleteItemFailed"));
            if (succeed_FO != 0)
                MGUI.Toast(ToastType.Overide, 1f, Localization.Get(succeed_FO > 0 ? "Tst-SavedOrderFee" : "Tst-SaveOrderFeeFailed"));
            if (succeed_NO != 0)
                MGUI.Toast(ToastType.Overide, 1f, Localization.Get(succeed_NO > 0 ? "Tst-SavedOrderNote" : "Tst-SaveOrderNoteFailed"));

            // After a failed order-level save, the editor state is dropped from the UI stack and
            // the panel is marked unchanged.
            var popResult = succeed_FO != 0 || succeed_NO != 0;
            if (popResult)
            {
                changed = false;
                lock (MGUI._UIStatesList) MGUI._UIStatesList.Remove(GUIState.EditorOrder);
            }
        }

        // After a successful save outside the sum and editor states, the panel either rebuilds and
        // opens the sum or goes back to the table.
        if (success && MGUI.UIState != GUIState.ViewOrderSum && MGUI.UIState != GUIState.EditorOrder)
        {
            // Rebinds the list from fresh data, recomputes the total and respawns cells before
            // opening the sum.
            if (savingToShowSum)
            {
                changed = false;
                adapter.ReSet();
                layoutL.ReSet();
                // Restores the order reference when the reset cleared it, taking it from the
                // table's current order.
                if (Adapter_TableOrder.order == null && Table.Current != null && Table.Current.Order != null)
                    Adapter_TableOrder.order = MGUI.CurOrder = Table.Current.Order;
                adapter.alreadyBoundData = false;
                adapter.BindData();
                Adapter_TableOrder.UpdateTotalPrice();
                layoutL.DontSpawnNewCells = false;
                layoutL.CreateCellObjects();
                ViewOrderSum();
            }
            else
            {
                // Clears the current order and the item editor state, then goes back up to the
                // table view.
                MGUI.CurOrder = null;
                lock (MGUI._UIStatesList) MGUI._UIStatesList.Remove(GUIState.EditorItem);
                MGUI.BackUntilTable = true;
                MGUI.UIGoBack();
            }
        }
        else if (success && (MGUI.UIState == GUIState.ViewOrderSum || MGUI.UIState == GUIState.EditorOrder))
        {
            // A save made from the sum or the order editor stays on the sum. It records the
            // order's new LastUpdate so the next change check passes.
            changed = false;
            lock (MGUI._UIStatesList) MGUI._UIStatesList.Remove(GUIState.EditorOrder);
            
            adapter.curOrderLastUpdate = MGUI.CurOrder.LastUpdate;

            // Self-assignment sets laststt to the current state before the sum target is computed.
            stt = stt;
            trans.FindTarget_SUM();
            trans.StartOtherMovement();
        }

        // Returns to idle and restores the groups and visibility hidden when the save started.
        saveProgress = -1;
        trans.GrOtherObjBot.SetActive(true);
        trans.GrOtherObjTop.SetActive(true);
        loadingIndicator.SetActive(false);
        ContentGr.SetActive(true);
        Rect.alpha = 1;
    }

    #endregion

    #region Additional Controling

    public void CheckOutNormal()
    {
        CheckOut(false);
    }

    public void CheckOutPrint()
    {
        CheckOut(true);
    }

    /// <summary>
    /// Returns when MCheck.CanCheckOut does not allow checkout. Otherwise it requests an
    /// asynchronous table lock and waits for it in the coroutine.
    /// </summary>
    private void CheckOut(Boolean print)
    {
        if (!MCheck.CanCheckOut)
            return;

        MGUI.Toast(ToastType.Overide, 1f, Localization.Get("Tst-CheckingOut"));

        TryLockingTable();
        StartCoroutine(IEnumCheckOut(print));
    }

    /// <summary>
    /// Polls up to 99 times at 0.1 s, about 9.9 s, for this client to hold the table lock. It then
    /// checks out the current order.
    /// </summary>
    IEnumerator IEnumCheckOut(Boolean print)
    {
        loadingIndicator.SetActive(true);
        ContentGr.SetActive(false);
        trans.GrOtherObjTop.SetActive(false);
        trans.GrOtherObjBot.SetActive(false);

        for (int i = 0; i < 99; i++)
            if (!Table.Current.IsLockedByCurrentClient)
                yield return new WaitForSeconds(0.1f);
            else
                break;

        if (!Table.Current.IsLockedByCurrentClient)
        {
            ReportCannotLockTable();
        }
        else
        {
            // The price is captured before Checkout, so the checkout view gets the amount from
            // before the order is closed.
            go_CheckOut.adapter.curPrice = MGUI.CurOrder.CheckoutPrice;
            bool success = MGUI.CurOrder.Checkout(print);
            
            // A short pause before the result is shown.
            yield return new WaitForSeconds(0.32f);
            
            // On success, checkedOutToTable makes TryToHide hide the panel completely before the
            // checkout view opens.
            if (success)
            {
                MGUI.Toast(ToastType.Normal, 1f, Localization.Get("Tst-CheckOutDone"));
                checkedOutToTable = true;
                GO_TableOrder.TryToHide();
                GO_CheckOut.Show();
            }
            else
            {
                MGUI.Toast(ToastType.Overide, 2f, Localization.Get("Tst-CheckOutFailed"));
                loadingIndicator.SetActive(false);
                ContentGr.SetActive(true);
                trans.GrOtherObjTop.SetActive(true);
                trans.GrOtherObjBot.SetActive(true);
            }
        }
    }

    #endregion

    /// <summary>
    /// When the table's order ID no longer matches the current order's ID (0 stands in for a
    /// missing one), it goes back to the table view and shows a toast.
    /// </summary>
    public void CheckAfterKicked()
    {
        if (MGUI.CurOrder == null)
            return;// If we already in another view

        var tableOrderID = Table.Current == null || Table.Current.Order == null ? 0 : Table.Current.Order.ID;
        var curOrderID = MGUI.CurOrder == null ? 0 : MGUI.CurOrder.ID;

        if (tableOrderID != curOrderID)
        {
            Debug.LogError("B");
            MGUI.BackUntilTable = true;
            MGUI.UIGoBack();
            MGUI.Toast(ToastType.Normal, 3f, Localization.Get("Tst-OrderWasChanged"));
        }
    }

    #region View other

    /// <summary>
    /// Opens the order sum. It does nothing for an empty list, prompts for a refresh if the order
    /// changed, and asks to save first when there are unsaved edits.
    /// </summary>
    public void ViewOrderSum()
    {
        if (Adapter_TableOrder.curChildAdapters.Count == 0)
            return;

        if (CheckOrderHasChangedSince())
            return;

        // Unsaved edits show a prompt whose only button calls SaveToShowSum, so the sum opens
        // after the save instead.
        if (changed)
        {
            MGUI.Prompt(true, "Lưu Order?", layoutL.lbTopPrice.text.Replace("    [pop]", string.Empty),
                new string[] { "Lưu" }, new MonoBehaviour[] { this }, new string[] { "SaveToShowSum" });
            return;
        }

        // Same lock-then-poll pattern as checkout.
        TryLockingTable();
        StartCoroutine(IEnumViewOrderSum());
    }

    /// <summary>
    /// Waits up to about 9.9 s for the table lock and makes sure there is a current order. It then
    /// switches to ViewOrderSum, restarts the idle timer and moves to the sum target.
    /// </summary>
    IEnumerator IEnumViewOrderSum()
    {
        loadingIndicator.SetActive(true);
        ContentGr.SetActive(false);
        trans.GrOtherObjTop.SetActive(false);
        trans.GrOtherObjBot.SetActive(false);

        for (int i = 0; i < 99; i++)
            if (!Table.Current.IsLockedByCurrentClient)
                yield return new WaitForSeconds(0.1f);
            else
                break;

        if (!Table.Current.IsLockedByCurrentClient)
        {
            ReportCannotLockTable();
            yield break;
        }

        if (MGUI.CurOrder == null && Table.Current != null && Table.Current.Order != null)
            MGUI.CurOrder = Table.Current.Order;

        if (MGUI.CurOrder == null)
        {
            ReportCannotLockTable();
            yield break;
        }


        MGUI.UIState = GUIState.ViewOrderSum;

        ExtendTimeToBackToTableView();

        // Picks the sum variant that matches the current or previous layout. Float or a previous
        // SumFloat gives SumFloat; Dock or a previous SumDock gives SumDock. Any other state is
        // left as is.
        if (stt == Stt.Float || laststt == Stt.SumFloat)
            stt = Stt.SumFloat;
        else if (stt == Stt.Dock || laststt == Stt.SumDock)
            stt = Stt.SumDock;

        trans.FindTarget_SUM();
        trans.StartOtherMovement();
    }

    /// <summary>
    /// Ignored while the order is locked. Otherwise it unlocks the table asynchronously, drops the
    /// sum state and moves the panel to dock or float.
    /// </summary>
    public static void CloseOrderSum()
    {
        if (locked)
            return;

        ExtendTimeToBackToTableView();

        if (Table.Current != null)
            Table.UnlockASync(Table.Current);
        lock (MGUI._UIStatesList) MGUI._UIStatesList.Remove(GUIState.ViewOrderSum);
        
        // Docks when the menu is open or the state before the sum was Dock. Otherwise it floats.
        if (hasMenu || laststt == Stt.Dock)
        {
            stt = Stt.Dock; s.trans.FindTarget_DOCK();
        }
        else
            s.trans.FindTarget_FLOAT(true);

        s.trans.StartOtherMovement();
    }

    #endregion

    #region Other for "Table Order" control   ()

    /// <summary>
    /// Adds one menu item to the order. An existing unsaved cell with the same item, weight 1, no
    /// note, fee or discount just gets its quantity raised. Otherwise a new cell is created at the
    /// top of the list.
    /// </summary>
    public void AddItem(MenuItem gMenuItem, decimal weight, Vector3 posOrg, int sizeOrg, bool delay)
    {
        if (!MCheck.Permission(StaffPermissions.CanOrder))
        {
            return;
        }

        // With delay, the fly animation starts from the tapped item's position and size. The list
        // reveal is then left to AddAdapter or MarkChanged.
        if (delay)
        {
            menuItemPos = posOrg;
            menuItemSize = sizeOrg;
            transMenuItem.FindTargetTransform();
            transMenuItem.StartShowing();
        }

        bool result = true;
        ulong mIID = gMenuItem.ID;
        for (int i = 0; i < layoutL.Cells.Count; i++)
        {
            Adapter_TableOrdersCell adapter = (Adapter_TableOrdersCell)layoutL.Cells[i].Adapter;

            // Only plain, not yet saved cells are merged. Weighted items or cells with a note, fee
            // or discount always get their own cell.
            if (weight == 1m && adapter.MIID == mIID && adapter.orderedItems.Count == 0 && string.IsNullOrEmpty(adapter.NoteText))
                if (adapter.Disc == null || adapter.Disc.IsEmpty)
                    if (adapter.Fee == null || adapter.Fee.IsEmpty)
                    {
                        result = false;
                        adapter.Quan++;
                        GO_TableOrdersCell gOTOC = (GO_TableOrdersCell)layoutL.Cells[i];
                        gOTOC.unSaved = true;
                        gOTOC.layoutC.UpdateText();

                        ToastAddItem(adapter.Quan, adapter.Name, delay);
                        break;
                    }
        }

        // result stays true when no cell was merged.
        if (result)
        {
            changed = true;

            Adapter_TableOrdersCell adapter = new Adapter_TableOrdersCell(gMenuItem);
            adapter.Scale = weight;

            GO_TableOrdersCell gOTOC = NGUITools.AddChild(layoutL.CellParent, layoutL.CellPrefab).GetComponent<GO_TableOrdersCell>();
            gOTOC.Init();
            gOTOC.Adapter = gOTOC.adapter = adapter;
            gOTOC.unSaved = true;

            Adapter_TableOrder.curChildAdapters.Add(adapter);
            // New cells go to index 0 of the layout, while the adapter list gets the new adapter
            // at its end.
            layoutL.Cells.Insert(0, gOTOC);

            ToastAddItem(adapter.Quan, adapter.Name, delay);

            if (!delay)
                MakeNewlyAddedItemVisible();
        }

        MarkChanged(true);
    }

    /// <summary>
    /// Creates a cell for a prepared adapter, registers it like AddItem does, and reveals it after
    /// one transition duration. Several quick calls share one pending reveal.
    /// </summary>
    public GO_TableOrdersCell AddAdapter(Adapter_TableOrdersCell gAdapterTOCell)
    {
        GO_TableOrdersCell gOAdded = NGUITools.AddChild(layoutL.CellParent, layoutL.CellPrefab).GetComponent<GO_TableOrdersCell>();
        gOAdded.Init();
        gOAdded.Adapter = gOAdded.adapter = gAdapterTOCell;
        gOAdded.unSaved = true;

        Adapter_TableOrder.curChildAdapters.Add(gAdapterTOCell);
        layoutL.Cells.Insert(0, gOAdded);

        if (!IsInvoking("MakeNewlyAddedItemVisible"))
            Invoke("MakeNewlyAddedItemVisible", SettingExe_AnimSpeed.TransDuration);

        return gOAdded;
    }
    /// <summary>
    /// From Float, it opens the menu and either grows the panel or, when it is already 890 or
    /// taller, re-runs the finished transition without spawning new cells. From any other state
    /// except Mini it lays out again.
    /// </summary>
    public void MakeNewlyAddedItemVisible()
    {
        if (stt == Stt.Float)
        {
            MakeMenuVisible();
            layoutL.NeededCellCount = Adapter_TableOrder.curChildAdapters.Count;
            if (trans.Size.y < 890f)
            {
                trans.FindTarget_EXPAND();
                trans.StartOtherMovement();
            }
            else
            {
                layoutL.DontSpawnNewCells = true;
                vState = ViewState.Showing;
                DoneWaitTransition();
            }
        }
        else
        {
            layoutL.DontSpawnNewCells = true;
            if (stt != Stt.Mini)
                LayOuting();
        }
    }
    /// <summary>
    /// Shows a quantity and name toast only for animated adds on narrow screens.
    /// </summary>
    void ToastAddItem(int quan, string name, bool delay)
    {
        if (!delay || MGUI.WideScreen)
            return;
        MGUI.Toast(ToastType.Overide, 1f, quan + "x " + name);
    }

    /// <summary>
    /// Sets the changed flag, opens the menu layout and refreshes the list unless the state is
    /// Mini.
    /// </summary>
    internal void MarkChanged(bool gChanged)
    {
        changed = gChanged;
        // While an item is being edited, a single delayed DoneWaitTransition is queued after one
        // transition duration.
        if (MGUI.UIState == GUIState.EditorItem && !IsInvoking("DoneWaitTransition"))
        {
            vState = ViewState.Showing;
            layoutL.DontSpawnNewCells = true;
            Invoke("DoneWaitTransition", SettingExe_AnimSpeed.TransDuration);
        }

        MakeMenuVisible();

        if (stt != Stt.Mini)
            layoutL.UpdateVisual();
    }

    /// <summary>
    /// Asynchronous request. Callers poll IsLockedByCurrentClient to see the result.
    /// </summary>
    void TryLockingTable()
    {
        if (Table.Current != null)
            Table.LockASync(Table.Current);
    }

    /// <summary>
    /// Restores the content groups and prompts that another client holds the table.
    /// </summary>
    void ReportCannotLockTable()
    {
        ContentGr.SetActive(true);
        trans.GrOtherObjTop.SetActive(true);
        trans.GrOtherObjBot.SetActive(true);
        loadingIndicator.SetActive(false);
        MGUI.Prompt(Localization.Get("CantDo"), Localization.Get("str-TableLockedByOther"));
    }

    /// <summary>
    /// Compares the order bound in the panel with the table's current order and returns true, after
    /// restoring the UI and prompting, when they differ. Reasons 1 to 4 cover an order that
    /// appeared or vanished on either side. Reason 5 is a newer LastUpdate than the one bound. It
    /// reads Table.Current without a null check.
    /// </summary>
    bool CheckOrderHasChangedSince()
    {
        int reason = 0;
        if (MGUI.CurOrder == null && Table.Current.Order != null)
            reason = 1;
        else if (MGUI.CurOrder != null && Table.Current.Order == null)
            reason = 2;
        else if (Table.Current.Order != null && !adapter.curOrderLastUpdate.HasValue)
            reason = 3;
        else if (Table.Current.Order == null && adapter.curOrderLastUpdate.HasValue)
            reason = 4;
        else if (MGUI.CurOrder != null && adapter.curOrderLastUpdate.HasValue
            && adapter.curOrderLastUpdate.Value < MGUI.CurOrder.LastUpdate)
            reason = 5;

        if (reason > 0)
        {
            Debug.LogWarning("OrderHasChangedSince " + reason);
            ContentGr.SetActive(true);
            trans.GrOtherObjTop.SetActive(true);
            trans.GrOtherObjBot.SetActive(true);
            loadingIndicator.SetActive(false);
            MGUI.Prompt(false, Localization.Get("str-Warning"), Localization.Get("str-OrderHasChanged"),
                new string[] { "OK" }, new MonoBehaviour[] { this }, new string[] { "ReFreshOrder" });
            return true;
        }
        return false;
    }

    /// <summary>
    /// Called from the changed-order prompt. It rebinds the list from the table's current order and
    /// replays the show transition. It hides as if checked out when the table no longer has an
    /// order.
    /// </summary>
    public void ReFreshOrder()
    {
        refreshing = true;
        changed = false;
        adapter.ReSet();
        layoutL.ReSet();
        if (Adapter_TableOrder.order == null && Table.Current != null && Table.Current.Order != null)
            Adapter_TableOrder.order = MGUI.CurOrder = Table.Current.Order;

        // With no order left, checkedOutToTable makes TryToHide do a full hide.
        if (Table.Current == null || Table.Current.Order == null)
        {
            checkedOutToTable = true;
            TryToHide();
            return;
        }

        adapter.alreadyBoundData = false;
        adapter.BindData();
        Adapter_TableOrder.UpdateTotalPrice();
        layoutL.DontSpawnNewCells = false;
        Trans.FindTargetTransform();
        vState = ViewState.Showing;
        trans.StartShowing();
    }

    #endregion Other for "Table Order" control

    /// <summary>
    /// Save outcomes: 0 means nothing to do, 1 success, -1 failure. F and N are item fee and note,
    /// A is added items, D is cancelled items, FO and NO are order fee and note.
    /// </summary>
    private int succeed_F, succeed_N, succeed_A, succeed_D, succeed_FO, succeed_NO;
    internal Vector3 menuItemPos;
    internal int menuItemSize;
    /// <summary>
    /// Number of asynchronous save calls still pending. -1 means idle.
    /// </summary>
    int saveProgress = -1;
    public bool checkedOutToTable = false;
    public bool savingToShowSum = false;

    public bool refreshing = false;

    /// <summary>
    /// Shared across the whole class. hasMenu means the menu layout is open, and changed means the
    /// list has unsaved edits.
    /// </summary>
    public static bool hasMenu = false;
    public static bool changed = false;


    #region Locking

    /// <summary>
    /// While true, the idle timeout keeps extending and CloseOrderSum does nothing.
    /// </summary>
    public static bool locked = false;
    

    ///// <summary>
    ///// Public this to lock/unlock order to touch/block the move
    ///// </summary>
    public void LockUnLockOrder()
    {
        // A locked order only opens the unlock view here, so unlocking goes through that view.
        // This method can only turn the lock on.
        if (locked)
        {
            GO_OrderUnLock.Show();
            return;
        }

        ExtendTimeToBackToTableView();

        locked = !locked;
        layoutL.UpdateVisual_LockOrder();
    }
    #endregion Locking

    /// <summary>
    /// Opens a phone call to the adapter's olPhone value.
    /// </summary>
    public void CallNumber()
    {
        Application.OpenURL("tel:" + adapter.olPhone);
    }

    public void OnlineAccept()
    {
        MGUI.Toast(ToastType.Overide, 1f, Localization.Get("OnlineAccepting"));
        StartCoroutine(IEnumOnlineAccept());
    }
    /// <summary>
    /// Like the other online actions, it shows loading, waits 0.32 s and makes a synchronous call
    /// on the current order. On success it goes back to the table; on failure it restores the UI.
    /// </summary>
    IEnumerator IEnumOnlineAccept()
    {
        loadingIndicator.SetActive(true);
        ContentGr.SetActive(false);
        trans.GrOtherObjTop.SetActive(false);
        trans.GrOtherObjBot.SetActive(false);

        yield return new WaitForSeconds(0.32f);

        bool success = MGUI.CurOrder.Accept();

        if (success)
        {
            MGUI.Toast(ToastType.Normal, 1f, Localization.Get("OnlineAcceptSuccess"));
            MGUI.BackUntilTable = true;
            MGUI.UIGoBack();
        }
        else
        {
            MGUI.Toast(ToastType.Overide, 2f, Localization.Get("OnlineAcceptFailed"));
            loadingIndicator.SetActive(false);
            ContentGr.SetActive(true);
            trans.GrOtherObjTop.SetActive(true);
            trans.GrOtherObjBot.SetActive(true);
        }
    }
    public void OnlineCancel()
    {
        MGUI.Toast(ToastType.Overide, 1f, Localization.Get("OnlineCanceling"));
        StartCoroutine(IEnumOnlineCancel());
    }
    IEnumerator IEnumOnlineCancel()
    {
        loadingIndicator.SetActive(true);
        ContentGr.SetActive(false);
        trans.GrOtherObjTop.SetActive(false);
        trans.GrOtherObjBot.SetActive(false);

        yield return new WaitForSeconds(0.32f);

        bool success = MGUI.CurOrder.Cancel();

        if (success)
        {
            MGUI.Toast(ToastType.Normal, 1f, Localization.Get("OnlineCancelSuccess"));
            MGUI.BackUntilTable = true;
            MGUI.UIGoBack();
        }
        else
        {
            MGUI.Toast(ToastType.Overide, 2f, Localization.Get("OnlineCancelFailed"));
            loadingIndicator.SetActive(false);
            ContentGr.SetActive(true);
            trans.GrOtherObjTop.SetActive(true);
            trans.GrOtherObjBot.SetActive(true);
        }
    }
    public void OnlineDeliver()
    {
        MGUI.Toast(ToastType.Overide, 1f, Localization.Get("OnlineDelivering"));
        StartCoroutine(IEnumOnlineDeliver());
    }
    IEnumerator IEnumOnlineDeliver()
    {
        loadingIndicator.SetActive(true);
        ContentGr.SetActive(false);
        trans.GrOtherObjTop.SetActive(false);
        trans.GrOtherObjBot.SetActive(false);

        yield return new WaitForSeconds(0.32f);

        bool success = MGUI.CurOrder.Delivery();

        if (success)
        {
            MGUI.Toast(ToastType.Normal, 1f, Localization.Get("OnlineDeliverSuccess"));
            MGUI.BackUntilTable = true;
            MGUI.UIGoBack();
        }
        else
        {
            MGUI.Toast(ToastType.Overide, 2f, Localization.Get("OnlineDeliverFailed"));
            loadingIndicator.SetActive(false);
            ContentGr.SetActive(true);
            trans.GrOtherObjTop.SetActive(true);
            trans.GrOtherObjBot.SetActive(true);
        }
    }
}
