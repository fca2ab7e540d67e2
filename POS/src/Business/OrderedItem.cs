/*
 * Wraps one cached ordered-item record and gives its fields defaults when the record is missing.
 * It sends note, scale, fee, cancel and state changes to the RMS server as named requests. Beside
 * the cache it keeps a static per-item session record in _SessionData. _Initialize fills that
 * record from every cached item, and _EntryModified then keeps it current as cache entries are
 * fetched, modified or removed. The session holds the last table and order an item was seen on,
 * plus a finalized state that gains the Canceled flag whenever the item's order has no table.
 * _Initialize has to run after orders and tables are loaded, because it reads an item's order and
 * that order's table.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Shark.Runtime;

using POS.Data;
using POS.Net;

using RMS.Data;
using RMS.Net;

namespace POS.Business
{
    /// <summary>
    /// Properties read Data through null-conditional access, so a missing record yields zero, empty
    /// strings, empty arrays or new empty fees instead of throwing.
    /// </summary>
    public class OrderedItem : BusinessEntity<OrderedItem, OrderedItemData>
    {
        #region Entity session data
        
        /// <summary>
        /// Keyed by item ID, and every read or write of the dictionary locks on it. GetSessionData
        /// hands out the stored session objects by reference, so later in-place updates from
        /// _EntryModified show through to callers that already hold one.
        /// </summary>
        static Dictionary<ulong, OrderedItemSessionData> _SessionData = new Dictionary<ulong, OrderedItemSessionData>();
        
        internal static void _Initialize()
        {
            // The lock is held across the whole pass, so GetSessionData callers wait until every
            // existing item has a session record.
            lock (_SessionData)
                foreach (var i in All)
                {
                    // LastServableOrderID is set only when the order sits on a table. For an item
                    // whose order is missing or has no table, both the table ID and the order ID
                    // stay 0.
                    _SessionData[i.ID] = new OrderedItemSessionData
                    {
                        FinalizedState = i.State,
                        InitialWorkingAreaID = i.Order?.Table?.GroupID ?? 0,
                        LastServableTableID = i.Order?.TableID ?? 0,
                        LastServableOrderID = (i.Order?.TableID ?? 0) != 0 ? i.Order.ID : 0,
                        NoteText = i.NoteText,
                    };
                    // An item with no table counts as canceled in its session even if its stored
                    // state lacks that flag. The flag is OR-ed in, so the other state bits are
                    // kept.
                    if (_SessionData[i.ID].LastServableTableID == 0)
                        _SessionData[i.ID].FinalizedState |= OrderedItemStates.Canceled;
                }
            
            // The handler is subscribed only after the pass, so later cache changes reach
            // _EntryModified, whose Modified and Removed cases index _SessionData directly.
            CacheEntry<ulong, OrderedItemData>.EntryModified += _EntryModified;
        }
        
        /// <summary>
        /// Keeps _SessionData in step with the item cache by switching on the committed action; any
        /// other action leaves the sessions untouched.
        /// </summary>
        static void _EntryModified(CacheEntry<ulong, OrderedItemData> entry, CacheEntryActions committed)
        {
            OrderedItemSessionData session;
            
            switch (committed)
            {
                case CacheEntryActions.Fetched:
                    // The table comes from the item's order in the order cache; if the order or
                    // its table is absent, layout is null and both IDs below become 0.
                    Table layout = BusinessEntity<Order, OrderData>.Get(entry.Data.OrderID)?.Table;
                
                    // Unlike _Initialize, this case stores the record's OrderID as
                    // LastServableOrderID even when no table was found.
                    session = new OrderedItemSessionData
                        {
                            FinalizedState          = entry.Data.State,
                            InitialWorkingAreaID    = layout?.GroupID   ?? 0,
                            LastServableTableID     = layout?.ID        ?? 0,
                            LastServableOrderID     = entry.Data.OrderID,
                            NoteText                = entry.Data.NoteText,
                        };
                    
                    if (session.LastServableTableID == 0)
                        session.FinalizedState |= OrderedItemStates.Canceled;
                    
                    // A re-fetch of a known item replaces its session object, while references
                    // handed out earlier keep pointing at the old one.
                    lock (_SessionData)
                        _SessionData[entry.Index] = session;
                    break;
                case CacheEntryActions.Modified:
                    // Gets the existing session object; the changes below are made to that same
                    // object, so anyone holding it sees them.
                    lock (_SessionData)
                        session = _SessionData[entry.Index];
                    
                    ulong orderTable = BusinessEntity<Order, OrderData>.Get(entry.Data.OrderID)?.TableID ?? 0;
                    
                    // Table, order and note are refreshed only while the order is on a table.
                    // After an item leaves its table, the session still reports the last table,
                    // order and note it had there.
                    if (orderTable != 0)
                    {
                        session.LastServableTableID = orderTable;
                        session.LastServableOrderID = entry.Data.OrderID;
                        session.NoteText = entry.Data.NoteText;
                    }
                    
                    // Unlike the fields above, the state always follows the record. For example,
                    // state Served on an order at table 5 stays Served, but the same state with no
                    // table becomes Served | Canceled.
                    session.FinalizedState = orderTable > 0 ? entry.Data.State : entry.Data.State | OrderedItemStates.Canceled;
                        
                    break;
                case CacheEntryActions.Removed:
                    lock (_SessionData)
                        session = _SessionData[entry.Index];
                    
                    // On removal the final state is fetched from the RMS server by item ID, with
                    // None passed to RequestRMS as the fallback value; the session record stays in
                    // the dictionary.
                    session.FinalizedState = Client.RequestRMS<ulong, OrderedItemStates>("POS.Item.State.Get_5_0_1000", entry.Index, OrderedItemStates.None);
                    break;
            }
        }
        
        /// <summary>
        /// Returns the shared session object for the ID, or null when the item was never
        /// initialised or fetched.
        /// </summary>
        public static OrderedItemSessionData GetSessionData(ulong itemID)
        {
            lock (_SessionData)
                return _SessionData.ContainsKey(itemID) ? _SessionData[itemID] : null;
        }
        
        #endregion
        
        /// <summary>
        /// Search matches on the item name only.
        /// </summary>
        public override string SearchableForm
        {
            get
            {
                return Name;
            }
        }
        
        /// <summary>
        /// The flag tests here and below all read State, so an item with no Data reports false for
        /// every one of them.
        /// </summary>
        public bool IsCanceled
        {
            get
            {
                return (State & OrderedItemStates.Canceled) == OrderedItemStates.Canceled;
            }
        }
        
        public bool IsProccessing
        {
            get
            {
                return (State & OrderedItemStates.Processing) == OrderedItemStates.Processing;
            }
        }
        
        public bool IsOnline
        {
            get
            {
                return (State & OrderedItemStates.Online) == OrderedItemStates.Online;
            }
        }
        
        public bool IsServed
        {
            get
            {
                return (State & OrderedItemStates.Served) == OrderedItemStates.Served;
            }
        }
        
        public string Name
        {
            get
            {
                return Data?.Name ?? string.Empty;
            }
        }
        
        public OrderedItemStates State
        {
            get
            {
                // Returns None when there is no Data; every flag property, HasAllStates and
                // HasAnyState build on this value.
                return Data?.State ?? OrderedItemStates.None;
            }
        }
        
        /// <summary>
        /// True when every bit of states is set, so passing None always returns true.
        /// </summary>
        public bool HasAllStates(OrderedItemStates states)
        {
            return (State & states) == states;
        }
        
        /// <summary>
        /// True when at least one bit overlaps, comparing the enum's numeric value with 0; passing
        /// None always returns false.
        /// </summary>
        public bool HasAnyState(OrderedItemStates states)
        {
            return (State & states) > 0;
        }
        
        public AppliedFee ExtraFee
        {
            get
            { 
                // Falls back to a new AppliedFee when Data or its fee is null, so CheckoutPrice
                // always has a fee to add.
                AppliedFee result = Data?.ExtraFee ?? new AppliedFee();
                return result == null ? new AppliedFee() : result;
            }
        }
        
        public AppliedFee Discount
        {
            get
            {
                AppliedFee result = Data?.Discount ?? new AppliedFee();
                return result == null ? new AppliedFee() : result;
            }
        }
        
        public decimal Scale
        {
            get
            {
                // Multiplies Price in CheckoutPrice; with no Data it is 0, which makes the scaled
                // price 0.
                return Data?.Scale ?? 0;
            }
        }
        
        public AppliedFee[] Fees
        {
            get
            {
                // Fees and Notes give empty arrays rather than null, so callers can iterate them
                // without checks.
                var result = Data?.Fees ?? new AppliedFee[0];
                return result == null ? new AppliedFee[0] : result;
            }
        }
        
        public string[] Notes
        {
            get
            {
                var result =  Data?.Notes ?? new string[0];
                return result == null ? new string[0] : result;
            }
        }
        
        public string NoteText
        {
            get
            {
                var result = Data?.NoteText ?? string.Empty;
                return result == null ? string.Empty : result;
            }
        }
        
        public ulong OrderID
        {
            get
            {
                return Data?.OrderID ?? 0;
            }
        }
        
        public Order Order
        {
            get
            {
                // Looks the order up in the order cache on every read, passing 0 when there is no
                // Data.
                return BusinessEntity<Order, OrderData>.Get(Data?.OrderID ?? 0);
            }
        }
        
        public MenuItem MenuItem
        {
            get
            {
                return BusinessEntity<MenuItem, MenuItemData>.Get(Data?.MenuItemID ?? 0);
            }
        }
        
        public ulong MenuItemID
        {
            get
            {
                return Data?.MenuItemID ?? 0;
            }
        }
        
        public Staff FirstStaff
        {
            get
            {
                // FirstStaff and LastStaff resolve their IDs through the staff cache each time
                // they are read.
                return BusinessEntity<Staff, StaffData>.Get(Data?.FirstStaffID ?? 0);
            }
        }
        
        public Staff LastStaff
        {
            get
            {
                return BusinessEntity<Staff, StaffData>.Get(Data?.LastStaffID ?? 0);
            }
        }
        
        public ulong FirstStaffID
        {
            get
            {
                return Data?.FirstStaffID ?? 0;
            }
        }
        
        public ulong LastStaffID
        {
            get
            {
                return Data?.LastStaffID ?? 0;
            }
        }
        
        /// <summary>
        /// A null order gives an empty array; otherwise the order's own Items array is returned.
        /// </summary>
        public static OrderedItem[] Get(Order order)
        {
            if (order == null)
                return new OrderedItem[0];
            return order.Items;
        }
        
        /// <summary>
        /// Each entry is reduced to its item and note text, and the whole batch goes out in one RMS
        /// request. Success means only that the server returned a non-null array.
        /// </summary>
        public static bool UpdateNote(params OrderedItemUpdateData[] data)
        {
            var note = new OrderedItemNoteUpdateData[data.Length];
            for (int i = 0; i < data.Length; i++)
                note[i] = new OrderedItemNoteUpdateData(data[i].Item, data[i].NoteText);
            var result = Client.RequestRMS<OrderedItemNoteUpdateData[], OrderedItemData[]>
            (
                "POS.Item.Note.Update_5_0_1000",
                note
            );
            return result != null;
        }
        
        /// <summary>
        /// Sends the same request as UpdateNote without blocking. The callback gets whether the
        /// reply was non-null, together with the caller's state argument rather than the
        /// transport's. A null handler sends the request without reporting back.
        /// </summary>
        public static void UpdateNoteASync(OrderedItemUpdateData[] data, AsyncOperationCallback<bool> handler, object state = null)
        {
            var note = new OrderedItemNoteUpdateData[data.Length];
            for (int i = 0; i < data.Length; i++)
                note[i] = new OrderedItemNoteUpdateData(data[i].Item, data[i].NoteText);
            
            Client.RequestRMSASync<OrderedItemNoteUpdateData[], OrderedItemData[]>
            (
                "POS.Item.Note.Update_5_0_1000",
                note,
                null,
                (result, s) => handler?.Invoke(result != null, state)
            );
        }
        
        /// <summary>
        /// Fire-and-forget form, with no callback and no state.
        /// </summary>
        public static void UpdateNoteASync(params OrderedItemUpdateData[] data)
        {
            UpdateNoteASync(data, null);
        }
        
        /// <summary>
        /// Wraps this item in a one-element batch.
        /// </summary>
        public bool UpdateNote(string noteText)
        {
            return UpdateNote(new OrderedItemUpdateData(this, noteText));
        }
        
        public void UpdateNoteASync(string noteText, AsyncOperationCallback<bool> handler = null, object state = null)
        {
            UpdateNoteASync(new[] { new OrderedItemUpdateData(this, noteText) }, handler, state);
        }
        
        /// <summary>
        /// Asks the RMS server for a scale value, sending an empty string as the argument, and
        /// returns the decimal it replies with.
        /// </summary>
        public static decimal DoScale()
        {
            return Client.RequestRMS<string, decimal>(
                    "POS.Item.Scale.Get_5_0_1000",
                    ""
                );
        }
        
        /// <summary>
        /// Copies each entry's Scale into the request. Returns true whenever the server sends back
        /// an OrderResultData, and false when the reply is null.
        /// </summary>
        public static bool UpdateScale(params OrderedItemUpdateData[] data)
        {
            OrderedItemScaleUpdateData[] d = new OrderedItemScaleUpdateData[data.Length];
            for (int i = 0; i < data.Length; i++)
                d[i] = new OrderedItemScaleUpdateData(data[i].Item, data[i].Scale);
            OrderResultData result = Client.RequestRMS<OrderedItemScaleUpdateData[], OrderResultData>
            (
                "POS.Item.Scale.Update_5_0_1000",
                d
            );
            
            if (result == null)
                return false;
            return true;
        }

        /// <summary>
        /// The handler and state come before the data because a params parameter must be last.
        /// </summary>
        public static void UpdateScaleASync(AsyncOperationCallback<bool> handler, object state = null, params OrderedItemUpdateData[] data)
        {
            OrderedItemScaleUpdateData[] d = new OrderedItemScaleUpdateData[data.Length];
            for (int i = 0; i < data.Length; i++)
                d[i] = new OrderedItemScaleUpdateData(data[i].Item, data[i].Scale);
            Client.RequestRMSASync<OrderedItemScaleUpdateData[], OrderResultData>
            (
                "POS.Item.Scale.Update_5_0_1000",
                d,
                null,
                (result, s) => handler?.Invoke(result != null, state)
            );
        }
        
        /// <summary>
        /// Sends each item's extra fee and discount together; returns true when a result object
        /// comes back.
        /// </summary>
        public static bool UpdateFee(params OrderedItemUpdateData[] data)
        {
            OrderedItemExtraFeeUpdateData[] d = new OrderedItemExtraFeeUpdateData[data.Length];
            for (int i = 0; i < data.Length; i++)
                d[i] = new OrderedItemExtraFeeUpdateData(data[i].Item, data[i].ExtraFee, data[i].Discount);
            OrderResultData result = Client.RequestRMS<OrderedItemExtraFeeUpdateData[], OrderResultData>
            (
                "POS.Item.Fee.Update_5_0_1000",
                d
            );
            
            if (result == null)
                return false;
            return true;
        }
        
        /// <summary>
        /// Non-blocking form of UpdateFee; with a null handler the result goes unreported.
        /// </summary>
        public static void UpdateFeeASync(AsyncOperationCallback<bool> handler, object state, params OrderedItemUpdateData[] data)
        {
            OrderedItemExtraFeeUpdateData[] d = new OrderedItemExtraFeeUpdateData[data.Length];
            for (int i = 0; i < data.Length; i++)
                d[i] = new OrderedItemExtraFeeUpdateData(data[i].Item, data[i].ExtraFee, data[i].Discount);
            Client.RequestRMSASync<OrderedItemExtraFeeUpdateData[], OrderResultData>
            (
                "POS.Item.Fee.Update_5_0_1000",
                d,
                null,
                (result, s) => handler?.Invoke(result != null, state)
            );
        }
        
        public static void UpdateFeeASync(params OrderedItemUpdateData[] data)
        {
            UpdateFeeASync(null, null, data);
        }
        
        /// <summary>
        /// Instance form that sends only this item's fee and discount.
        /// </summary>
        public bool UpdateFee(AppliedFee extraFee, AppliedFee discount)
        {
            return UpdateFee(new OrderedItemUpdateData(this, extraFee, discount));
        }
        
        public void UpdateFeeASync(AppliedFee extraFee, AppliedFee discount, AsyncOperationCallback<bool> handler = null, object state = null)
        {
            UpdateFeeASync(handler, state, new OrderedItemUpdateData(this, extraFee, discount));
        }

        /// <summary>
        /// An empty call returns false without contacting the server. Otherwise each item is
        /// converted to an Identifier, and all of them are cancelled in one request.
        /// </summary>
        public static bool Cancel(params OrderedItem[] items)
        {
            if (items.Length == 0)
                return false;
            
            OrderResultData result = Client.RequestRMS<Identifier[], OrderResultData>("POS.Item.Cancel_5_0_1000", items.Select(i => (Identifier)i).ToArray());

            return result != null;
        }
        
        /// <summary>
        /// The empty case still reports false through the handler, synchronously on the caller's
        /// thread.
        /// </summary>
        public static void CancelASync(AsyncOperationCallback<bool> handler, object state, params OrderedItem[] items)
        {
            if (items.Length == 0)
            {
                handler?.Invoke(false, state);
                return;
            }

            Client.RequestRMSASync<Identifier[], OrderResultData>("POS.Item.Cancel_5_0_1000",
                items.Select(i => (Identifier)i).ToArray(), null, (result, s) => handler?.Invoke(result != null, state));
        }

        public static void CancelASync(params OrderedItem[] items)
        {
            CancelASync(null, null, items);
        }

        public bool Cancel()
        {
            return Cancel(this);
        }
        
        public void CancelASync(AsyncOperationCallback<bool> handler = null, object state = null)
        {
            CancelASync(handler, state, this);
        }

        /// <summary>
        /// Process and Serve are instance shortcuts for MarkAsProcessing and MarkAsServed on this
        /// item alone.
        /// </summary>
        public bool Process()
        {
            return MarkAsProcessing(this);
        }
        
        public void ProcessASync(AsyncOperationCallback<bool> handler = null, object state = null)
        {
            MarkAsProcessingASync(handler, state, this);
        }

        /// <summary>
        /// Adds one state flag to all given items in a single request. Success needs a reply that
        /// lists at least one item, so a null reply, null Items or empty Items returns false.
        /// </summary>
        static bool MarkAs(OrderedItemStates state, params OrderedItem[] items)
        {
            var data = new OrderedItemStateAddData(state, items);
            OrderResultData result = Client.RequestRMS<OrderedItemStateAddData, OrderResultData>
            (
                "POS.Item.State.Add_5_0_1000",
                 data
            );
            
            return result != null && result.Items != null && result.Items.Length != 0;
        }
        
        public static bool MarkAsProcessing(params OrderedItem[] items)
        {
            return MarkAs(OrderedItemStates.Processing, items);
        }
        
        public static void MarkAsProcessingASync(params OrderedItem[] items)
        {
            MarkAsProcessingASync(null, null, items);
        }
        
        /// <summary>
        /// Unlike the note, fee and cancel methods, the asynchronous state changes run the blocking
        /// MarkAs on a Parallel worker. The handler is then called on that worker.
        /// </summary>
        public static void MarkAsProcessingASync(AsyncOperationCallback<bool> handler, object state, params OrderedItem[] items)
        {
            Parallel.Start(() =>
            {
                bool result = MarkAs(OrderedItemStates.Processing, items);
                handler?.Invoke(result, state);
            });
        }

        public bool Serve()
        {
            return MarkAsServed(this);
        }
        
        public void ServeASync(AsyncOperationCallback<bool> handler = null, object state = null)
        {
            MarkAsServedASync(handler, state, this);
        }
        
        public static bool MarkAsServed(params OrderedItem[] items)
        {
            return MarkAs(OrderedItemStates.Served, items);
        }
        
        public static void MarkAsServedASync(params OrderedItem[] items)
        {
            MarkAsServedASync(null, null, items);
        }
        
        /// <summary>
        /// Same pattern as MarkAsProcessingASync, adding Served instead.
        /// </summary>
        public static void MarkAsServedASync(AsyncOperationCallback<bool> handler, object state, params OrderedItem[] items)
        {
            Parallel.Start(() =>
            {
                bool result = MarkAs(OrderedItemStates.Served, items);
                handler?.Invoke(result, state);
            });
        }
        
        public Price Price
        {
            get
            {
                // With no Data or no stored price, a zero price in the configured default currency
                // is used.
                Price result = Data?.Price ?? Price.Create(0, Configuration.DefaultCurrency);
                return result == (Price)null ? Price.Create(0, Configuration.DefaultCurrency) : result;
            }
        }
        
        public Price CheckoutPrice
        {
            get
            {
                // Scale multiplies the unit price, and the sum of extra fee and discount is added
                // on top. For example, Scale 1.5 on a price of 20 gives 30 before fees. The
                // arithmetic relies on the operators that Price and AppliedFee define.
                return Scale * Price + (ExtraFee + Discount);
            }
        }
                
        /// <summary>
        /// Decides which item records count as valid in the synchronised cache.
        /// </summary>
        public class Operator : SynchronizedEntityOperator<OrderedItemData>
        {
            public override bool IsValid(OrderedItemData data)
            {
                var states = data.State;
                // A record is valid only when none of the bits in HiddenStatesMask is set; any
                // hidden state makes it invalid.
                return ((states & OrderedItemStates.HiddenStatesMask) == OrderedItemStates.None);
            }
        }
    }
}
