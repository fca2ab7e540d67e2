/*
 * Wraps cached order records and derives item lists, prices, state flags and delivery details from
 * them; it also sends order operations to the server. Three static indexers map each order ID to
 * its ordered item IDs: all items, processing items and served items. `_Initialize` fills these
 * indexers from `OrderedItem.All`, and the cache handlers keep them current afterwards. A
 * lock-guarded dictionary holds per-order session data, seeded at start-up and refreshed on order
 * changes. Operations that change tables lock those tables around an RMS request, and each ASync
 * variant wraps its synchronous counterpart and reports the result to an optional handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Shark.Runtime;
using POS.Net;
using RMS.Data;
using RMS.Runtime;
using POS.Common;
using POS.Data;
using POS.Runtime;

namespace POS.Business
{
    public class Order : BusinessEntity<Order, OrderData>
    {
        /// <summary>
        /// Maps order ID to the IDs of all its ordered items. `IsEmpty`, `IsServed`, `Items` and
        /// `Fees` read this index.
        /// </summary>
        private static POSIndexer _ItemIndexer = new POSIndexer();
        /// <summary>
        /// Maps order ID to the IDs of items flagged Processing but not Served. An item carrying
        /// both flags is kept only in the served index.
        /// </summary>
        private static POSIndexer _ProcessingItemIndexer = new POSIndexer();
        private static POSIndexer _ServedItemIndexer = new POSIndexer();

        /// <summary>
        /// Session data keyed by order ID, holding the note text and last staff ID. Every read and
        /// write of the dictionary locks on the dictionary itself.
        /// </summary>
        private static Dictionary<ulong, OrderSessionData> _SessionData =
            new Dictionary<ulong, OrderSessionData>();

        /// <summary>
        /// Converts an order to the result of `Data.Clone()`. When the entity has no data, the
        /// result is null.
        /// </summary>
        public static implicit operator OrderData(Order data)
        {
            var d = data.Data?.Clone();
            return d == null ? null : d;
        }

        /// <summary>
        /// Has to run before the indexers or session data are used. Nothing else fills them from
        /// existing records; the handlers below only react to later cache changes.
        /// </summary>
        internal static void _Initialize()
        {
            lock (_SessionData)
                foreach (var o in All)
                    _SessionData[o.ID] = new OrderSessionData { LastStaffID = o.LastStaffID, NoteText = o.NoteText };
            // Subscribes only after the session dictionary is seeded, so an Update event for a
            // known order finds its entry.
            CacheEntry<ulong, OrderData>.EntryModified += _Order_EntryModified;
            CacheEntry<ulong, OrderedItemData>.EntryModified += _OrderedItem_EntryModified;
            var is1 = OrderedItem.All;
            foreach (var i in is1)
            {
                _ItemIndexer.Add(i.OrderID, i.ID);
                // Served is tested first, so an item flagged both Served and Processing is indexed
                // only as served.
                if (i.State.HasFlag(OrderedItemStates.Served))
                    _ServedItemIndexer.Add(i.OrderID, i.ID);
                else if (i.State.HasFlag(OrderedItemStates.Processing))
                    _ProcessingItemIndexer.Add(i.OrderID, i.ID);
            }
        }

        /// <summary>
        /// Keeps the three item indexers in step with committed item changes. Entries are removed
        /// by the entry's index and added from the item's data.
        /// </summary>
        private static void _OrderedItem_EntryModified(CacheEntry<ulong, OrderedItemData> entry, CacheEntryActions committed)
        {
            switch (committed)
            {
                case CacheEntryActions.New:
                    var o = entry.Data;
                    if (o == null)
                        break;
                    _ItemIndexer.Add(o.OrderID, o.ID);
                    if (o.State.HasFlag(OrderedItemStates.Served))
                        _ServedItemIndexer.Add(o.OrderID, o.ID);
                    else if (o.State.HasFlag(OrderedItemStates.Processing))
                        _ProcessingItemIndexer.Add(o.OrderID, o.ID);
                    break;
                // On Update, the item is first removed from every index and then re-added by its
                // current flags. A state change therefore moves it between the processing and
                // served indexes instead of leaving a stale entry. If the data is null, the item
                // stays removed.
                case CacheEntryActions.Update:
                    _ItemIndexer.Remove(entry.Index);
                    _ServedItemIndexer.Remove(entry.Index);
                    _ProcessingItemIndexer.Remove(entry.Index);
                    var n = entry.Data;
                    if (n == null)
                        break;
                    if (n.State.HasFlag(OrderedItemStates.Served))
                        _ServedItemIndexer.Add(n.OrderID, n.ID);
                    else if (n.State.HasFlag(OrderedItemStates.Processing))
                        _ProcessingItemIndexer.Add(n.OrderID, n.ID);
                    _ItemIndexer.Add(n.OrderID, n.ID);
                    break;
                case CacheEntryActions.Delete:
                    _ItemIndexer.Remove(entry.Index);
                    _ProcessingItemIndexer.Remove(entry.Index);
                    _ServedItemIndexer.Remove(entry.Index);
                    break;
            }
        }

        /// <summary>
        /// Mirrors order note text and last staff into the session dictionary. Delete and any other
        /// action leave the dictionary unchanged.
        /// </summary>
        private static void _Order_EntryModified(CacheEntry<ulong, OrderData> entry, CacheEntryActions committed)
        {
            OrderSessionData s;
            switch (committed)
            {
                case CacheEntryActions.New:
                    s = new OrderSessionData { NoteText = entry.Data.NoteText, LastStaffID = entry.Data.LastStaffID };
                    lock (_SessionData)
                        _SessionData[entry.Index] = s;
                    break;
                case CacheEntryActions.Update:
                    lock (_SessionData)
                        s = _SessionData[entry.Index];
                    s.NoteText = entry.Data.NoteText;
                    s.LastStaffID = entry.Data.LastStaffID;
                    break;
            }
        }

        /// <summary>
        /// Returns the shared session object itself, or null for an unknown order ID.
        /// </summary>
        public static OrderSessionData GetSessionData(ulong orderID)
        {
            lock (_SessionData)
                return _SessionData.ContainsKey(orderID) ? _SessionData[orderID] : null;
        }

        public override string SearchableForm
        {
            get
            {
                // Formats as the creation date in yyyy-MM-dd form, then the table name, or "N/A"
                // when there is no table, then the order ID, joined with hyphens.
                return CreationTime.ToString("yyyy-MM-dd") + "-" + (Table?.Name ?? "N/A") + "-" + ID.ToString();
            }
        }
        public OrderedItem[] Items
        {
            get
            {
                return OrderedItem.Get(_ItemIndexer.Get(ID));
            }
        }
        public OrderedItem[] ProcessingItems
        {
            get
            {
                return OrderedItem.Get(_ProcessingItemIndexer.Get(ID));
            }
        }
        public OrderedItem[] ServedItems
        {
            get
            {
                return OrderedItem.Get(_ServedItemIndexer.Get(ID));
            }
        }
        public AppliedFee[] Fees
        {
            get
            {
                // Item data is read straight from the cache, and IDs whose record is no longer
                // cached are dropped before the fees are computed.
                var fl = _ItemIndexer.Get(ID)
                    .Select(i => Cache<ulong, OrderedItemData>.Retrive(i))
                    .Where(i => i != null).ToArray();
                return HostHelper.GetOrderFees(Data, fl);
            }
        }
        /// <summary>
        /// Estimates a checkout total for an existing order, or for a new one when order is null.
        /// It covers the items already listed in all plus the items in adding. Item-level and
        /// order-level fees are each split into extra-type (X) and discount-type (D) sets, and
        /// these are combined through the Price and AppliedFee operators.
        /// </summary>
        public static Price GetEstimatedCheckoutPrice(Order order, 
            OrderedItemUpdateData[] all, OrderingItem[] adding)
        {
            AppliedFee x, d;
            CurrencyData currency;
            AppliedFee[] xfs;
            if (order != null)
            {
                // For an existing order, the order-level fees come from the cached record's Fees,
                // and extra fee, discount and currency come from the order.
                x = order.ExtraFee; d = order.Discount;
                currency = order.CheckoutPrice.Currency;
                xfs = Cache<ulong, OrderData>.Retrive(order.ID).Fees;
            }
            else
            {
                // Without an order, there is no order extra fee or discount, the default currency
                // is used, and order-level fees are those applying now under the XTotalFee type.
                x = AppliedFee.Create(0.0M); d = AppliedFee.Create(0.0M);
                currency = Configuration.DefaultCurrency;
                xfs = HostHelper.GetApplyingFeesAt(RMSTime.UtcNow.AddHours(Configuration.TimeZoneOffset), FeeTypes.XTotalFee);
            }
            // Null inputs are treated as empty arrays, so either list may be omitted.
            if (all == null)
                all = new OrderedItemUpdateData[0];
            if (adding == null)
                adding = new OrderingItem[0];
            // "Now" is UTC shifted by the configured time-zone offset in hours. Fees are looked up
            // at that local time.
            var fs = HostHelper.GetApplyingFeesAt(RMSTime.UtcNow.AddHours(Configuration.TimeZoneOffset), FeeTypes.ItemExFee);
            AppliedFee[] afs = new AppliedFee[0];
            AppliedFee[] xxfs = new AppliedFee[0];
            // Only XItemFee and DItemFee are kept from the applying item fees. Other fee types
            // returned here are ignored.
            for (int i = 0; i < fs.Length; i++)
                switch (fs[i].Type)
                {
                    case FeeTypes.XItemFee: xxfs += fs[i]; break;
                    case FeeTypes.DItemFee: afs += fs[i]; break;
                }
            Price n = Price.Create(0.0M, currency);
            // Each added item contributes its scale times the menu price, then the D item fees,
            // then its own extra fee plus discount, then the X item fees.
            for (int i = 0; i < adding.Length; i++)
            {
                var a = MenuItem.Get(adding[i].MenuItemID);
                // An added item whose menu item cannot be found contributes nothing and raises no
                // error.
                if (a == null)
                    continue;
                else
                    n += (adding[i].Scale * a.Price) + afs + (adding[i].ExtraFee + adding[i].Discount) + xxfs;
            }
            // Items already on the order use the fees stored on each item, not the fees applying
            // now. Their base is the item's own scale and price, and the terms are added in the
            // same order as for added items.
            for (int i = 0; i < all.Length; i++)
            {
                if (all[i].Item == null)
                    continue;
                else
                {
                    var is1 = all[i].Item.Fees;
                    AppliedFee[] afs1 = new AppliedFee[0];
                    AppliedFee[] xxfs1 = new AppliedFee[0];
                    if (is1 != null)
                        for (int j = 0; j < is1.Length; j++)
                            switch (is1[j].Type)
                            {
                                case FeeTypes.XItemFee: xxfs1 += is1[j]; break;
                                case FeeTypes.DItemFee: afs1 += is1[j]; break;
                            }
                    n += (all[i].Item.Scale * all[i].Item.Price) + afs1 +
                        (all[i].ExtraFee + all[i].Discount) + xxfs1;
                }
            }
            // The two fee arrays are reset and reused for the order-level split. XFee and DFee are
            // taken from the order-level fee set chosen above.
            xxfs = new AppliedFee[0]; afs = new AppliedFee[0];
            if (xfs != null)
            {
                for (int i = 0; i < xfs.Length; i++)
                    switch (xfs[i].Type)
                    {
                        case FeeTypes.XFee: xxfs += xfs[i]; break;
                        case FeeTypes.DFee: afs += xfs[i]; break;
                    }
            }
            // The final total adds the order-level D fees, then the order's extra fee plus
            // discount, then the order-level X fees.
            return n + afs + (x + d) + xxfs;
        }

        public string NoteText
        {
            get { return Data?.NoteText ?? string.Empty; }
        }

        public AppliedFee ExtraFee
        {
            // Falls back to a new AppliedFee when there is no data or no fee, so callers never
            // receive null.
            get { var f = Data?.ExtraFee ?? new AppliedFee(); return f == null ? new AppliedFee() : f; }
        }
        public AppliedFee Discount
        {
            get { var f = Data?.Discount ?? new AppliedFee(); return f == null ? new AppliedFee() : f; }
        }

        public Price TotalPrice
        {
            // Falls back to zero in the default currency. Otherwise the stored price is combined
            // with the default currency through Price's ^ operator.
            get { var p = Data?.TotalPrice ?? new Price(); return p == null ? Price.Create(0.0M, Configuration.DefaultCurrency) : p ^ Configuration.DefaultCurrency; }
        }
        public Price CheckoutPrice
        {
            get { var p = Data?.CheckoutPrice ?? new Price(); return p == null ? Price.Create(0.0M, Configuration.DefaultCurrency) : p ^ Configuration.DefaultCurrency; }
        }
        public Staff FirstStaff
        {
            get
            {
                // Resolves the staff through `Staff.Get` using `Data.FirstStaffID`. This reads
                // Data directly, unlike the ID property below.
                return Staff.Get(Data.FirstStaffID);
            }
        }
        public Staff LastStaff
        {
            get
            {
                return Staff.Get(Data.LastStaffID);
            }
        }
        public ulong FirstStaffID
        {
            get { return Data?.FirstStaffID ?? 0UL; }
        }
        public ulong LastStaffID
        {
            get { return Data?.LastStaffID ?? 0UL; }
        }
        public OrderStates State
        {
            get { return Data?.State ?? OrderStates.Normal; }
        }

        public bool IsEmpty
        {
            get
            {
                // True when the item index holds no entries for this order.
                return _ItemIndexer.Count(ID) < 1;
            }
        }
        public bool IsServed
        {
            get
            {
                // Compares counts, so an order with no items also reports served (0 == 0). For
                // example, with 3 items of which 2 are served, the result is false.
                return _ServedItemIndexer.Count(ID) == _ItemIndexer.Count(ID);
            }
        }
        public bool IsProcessing
        {
            get
            {
                return _ProcessingItemIndexer.Count(ID) > 0;
            }
        }
        public bool IsOnline
        {
            get { return (State & OrderStates.Online) > 0; }
        }
        public bool IsDelivering
        {
            get { return (State & OrderStates.Delivering) > 0; }
        }
        public bool IsWaiting
        {
            get { return (State & OrderStates.Waiting) > 0; }
        }
        public bool IsAccepted
        {
            // Orders that are not online always count as accepted. Online orders need the Accepted
            // flag.
            get { return (!IsOnline) || (State & OrderStates.Accepted) > 0; }
        }
        public bool IsProcessible
        {
            // Processible means neither Waiting nor Delivering is set. Item states are not
            // considered.
            get { return (!IsWaiting && !IsDelivering); }
        }

        public string DeliveryContactName
        {
            // For online orders, the note text is read as newline-separated fields: 0 is the
            // contact name, 1 the number, 2 the address, 3 the reservation time and 4 the
            // distance. A missing line yields an empty string.
            get { return IsOnline ? NoteText.Split(new[] { "\n" }, StringSplitOptions.None)[0] : string.Empty; }
        }
        public string DeliveryContactNumber
        {
            get { return IsOnline ? NoteText.Split(new[] { "\n" }, StringSplitOptions.None).ElementAtOrDefault(1) ?? string.Empty : string.Empty; }
        }
        public string DeliveryAddress
        {
            get { return IsOnline ? NoteText.Split(new[] { "\n" }, StringSplitOptions.None).ElementAtOrDefault(2) ?? string.Empty : string.Empty; }
        }
        public DateTime ReservationDate
        {
            get
            {
                if (IsOnline)
                {
                    // The fourth note line is split on '/', ' ' and ':' and must give exactly five
                    // numeric parts, in the order day, month, year, hour, minute. If any part
                    // fails to parse, or the part count differs, `CreationTime` is returned
                    // instead. Parts that parse but are out of range make the DateTime constructor
                    // throw ArgumentOutOfRangeException.
                    var s = NoteText.Split(new[] { "\n" }, StringSplitOptions.None).ElementAtOrDefault(3) ?? string.Empty;
                    var ds = s.Split(new[] { "/", " ", ":" }, StringSplitOptions.None);
                    int Y, M, d, h, m;
                    if (ds.Length == 5 &&
                        int.TryParse(ds[2], out Y) && int.TryParse(ds[1], out M) && int.TryParse(ds[0], out d) &&
                        int.TryParse(ds[3], out h) && int.TryParse(ds[4], out m))
                        return new DateTime(Y, M, d, h, m, 0);
                }
                return CreationTime;
            }
        }
        public string[] ReservationDateStrings
        {
            get
            {
                if (!IsOnline)
                    return new[] { "", "" };
                else
                {
                    var s = NoteText.Split(new[] { "\n" }, StringSplitOptions.None).ElementAtOrDefault(3) ?? string.Empty;
                    var ds = s.Split(new[] { "/", " ", ":" }, StringSplitOptions.None);
                    if (ds.Length != 5) return new[] { "", "" };
                    // Returns "day/month" and "hour:minute" exactly as typed, without numeric
                    // checks. Two empty strings are returned when the order is not online or the
                    // line does not split into five parts.
                    return new[] { ds[0] + "/" + ds[1], ds[3] + ":" + ds[4] };
                }
            }
        }
        public double DeliveryDistance
        {
            get
            {
                if (!IsOnline) return 0;
                var d = 0.0;
                // double.TryParse sets d to 0 on failure and uses the current culture. An
                // unparsable or missing fifth line therefore gives a distance of 0.
                double.TryParse(NoteText.Split(new[] { "\n" }, StringSplitOptions.None).ElementAtOrDefault(4) ?? string.Empty, out d);
                return d;
            }
        }

        public Table Table
        {
            get { return Table.Get(TableID); }
        }

        public ulong TableID
        {
            get { return Data?.TableID ?? 0UL; }
        }
        
        #region Remote Call Methods
        /// <summary>
        /// Returns true at once when the order is already accepted. Otherwise success means the
        /// server returned a non-null response.
        /// </summary>
        public bool Accept()
        {
            if ((State & OrderStates.Accepted) > 0)
                return true;
            var r = Client.RequestRMS<Identifier, OrderData>(
                "POS.Order.Accept_5_0_1000", this);
            return r != null;
        }
        /// <summary>
        /// Runs the synchronous call on `Parallel.Start` and passes its result and the caller's
        /// state to the handler, when one is given. The other ASync wrappers below follow the same
        /// pattern.
        /// </summary>
        public void AcceptASync(AsyncOperationCallback<bool> handler = null, object state = null)
        {
            Parallel.Start(() =>
            {
                bool s = Accept();
                handler?.Invoke(s, state);
            });
        }

        public bool Delivery()
        {
            if ((State & OrderStates.Delivering) > 0)
                return true;
            var r = Client.RequestRMS<Identifier, OrderData>(
                "POS.Order.Delivery_5_0_1000", this);
            return r != null;
        }
        public void DeliveryASync(AsyncOperationCallback<bool> handler = null, object state = null)
        {
            Parallel.Start(() =>
            {
                bool s = Delivery();
                handler?.Invoke(s, state);
            });
        }

        public bool MoveTo(Table table)
        {
            // The current table is the source of the move and the given table is the destination.
            // The move data decides whether the move is valid.
            var od = new OrderMoveData(this, Table, table);
            if (!od.IsValid)
                return false;
            // Unlock is requested for both tables even when locking fails. After the request, both
            // tables are unlocked whatever the result.
            if (!Table.Lock(od.From, od.To))
            {
                Table.UnlockASync(od.From, od.To);
                return false;
            }
            var r = Client.RequestRMS<OrderMoveData, OrderResultData>("POS.Order.Move_5_0_1000", od);
            Table.UnlockASync(od.From, od.To);
            return r != null;
        }
        public void MoveToASync(Table table, AsyncOperationCallback<bool> handler = null, object state = null)
        {
            Parallel.Start(() =>
            {
                bool s = MoveTo(table);
                handler?.Invoke(s, state);
            });
        }

        public bool MergeTo(Order target)
        {
            var od = new OrderMergeData(this, target);
            if (!od.IsValid)
                return false;
            if (!Table.Lock(od.Source.Table, od.Target.Table))
            {
                Table.UnlockASync(od.Source.Table, od.Target.Table);
                return false;
            }
            // The tables are captured before the request, as Checkout does, so the unlock targets
            // the tables that were locked even if the merge changes the orders.
            var ost = od.Source.Table;
            var ott = od.Target.Table;
            var r = Client.RequestRMS<OrderMergeData, OrderResultData>("POS.Order.Merge_5_0_1000", od);
            Table.UnlockASync(ost, ott);
            return r != null;
        }
        public void MergeToASync(Order target, AsyncOperationCallback<bool> handler = null, object state = null)
        {
            Parallel.Start(() =>
            {
                bool s = MergeTo(target);
                handler?.Invoke(s, state);
            });
        }

        public bool SplitTo(Table table, OrderedItem[] items)
        {
            // Splits the given items from this order's table to the target table. Locking and
            // unlocking follow the same pattern as MoveTo.
            var od = new OrderSplitData(Table, table, items);
            if (!od.IsValid)
                return false;
            if (!Table.Lock(od.Source, od.Target))
            {
                Table.UnlockASync(od.Source, od.Target);
                return false;
            }
            var r = Client.RequestRMS<OrderSplitData, OrderResultData>("POS.Order.Split_5_0_1000", od);
            Table.UnlockASync(od.Source, od.Target);
            return r != null;
        }
        public void SplitToASync(Table table, OrderedItem[] items, AsyncOperationCallback<bool> handler = null, object state = null)
        {
            Parallel.Start(() =>
            {
                bool s = SplitTo(table, items);
                handler?.Invoke(s, state);
            });
        }

        public bool AddItems(params OrderingItem[] items)
        {
            var od = new OrderedItemAddData(this, items);
            // Needs a table that can be locked. When there is no table or the lock fails, false is
            // returned and no unlock is sent.
            if (!od.IsValid || !(Table?.Lock() ?? false))
                return false;
            var r = Client.RequestRMS<OrderedItemAddData, OrderResultData>("POS.Item.Add_5_0_1000", od);

            // The table is read again after the request to release the lock. Failure of the
            // request does not skip the unlock.
            Table?.UnlockASync();
            return r != null;
        }
        public void AddItemsASync(OrderingItem[] items, AsyncOperationCallback<bool> handler = null, object state = null)
        {
            Parallel.Start(() =>
            {
                bool s = AddItems(items);
                handler?.Invoke(s, state);
            });
        }

        public bool Checkout(bool print)
        {
            // Checkout needs a valid order and a locked table. The Operator below makes orders
            // that are checked out or cancelled invalid, and an invalid order leaves the cache with
            // its table, so the table to unlock is taken before the request.
            var table = Table;
            if ((!IsValid) || (!(table?.Lock() ?? false)))
                return false;
            var r = Client.RequestRMS<OrderCheckoutData, OrderResultData>(
                "POS.Order.Checkout_5_0_1000", new OrderCheckoutData(this, print));
            // The captured table is unlocked whether or not the server returned a result.
            table.UnlockASync();
            return r != null;
        }
        public void CheckoutASync(bool print, AsyncOperationCallback<bool> handler = null, object state = null)
        {
            Parallel.Start(() =>
            {
                bool s = Checkout(print);
                handler?.Invoke(s, state);
            });
        }

        /// <summary>
        /// Unlike Checkout, there is no validity check here. Only the table lock gates the request,
        /// and the table is captured before it.
        /// </summary>
        public bool Cancel()
        {
            var table = Table;
            if (!(table?.Lock() ?? false))
                return false;
            var r = Client.RequestRMS<Identifier, OrderResultData>(
                "POS.Order.Cancel_5_0_1000", this);
            table.UnlockASync();
            return r != null;
        }
        public void CancelASync(AsyncOperationCallback<bool> handler = null, object state = null)
        {
            Parallel.Start(() =>
            {
                bool s = Cancel();
                handler?.Invoke(s, state);
            });
        }

        /// <summary>
        /// Sends the new extra fee and discount without locking the table. Success means a non-null
        /// response.
        /// </summary>
        public bool Update(AppliedFee extra, AppliedFee discount)
        {
            var d = new OrderExtraFeeUpdateData(this, extra, discount);
            var r = Client.RequestRMS<OrderExtraFeeUpdateData, OrderData>("POS.Order.Fee.Update_5_0_1000", d);
            return r != null;
        }
        public void UpdateASync(AppliedFee extra, AppliedFee discount, AsyncOperationCallback<bool> handler = null, object state = null)
        {
            Parallel.Start(() =>
            {
                bool s = Update(extra, discount);
                handler?.Invoke(s, state);
            });
        }

        public bool Update(String noteText)
        {
            var d = new OrderNoteUpdateData(this, noteText);
            if (!d.IsValid)
                return false;
            var r = Client.RequestRMS<OrderNoteUpdateData, OrderData>("POS.Order.Note.Update_5_0_1000", d);
            return r != null;
        }
        /// <summary>
        /// The invalid case calls the handler on the caller's thread with false. The valid case
        /// uses the client's own async request instead of `Parallel.Start`.
        /// </summary>
        public void UpdateASync(String noteText, AsyncOperationCallback<bool> handler = null, object state = null)
        {
            var d = new OrderNoteUpdateData(this, noteText);
            if (!d.IsValid)
                handler?.Invoke(false, state);
            else
                Client.RequestRMSASync<OrderNoteUpdateData, OrderData>("POS.Order.Note.Update_5_0_1000", d, null,
                    (r, s) => handler?.Invoke(r != null, state));
        }

        public bool MarkAsProcessing()
        {
            // Passes the items listed in the index at the moment of the call to
            // `OrderedItem.MarkAsProcessing`.
            return OrderedItem.MarkAsProcessing(Items);
        }
        public void MarkAsProcessingASync(AsyncOperationCallback<bool> handler = null, object state = null)
        {
            OrderedItem.MarkAsProcessingASync(handler, state, Items);
        }

        public bool MarkAsServed()
        {
            return OrderedItem.MarkAsServed(Items);
        }
        public void MarkAsServedASync(AsyncOperationCallback<bool> handler = null, object state = null)
        {
            OrderedItem.MarkAsServedASync(handler, state, Items);
        }
        #endregion

        /// <summary>
        /// Keeps orders that have every flag in hasStates set and whose flags masked by noStates
        /// equal Normal.
        /// </summary>
        public static Order[] GetWithStates(OrderStates hasStates, OrderStates noStates = OrderStates.Normal)
        {
            var os = All;
            var l = new List<Order>();
            for (int i = 0; i < os.Length; i++)
                if (((os[i].State & hasStates) == hasStates) &&
                    ((os[i].State & noStates) == OrderStates.Normal))
                    l.Add(os[i]);
            return l.ToArray();
        }
        public static Order[] AllWaitingAndAccepted
        {
            get
            {
                // Requires both Waiting and Accepted to be set.
                return GetWithStates(OrderStates.Waiting | OrderStates.Accepted, OrderStates.Normal);
            }
        }
        public static Order[] AllDelivering
        {
            get
            {
                return GetWithStates(OrderStates.Delivering, OrderStates.Normal);
            }
        }
        
        #region Operators
        /// <summary>
        /// An order is valid while neither CheckedOut nor Cancelled is set. Either flag makes it
        /// invalid.
        /// </summary>
        public class Operator : SynchronizedEntityOperator<OrderData>
        {
            public override bool IsValid(OrderData data)
            {
                return (data.State & (OrderStates.CheckedOut | OrderStates.Cancelled)) == OrderStates.Normal;
            }
        }
        #endregion
    }
}
