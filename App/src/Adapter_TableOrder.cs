/*
 * Turns the current table and order into the data for the order panel. OnBindData reads the
 * current table and order, fills the header text (parsed customer details for online orders, table
 * name and group otherwise) and builds one cell adapter per row. It keeps the table, order, price
 * and cell list in static fields, which the layout reads. UpdateTotalPrice turns the cells back
 * into update and new-item lists to estimate a checkout price while edits are unsaved. OnReSet
 * clears the bound state so the next OnBindData can rebuild it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using POS;
using POS.Business;
using RMS.Data;

[System.Serializable]
public class Adapter_TableOrder : Adapter
{
    internal GO_TableOrder go;

    /// <summary>
    /// Shared statics read by Layout_TableOrder; OnBindData sets table and order, UpdateTotalPrice
    /// sets curPrice, and OnReSet nulls all three.
    /// </summary>
    public static POS.Business.Table table;
    public static POS.Business.Order order;
    public static Price curPrice;

    public bool IsOnline;
    public bool IsAccepted;
    public bool IsDelivering;
    public bool IsWaiting;

    /// <summary>
    /// Guards OnBindData so repeated binds do nothing until OnReSet clears the flag.
    /// </summary>
    internal bool alreadyBoundData;

    internal string
        Detail = string.Empty,  Title = string.Empty,
        OLDetail = string.Empty,OLTitle = string.Empty,
        olPatron = string.Empty,olPhone = string.Empty,
        olAddress = string.Empty, olTime = string.Empty, olDist = string.Empty;

    internal DateTime? curOrderLastUpdate;

    protected override void OnBindData()
    {
        if (alreadyBoundData)
            return;

        alreadyBoundData = true;

        // Cleared before the table check, so a missing table leaves no cells.
        curChildAdapters.Clear();

        table = POS.Business.Table.Current;
        order = MGUI.CurOrder;

        if (table == null)
            return;

        IsOnline = table.IsOnline;

        GO_TableOrder.TrashTable = (table.ID == MGUI.TrashTableID);

        // Online orders carry customer details in the note text, one per line: patron, phone,
        // address, time and distance; with fewer than five lines the previous values stay.
        if (IsOnline && order != null)
        {
            IsOnline = order.IsOnline;
            IsAccepted = order.IsAccepted;
            IsDelivering = order.IsDelivering;
            IsWaiting = order.IsWaiting;

            string[] _Arr = order.NoteText.Split("\n"[0]);

            if (_Arr.Length >= 5)
            {
                olPatron = _Arr[0];
                olPhone = MT.PhoneNumberSplit(_Arr[1]);
                olAddress = _Arr[2];

                // Joins the first Length-11 characters, a space, and everything from index 11; the
                // fourth line needs at least 11 characters or Substring throws.
                olTime = _Arr[3].Substring(0, _Arr[3].Length - 11) + " " + _Arr[3].Substring(11);
                olDist = _Arr[4];
            }

            // Keeps the first comma part plus parts 1 to Length-3, dropping the last two:
            // "A,B,C,D,E" becomes "A,B,C", and "A,B" becomes "A".
            string[] AddressArr = olAddress.Split(","[0]);

            olAddress = AddressArr.Length > 0 ? AddressArr[0] : string.Empty;
            for (int i = 1; i < AddressArr.Length - 2; i++)
            {
                olAddress += "," + AddressArr[i];
            }

            OLTitle = MT.LbColor(olPhone, MC.JalmezaOrange) + "\n[sup]" + olTime;
            OLDetail = MT.LbColor(olPatron, MC.JalmezaOrange) + "\n" + olAddress;
        }
        else if (!IsOnline && order != null)
        {
            Title = table.ID != MGUI.TrashTableID ? table.DisplayName : Localization.Get("TrashTable") + "\n" ;
            Detail = table.ID != MGUI.TrashTableID ? ( (table.Group != null ? table.Group.Name : string.Empty) + "\n" + order.ID ) : "\n\n";
        }

        // Without an order no cells are built and NeededCellCount is left as it was.
        if (order == null)
            return;

        curOrderLastUpdate = order.LastUpdate;

        if (! GO_TableOrder.TrashTable)
        {
            // Normal tables merge items that share menu item, extra fee, discount and note into
            // one cell. The first such item makes the cell, and each duplicate raises Quan and
            // joins its orderedItems.
            Dictionary<string, Adapter_TableOrdersCell>
                _MIDS = new Dictionary<string, Adapter_TableOrdersCell>();

            OrderedItem[] _orderItems = table.Order.Items;
            for (int i = 0; i < _orderItems.Length; i++)
            {
                OrderedItem _OI = _orderItems[i];

                string miKey =  _OI.MenuItemID + "_" + (string)_OI.ExtraFee + "_" + (string)_OI.Discount + "_" + _OI.NoteText;

                if (_MIDS.ContainsKey(miKey))
                {
                    _MIDS[miKey].Quan ++;
                    _MIDS[miKey].orderedItems.Add(_orderItems[i]);
                }
                else
                {
                    Adapter_TableOrdersCell _NewAdapter = new Adapter_TableOrdersCell(_orderItems[i], false);
                    curChildAdapters.Add(_NewAdapter);
                    _MIDS[miKey] = _NewAdapter;
                }
            }
        }
        else
        {
            // The trash table shows one cell per item, with the newest first.
            OrderedItem[] _orderItems = table.Order.Items;
            for (int i = 0; i < _orderItems.Length; i++)
            {
                curChildAdapters.Add(new Adapter_TableOrdersCell(_orderItems[i], true));
            }
            if (curChildAdapters.Count > 0)
                curChildAdapters.Sort(CompareItemLastUpdate);
        }

        // Tells the list how many cells to spawn; the layout then pairs the cells with
        // curChildAdapters by index.
        StaticGraphicalObject<GO_TableOrder>.s.layoutL.NeededCellCount = curChildAdapters.Count;
    }

    /// <summary>
    /// Sorts in descending order of each cell's first item LastUpdate, so later items come first.
    /// </summary>
    private static int CompareItemLastUpdate(Adapter_TableOrdersCell l, Adapter_TableOrdersCell r)
    {
        if (l.orderedItems[0].LastUpdate > r.orderedItems[0].LastUpdate)
        {
            return -1;
        }
        else if (l.orderedItems[0].LastUpdate < r.orderedItems[0].LastUpdate)
        {
            return 1;
        }
        else
        {
            return 0;
        }
    }

    protected override void OnReSet()
    {
        alreadyBoundData = false;
        IsOnline =
        IsAccepted =
        IsDelivering =
        IsWaiting = false;
        curChildAdapters.Clear();
        table = null;
        order = null;
        curPrice = null;
        curOrderLastUpdate = null;
        Title = 
        Detail =
        OLTitle =
        OLDetail =
        string.Empty;
    }

    /// <summary>
    /// The bound order's cells, shared with the layout and with UpdateTotalPrice.
    /// </summary>
    public static List<Adapter_TableOrdersCell> curChildAdapters = new List<Adapter_TableOrdersCell>();

    /// <summary>
    /// With unsaved changes, estimates the price from the cells. Otherwise it takes the current
    /// order's stored checkout price, and leaves curPrice as it was when there is no order.
    /// </summary>
    public static void UpdateTotalPrice()
    {
        if (GO_TableOrder.changed)
        {
            List<POS.Data.OrderedItemUpdateData> updatedItems = new List<POS.Data.OrderedItemUpdateData>();
            List<OrderingItem> newItems = new List<OrderingItem>();

            for (int i = 0; i < curChildAdapters.Count; i++)
            {
                // The first Quan entries become updates of existing items, using the cell's fee
                // and discount. Indexes past the existing items become new ordering items. A cell
                // with 2 items and Quan 3 gives 2 updates and 1 new item. Items at index Quan or
                // above go in neither list.
                for (int j = 0; j < curChildAdapters[i].Quan; j++)
                {
                    if (j < curChildAdapters[i].orderedItems.Count)
                    {
                        POS.Data.OrderedItemUpdateData _UpdateData =
                            new POS.Data.OrderedItemUpdateData(
                                curChildAdapters[i].orderedItems[j],
                                curChildAdapters[i].Fee,
                                curChildAdapters[i].Disc
                                );
                        updatedItems.Add(_UpdateData);
                    }
                    else
                    {
                        OrderingItem _newOrderingItem =
                            OrderingItem.Create(
                                curChildAdapters[i].MIID,
                                curChildAdapters[i].Fee,
                                curChildAdapters[i].Disc,
                                curChildAdapters[i].Scale,
                                string.Empty);
                        newItems.Add(_newOrderingItem);
                    }
                }
            }

            curPrice = POS.Business.Order.GetEstimatedCheckoutPrice(
                MGUI.CurOrder,
                updatedItems.ToArray(),
                newItems.ToArray());
        }
        else
        {
            if (MGUI.CurOrder != null)
                curPrice = MGUI.CurOrder.CheckoutPrice;
        }
    }
}
