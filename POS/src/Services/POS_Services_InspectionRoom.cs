/*
 * Applies batched edits from a client to items already ordered: cancelling or moving them out,
 * changing their extra fee and discount, changing their notes, reading a scale value and changing
 * their scale. Each edit handler returns null when the synchronizer is not ready, when the input
 * is null or empty, or when any entry fails a check. Otherwise it works inside
 * Host.LockDataSynchronization and changes only cloned cache entries. It then stamps one
 * RMSTime.UniqueUtcNow on all records and logs, queues the synchronization instructions, and
 * passes the clones to SynchronizedEntity.Update only after the queue accepts them. A failed check
 * or a refused queue therefore leaves the cached orders and items as they were, apart from the
 * note-cache update that the note handler starts during its loop.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Linq;
using Shark;
using Shark.Runtime;
using Shark.Net;
using POS.Business;
using POS.Common;
using RMS.Data;
using RMS.Runtime;
using System.Net;
#endregion

namespace POS.Services
{
	/// <summary>
	/// 范具过贷己矾方戮缮送
	/// </summary>
	public class POSItemCancelHandler_5_0_1000 : POS.Net.POSPrivateLanServiceHandler<POS.Data.Identifier[], POS.Data.OrderResultData>
	{
		/// <summary>
		/// Cancels or moves out each listed item, all or nothing: the first missing, locked or
		/// unpermitted item makes the whole call return null. Cancelled items get the Cancelled
		/// flag. Items past their cancel window are flagged MovedOut and re-homed onto the order
		/// cached for table 0, and each source order total is reduced by the item's amount.
		/// </summary>
		protected override POS.Data.OrderResultData Process(POS.Business.Staff staff, int client, POS.Data.Identifier[] items)
        {
			if( !POS.Net.Synchronizer.Ready || (items ?.Length ?? 0) == 0 ) return null;
			
			return POS.Net.Host.LockDataSynchronization<POS.Data.OrderResultData>(() => 
			{
                var updatedItems = new Dictionary<ulong, RMS.Data.OrderedItemData>();
                var updatedOrders = new Dictionary<ulong, RMS.Data.OrderData>();
                // Counts every processed item per source order, whether cancelled or moved, so it
                // can be compared with that order's item count to detect an emptied order.
                var moveOutCounts = new Dictionary<ulong, int>();
                // Keeps each item's source order ID, because moved items have their OrderID
                // overwritten with the destination's ID before printing needs the original.
                var itemOrder    = new Dictionary<ulong, ulong>();
                var orderLogs = new List<RMS.Data.OrderLog>();
                var itemLogs  = new List<RMS.Data.OrderedItemLog>();
                
                int movedOutCount = 0;

                // The destination for moved items is a clone of table 0's current order, or null
                // if that table has no order; in that case one is created the first time an item
                // is moved.
                var cachedOrder  = Table.Get(0).Order;
                var destination  = cachedOrder == null ? null : RMSDataCache<RMS.Data.OrderData>.RetriveClone(cachedOrder.ID);

                for ( int i = 0; i < items.Length; i++ )
                {
                    var item  = OrderedItem.Get(items[i]);

                    // One unknown identifier fails the whole batch rather than skipping that
                    // entry.
                    if ( item == null ) return null; // Does not exist?

                    // A repeated identifier is skipped, so each item is processed and counted only
                    // once.
                    if ( updatedItems.ContainsKey(item.ID) ) continue;
                    
                    if ( !item.IsValid || item.Order == null || !item.Order.IsValid || !Common.HostHelper.ClientHasLocks(client, item.Order.Table) || (item.Order.State & RMS.Data.OrderStates.QontractBlocked) > 0 ) return null; // Must be editable
                    
                    // Stays true for staff with CanDeleteOrder, so they always cancel outright
                    // with no time check; the checks below can only switch it to a move.
                    bool toGarbage = true;

                    // Staff does not hold delete permission?
                    if( !staff.IsAny(StaffPermissions.CanDeleteOrder) )
                    {
                        // Without delete permission, items on non-table orders (TableID 0) cannot
                        // be touched, which also keeps items already moved to the destination from
                        // being moved again.
                        if ( item.Order.TableID == 0 ) return null; // Can not modify a non-table order using up-down permission

                        if ( item.IsOnline ) // Online order
                        {
                            // When some working staff can manage online orders, only such staff
                            // may cancel online items; otherwise the tablet-modification
                            // permission is enough.
                            if ( Net.Host.HasWorkingStaffWithAnyPermissions( StaffPermissions.ManageOnlineOrders ) )
                            {
                                if ( !staff.IsAny(StaffPermissions.ManageOnlineOrders) ) return null; // Must be able to client online qontracts
                            }
                            else
                            {
                                if ( !staff.IsAny(StaffPermissions.CanModifyItemOnline) ) return null; // Should have permission to modify on tablets
                            }

                            // Must be within alloted time

                            if( !Automations.OnlineOrder.IsCancelable(item.Order) ) toGarbage = false;
                        }
                        else
                        {
                            if ( !staff.IsAny(StaffPermissions.CanModifyItemLocally) ) return null; // Should have permission to modify on local.
                            
                            // With a CancelablePeriod of 300, an item created 400 seconds ago
                            // gives 400 >= 300, so it is moved out instead of cancelled; at 200
                            // seconds it is still cancelled.
                            if ( (RMSTime.UtcNow - item.CreationTime).TotalSeconds >= Configuration.CancelablePeriod ) toGarbage = false;
                        }
                    }

                    // The clone is stored before it is edited, so the duplicate check at the loop
                    // top sees it and the edits later reach UpdateOrderedItemsInstruction.
                    OrderedItemData rootData = updatedItems[item.ID] = RMSDataCache<OrderedItemData>.RetriveClone(item.ID);
                    
                    OrderData order;

                    // The source order is cloned once per batch and its move-out counter starts at
                    // zero, so several items of one order all edit the same clone.
                    if( !updatedOrders.ContainsKey(rootData.OrderID) ) 
                    {
                        order = updatedOrders[rootData.OrderID] = RMSDataCache<RMS.Data.OrderData>.RetriveClone(rootData.OrderID);

                        moveOutCounts[rootData.OrderID] = 0;
                    }
                    else
                    {
                        order = updatedOrders[rootData.OrderID];
                    }

                    rootData.LastStaffID  = staff.ID;

                    if( toGarbage )
                    {
                        itemOrder[rootData.ID] = rootData.OrderID;
                        
                        rootData.State |= RMS.Data.OrderedItemStates.Cancelled;

                        itemLogs.Add(RMS.Data.OrderedItemLog.Create(rootData, RMS.Data.OrderedItemActions.Delete));
                    }
                    else
                    {
                        // The source table's name becomes the moved item's note and log text; if
                        // the table is not cached, its ID prefixed with "#" is used.
                        RMS.Data.TableData previousTable = Shark.Runtime.Cache<ulong, RMS.Data.TableData>.Retrive(order.TableID);

                        // Create empty destination
                        if ( destination == null ) 
                        { 
                            // The new order starts at RMSTime.BeginOfTime as a marker, and this is
                            // replaced by the shared timestamp before queueing.
                            destination = OrderData.Create(
                                Runtime.Identification<RMS.Data.OrderData>.GenerateUniqueIdentifier(), 0, staff.ID, "", RMSTime.BeginOfTime);

                            destination.CheckoutPrice = Price.Create(System.Decimal.Zero, Configuration.DefaultCurrency); 
                            destination.TotalPrice    = Price.Create(System.Decimal.Zero, Configuration.DefaultCurrency);

                            // Logged as Reopen so the created destination order appears in the
                            // order log.
                            orderLogs.Add(RMS.Data.OrderLog.Create(destination, RMS.Data.OrderActions.Reopen));
                        }
                        else
                        {
                            // Marking destination modified
                            destination.LastStaffID = staff.ID;
                        }

                        // Recorded before the next lines repoint the item to the destination.
                        itemOrder[rootData.ID]   = rootData.OrderID;

                        rootData.State          |= RMS.Data.OrderedItemStates.MovedOut;
                        
                        // This runs after the source order was looked up by the old OrderID, so
                        // the deductions below still go to the source.
                        rootData.OrderID         = destination.ID;
                        rootData.NoteText        = previousTable == null ? "#" + order.TableID : previousTable.Name;

                        // The destination gains exactly the amount the source loses below, e.g.
                        // Scale 2 at Price 5 with no fee or discount adds 10.
                        destination.TotalPrice  += rootData.Scale * rootData.Price + (rootData.ExtraFee + rootData.Discount);
                        
                        itemLogs.Add(RMS.Data.OrderedItemLog.Create(rootData, RMS.Data.OrderedItemActions.MoveDown, previousTable == null ? null : previousTable.Name + " -> "));

                        movedOutCount++;
                    }

                    // Mark source modified
                    order.State |= RMS.Data.OrderStates.Modified;
                    order.LastStaffID = staff.ID;

                    // Computed for both cancelled and moved items, so the source total drops
                    // either way.
                    var correction = rootData.Scale * rootData.Price + (rootData.ExtraFee + rootData.Discount);
                    
                    // By C# precedence the subtraction runs first, and the ^ operator then
                    // combines the difference with the default currency.
                    order.TotalPrice = order.TotalPrice - correction ^ Configuration.DefaultCurrency;

                    moveOutCounts[order.ID]++;

                    // Order became empty?
                    if ( item.Order.Items.Length == moveOutCounts[order.ID] )
                    {
                        order.State |= OrderStates.Completed;
                        order.State &= ~OrderStates.Delivered;
                    }
                }

                // Update checkoutprices

                var data = new RMS.Data.OrderedItemData[updatedItems.Count];

                // Every changed item is gathered here so the checkout price can be recomputed per
                // source order.
                updatedItems.Values.CopyTo(data, 0);

                // Each touched source order's checkout price is recomputed without the changed
                // items. The Update log records how many of its items were processed and the new
                // checkout price, and a Complete log is added for orders that were emptied.
                foreach( var pair in moveOutCounts ) 
                {
                    updatedOrders[pair.Key].CheckoutPrice = HostHelper.GetOrderCheckoutPriceWithout(updatedOrders[pair.Key], data) ^ Configuration.DefaultCurrency;

                    orderLogs.Add(RMS.Data.OrderLog.Create(updatedOrders[pair.Key], RMS.Data.OrderActions.Update, "" + pair.Value + " -> " + (String)updatedOrders[pair.Key].CheckoutPrice)); 

                    if( (updatedOrders[pair.Key].State & RMS.Data.OrderStates.Completed) == RMS.Data.OrderStates.Completed )
                        orderLogs.Add(RMS.Data.OrderLog.Create(updatedOrders[pair.Key], RMS.Data.OrderActions.Complete));
                }

                // The destination joins the saved orders only when something was moved. Because it
                // is added after the source loop, its checkout price is computed with the moved
                // items rather than without them.
                if( movedOutCount > 0 )
                {
                    orderLogs.Add(RMS.Data.OrderLog.Create(destination, RMS.Data.OrderActions.MoveDown, movedOutCount.ToString()));

                    updatedOrders[destination.ID] = destination;
                   
                    destination.CheckoutPrice = HostHelper.GetOrderCheckoutPriceWith(destination, data) ^ Configuration.DefaultCurrency;
                }

                // Holds every source order plus the destination when it was used; all of them are
                // queued, printed from and returned.
                var sources = new RMS.Data.OrderData[updatedOrders.Count];

                updatedOrders.Values.CopyTo(sources, 0);
                
				// One timestamp for all records and logs, so the whole batch carries the same
				// update and action time.
				var now = RMSTime.UniqueUtcNow;

                foreach( var i in sources )
                    i.LastUpdate = now;

                foreach( var i in data )
                    i.LastUpdate = now;

                foreach( var i in orderLogs )
                    i.ActionTime = now;

                foreach( var i in itemLogs )
                    i.ActionTime = now;

                // Only a destination created in this call still has the BeginOfTime marker, so an
                // existing destination keeps its creation time.
                if( movedOutCount > 0 && destination.CreationTime == RMSTime.BeginOfTime ) 
					destination.CreationTime = now;

                // If the queue refuses the batch, null is returned and none of the clones are
                // published.
                if( !POS.Net.Synchronizer.Queue(
					new POS.Data.Synchronization.UpdateOrdersInstruction(sources),
					new POS.Data.Synchronization.UpdateOrderedItemsInstruction(data), 
					new POS.Data.Synchronization.AddOrderLogsInstruction(orderLogs),
					new POS.Data.Synchronization.AddOrderedItemLogsInstruction(itemLogs)) 
				) return null;

                for ( int i = 0; i < sources.Length; i++ )
                {
                    // Completed orders are stored at once and their online-order information is
                    // removed.
                    if ( (sources[i].State & RMS.Data.OrderStates.Completed) == RMS.Data.OrderStates.Completed ) 
                    {
                        HostHelper.StoreStates(new RMS.Data.OrderData[] {sources[i] }); // Store changes immediately
						
						POS.Automations.OnlineOrder.RemoveInformation(sources[i]);
                    }

                    var rootDataList = new List<RMS.Data.OrderedItemData>();

                    for ( int j = 0; j < data.Length; j++ )
                    {
                        // The comparison uses itemOrder because data[j].OrderID now points to the
                        // destination for moved items. Only items from orders with a table are
                        // collected for the print request.
                        var rootData = RMSDataCache<RMS.Data.OrderedItemData>.Retrive(data[j].ID);
                        
                        if (rootData != null && itemOrder[rootData.ID] == sources[i].ID && sources[i].TableID != 0) rootDataList.Add(data[j]);
                    }

                    // print orders deleted from other tables
                    if (rootDataList.Count > 0) HostHelper.PrintRequest(sources[i], rootDataList.ToArray(), true);
                }

                // Item states are stored, then orders and items are published to the synchronized
                // entities, after printing.
                HostHelper.StoreStates(data);
                SynchronizedEntity<RMS.Data.OrderData>.Update(sources);
                SynchronizedEntity<RMS.Data.OrderedItemData>.Update(data);
				
				return POS.Data.OrderResultData.Create(sources, data);
            } );
		}
	}

	/// <summary>
	/// 范具过贷远疹瓢稼山继授函
	/// </summary>
	public class POSItemFeeUpdateHandler_5_0_1000 : POS.Net.POSPrivateLanServiceHandler<POS.Data.OrderedItemExtraFeeUpdateData[], POS.Data.OrderResultData>
	{
		/// <summary>
		/// Sets the extra fee and discount of each listed item and shifts each order's total by the
		/// change in that item's amount. All entries must pass or the call returns null.
		/// </summary>
		protected override POS.Data.OrderResultData Process(POS.Business.Staff staff, int client, POS.Data.OrderedItemExtraFeeUpdateData[] items)
        {
			if( !POS.Net.Synchronizer.Ready || (items ?.Length ?? 0) == 0 ) return null;

            // These collections are created per call, before the lock is taken, and are used only
            // inside this call's lambda.
            var updatedItems = new Dictionary<ulong, RMS.Data.OrderedItemData>();
            var updatedOrders = new Dictionary<ulong, RMS.Data.OrderData>();
            var orderItems = new Dictionary<ulong, List<RMS.Data.OrderedItemData>>();

            var orderLogs  = new List<RMS.Data.OrderLog>();
            var itemLogs  = new List<RMS.Data.OrderedItemLog>();

			return POS.Net.Host.LockDataSynchronization<POS.Data.OrderResultData>(() => 
			{
                for ( int i = 0; i < items.Length; i++ )
                {
                    var data = items[i];

                    if( data == null ) return null; // Does not exist?

					// A repeated item is skipped, so only its first entry in the batch applies.
					if ( updatedItems.ContainsKey(data.Item.ID) ) continue;

                    // Rejects invalid entries, items whose table the client has not locked,
                    // blocked orders and non-table orders.
                    if( !(data.IsValid && Common.HostHelper.ClientHasLocks(client, data.Item.Order.Table) && (data.Item.Order.State & RMS.Data.OrderStates.QontractBlocked) <= 0) || data.Item.Order.TableID == 0 ) return null; // Editable?

                    // Staff does not hold modification permission?
                    if( data.Item.IsOnline ) // Online order
                    {
                        if ( !staff.IsAny(StaffPermissions.ManageOnlineOrders) ) return null; // Should have permission to discount on tablets
                    }
                    else // Local order
                    {
                        // For local items, either modification permission is enough, as IsAny is
                        // given both flags.
                        if ( !staff.IsAny(StaffPermissions.CanModifyItemOnline | StaffPermissions.CanModifyItemLocally) ) return null; // Should have permission to discount on local.
                    }

                    OrderedItemData rootData = updatedItems[data.Item.ID] = RMSDataCache<OrderedItemData>.RetriveClone(data.Item.ID);

                    // When free extra and discount are allowed, the two values are kept apart:
                    // ExtraFee takes only the PositiveFee of the given extra fee, and Discount
                    // takes only the NegativeFee of the given discount.
                    if ( Business.Configuration.AllowFreeExtraAndDiscount )
                    {
                        rootData.ExtraFee = data.ExtraFee == null ? null : data.ExtraFee.PositiveFee;
                        rootData.Discount = data.Discount == null ? null : data.Discount.NegativeFee;
                    }
                    else // must not be positive or negative
                    {
                        // Otherwise the two are first combined into one fee, and that single value
                        // is split into PositiveFee and NegativeFee, so the item stores the net
                        // effect.
                        var fee = data.ExtraFee + data.Discount;

                        rootData.ExtraFee = fee == null ? null : fee.PositiveFee;
                        rootData.Discount = fee == null ? null : fee.NegativeFee;
                    }

                    rootData.LastStaffID = staff.ID;

                    OrderData order;

                    if( updatedOrders.ContainsKey(rootData.OrderID) ) 
                    {
                        order = updatedOrders[rootData.OrderID];
                    }
                    else
                    {
                        order = updatedOrders[rootData.OrderID] = RMSDataCache<RMS.Data.OrderData>.RetriveClone(rootData.OrderID);

                        orderItems[rootData.OrderID] = new List<OrderedItemData>();
                    }
                    
                    orderItems[rootData.OrderID].Add(rootData);
                    
                    // This is the new line amount minus the item's previous checkout price. For
                    // instance, Scale 2, Price 5 and a net fee of 1 against an old checkout price
                    // of 10 gives a correction of 1.
                    var correction = rootData.Scale * rootData.Price + (rootData.ExtraFee + rootData.Discount) - data.Item.CheckoutPrice;

                    // An unchanged amount leaves the order untouched and unlogged, though the item
                    // is still saved and logged.
                    if( correction != decimal.Zero )
                    {
                        order.LastStaffID = staff.ID;
                        order.State |= RMS.Data.OrderStates.ExtraFeeModified;
                        order.TotalPrice = order.TotalPrice + correction ^ Configuration.DefaultCurrency;

                        orderLogs.Add(RMS.Data.OrderLog.Create(order, RMS.Data.OrderActions.ExtraFee, (String)(correction + (order.ExtraFee + order.Discount))));
                    }

                    // Both sides of the log start from a new AppliedFee, so the old and new fees
                    // are each written as one combined value.
                    itemLogs.Add(RMS.Data.OrderedItemLog.Create(rootData, RMS.Data.OrderedItemActions.ExtraFee, (String)(new AppliedFee() + data.Item.ExtraFee + data.Item.Discount) + " -> " + (String)(new AppliedFee() + rootData.ExtraFee + rootData.Discount)));
                }

                foreach( var pair in updatedOrders ) 
                {
                    // Checkout prices are recomputed once per order, from the changed items
                    // collected for that order.
                    pair.Value.CheckoutPrice = HostHelper.GetOrderCheckoutPriceWith(pair.Value, orderItems[pair.Key].ToArray()) ^ Configuration.DefaultCurrency;
                }

                var orders = updatedOrders.Values.ToArray();
                var updated = updatedItems.Values.ToArray();

				var now = RMSTime.UniqueUtcNow;

                foreach( var i in orders )
                    i.LastUpdate = now;

                foreach( var i in updated )
                    i.LastUpdate = now;

                foreach( var i in itemLogs )
                    i.ActionTime = now;

                foreach( var i in orderLogs )
                    i.ActionTime = now;

                // The orders and items are published only after the queue accepts all four
                // instructions.
                if( !POS.Net.Synchronizer.Queue( 
					new POS.Data.Synchronization.UpdateOrdersInstruction(orders),
					new POS.Data.Synchronization.UpdateOrderedItemsInstruction(updated), 
					new POS.Data.Synchronization.AddOrderedItemLogsInstruction(itemLogs),
					new POS.Data.Synchronization.AddOrderLogsInstruction(orderLogs)) 
				) return null;

                SynchronizedEntity<RMS.Data.OrderedItemData>.Update(updated);
                SynchronizedEntity<RMS.Data.OrderData>.Update(orders);

				return POS.Data.OrderResultData.Create(orders, updated);
            } );
		}
	}
	
	/// <summary>
	/// 范具过贷预核盘粒
	/// </summary>
	public class POSItemNoteUpdateHandler_5_0_1000 : POS.Net.POSPrivateLanServiceHandler<POS.Data.OrderedItemNoteUpdateData[], RMS.Data.OrderedItemData[]>
	{
		/// <summary>
		/// Replaces the note text of each listed item, logs the change in note count, and sends
		/// notes that were not on the item before to the shared note cache in the background.
		/// </summary>
		protected override RMS.Data.OrderedItemData[] Process(POS.Business.Staff staff, int client, POS.Data.OrderedItemNoteUpdateData[] items)
        {
			if( !POS.Net.Synchronizer.Ready || (items ?.Length ?? 0) == 0 ) return null;

            var updatedData = new Dictionary<ulong, RMS.Data.OrderedItemData>();
            var itemLogs   = new List<RMS.Data.OrderedItemLog>();
			
			return POS.Net.Host.LockDataSynchronization<RMS.Data.OrderedItemData[]>(() => 
			{
                for ( int i = 0; i < items.Length; i++ )
                {
                    var data = items[i];

                    if( data == null ) return null; // Does not exist?

					// A repeated item is skipped, so only its first entry in the batch applies.
					if ( updatedData.ContainsKey(data.Item.ID) ) continue;
                    
                    // Should be editable
                    if( !(Common.HostHelper.ClientHasLocks(client, data.Item.Order.Table) && data.IsValid && !data.Item.Order.IsDelivering) || data.Item.Order.TableID == 0 )
                        return null;

                    // Staff does not hold modification permission?
                    if( data.Item.IsOnline ) // Online order
                    {
                        // Unlike the fee and scale handlers, local items here need
                        // CanModifyItemLocally specifically.
                        if ( !staff.IsAny(StaffPermissions.ManageOnlineOrders) ) return null;
                    }
                    else // Local order
                    {
                        if ( !staff.IsAny(StaffPermissions.CanModifyItemLocally) ) return null;
                    }
    
                    // The dictionary value is the clone that is edited, despite the variable's
                    // name.
                    OrderedItemData originalData = updatedData[data.Item.ID] = RMSDataCache<OrderedItemData>.RetriveClone(data.Item.ID);
                    
                    // The notes are copied before NoteText is replaced, because Notes is read
                    // again afterwards and compared with this copy to find new notes.
                    String[] orgNotes = originalData.Notes;
                    if (orgNotes == null) orgNotes = new String[0];

                    originalData.NoteText   = data.NoteText;
                    originalData.LastStaffID = staff.ID;

                    // The log compares the live item's note count with the clone's count after the
                    // edit.
                    itemLogs.Add(RMS.Data.OrderedItemLog.Create(originalData, RMS.Data.OrderedItemActions.Notes, "" + data.Item.Notes.Length + " -> " + (originalData.Notes == null ? 0 : originalData.Notes.Length)));

                    // Add notes to cache
                    List<String> notes = new List<String>();
                    for( int j = 0; originalData.Notes != null && j < originalData.Notes.Length; j++ )
                    {
					    // Only notes absent from the old list are kept, so notes the item already
					    // had do not raise their cache hit count again.
					    if( !orgNotes.Contains(originalData.Notes[j]) )
                            notes.Add(originalData.Notes[j]); // contains new notes only
                    }

                    if (notes.Count > 0)
                    {
                        // Runs in the background and takes its own data lock, so it is not part of
                        // this batch and is not undone if the queue below fails.
                        UpdateNoteCacheASync(notes.ToArray());
                    }
                }

                var updated = new RMS.Data.OrderedItemData[updatedData.Count];
                updatedData.Values.CopyTo(updated, 0);
                
				// The unique timestamp, as the other handlers use: an update in the same 10 ms as the
				// item's last one would not count as newer and would be dropped.
				var now = RMSTime.UniqueUtcNow;

                foreach( var i in updated )
                    i.LastUpdate = now;

                foreach( var i in itemLogs )
                    i.ActionTime = now;
                
				// Items are published only after the queue accepts both instructions.
				if( !POS.Net.Synchronizer.Queue(
			        new POS.Data.Synchronization.UpdateOrderedItemsInstruction(updated), 
					new POS.Data.Synchronization.AddOrderedItemLogsInstruction(itemLogs)) 
				) return null;

                SynchronizedEntity<RMS.Data.OrderedItemData>.Update(updated);

                return updated;
            } );
        }
        
        /// <summary>
        /// Runs UpdateNoteCache in the background and, when a callback is given, passes it the
        /// result with null as the second argument.
        /// </summary>
        public static void UpdateNoteCacheASync(string[] notes, AsyncOperationCallback<RMS.Data.NoteData[]> handler = null)
        {
            Parallel.Start(() => 
            {
                var result = UpdateNoteCache(notes);

                if (handler != null) handler(result, null);
            } );
        }

        /// <summary>
        /// Records each note text in the note cache and returns the created or updated records.
        /// </summary>
        public static RMS.Data.NoteData[] UpdateNoteCache(String[] data)
        {
            var result = new List<RMS.Data.NoteData>();

			return POS.Net.Host.LockDataSynchronization<RMS.Data.NoteData[]>(() => 
			{
                for (int i = 0; i < data.Length; i++)
                {
                    // With no match, a new note is created with a hit count of 1. Otherwise the
                    // first match is cloned, its hit count is increased and its update time is
                    // refreshed.
                    var found = POS.Business.Note.Search(data[i]);

                    if( found.Length == 0 )
                    {
                        var created = RMS.Data.NoteData.Create(Runtime.Identification<RMS.Data.NoteData>.GenerateUniqueIdentifier(), data[i], 1, RMSTime.UtcNow);

                        result.Add(created);
                    }
                    else
                    {
                        var root = RMSDataCache<RMS.Data.NoteData>.RetriveClone(found[0].ID);

                        root.HitCount++;
                        root.LastUpdate = RMSTime.UtcNow;

                        result.Add(root);
                    }
                }

                // With empty input nothing is queued and an empty array is returned. Cache changes
                // and trimming happen only after the queue accepts the notes.
                if ( result.Count > 0 && POS.Net.Synchronizer.Queue(
					new POS.Data.Synchronization.UpdateNotesInstruction(result.ToArray()))
				)
                {
                    SynchronizedEntity<RMS.Data.NoteData>.Update(result.ToArray());

                    // Keeps at most 100 cached notes: each pass removes the entry with the
                    // earliest LastUpdate, so with 102 entries the two least recently updated
                    // notes go.
                    while (Shark.Runtime.Cache<UInt64, RMS.Data.NoteData>.EntryCount > 100)
                    {
                        UInt64 oldestIndex = 0;
                        var oldestTime     = RMS.Runtime.RMSTime.UtcNow;

                        // The search starts from the current time, so only notes updated earlier
                        // than now can be picked as the oldest.
                        foreach (UInt64 index in Shark.Runtime.Cache<UInt64, RMS.Data.NoteData>.Indexes)
                        {
                            var note = Shark.Runtime.Cache<UInt64, RMS.Data.NoteData>.Retrive(index);

                            if ((object)note != null && note.LastUpdate < oldestTime)
                            {
                                oldestIndex = index;
                                oldestTime = note.LastUpdate;
                            }
                        }

						Shark.Runtime.Cache<UInt64, RMS.Data.NoteData>.Delete(oldestIndex);
                    }
                }

                return result.ToArray();
            } );
        }
	}
	
	/// <summary>
	/// 范具过贷比寇倔函范瓢晌馆化
	/// </summary>
	public class POSItemScaleGetHandler_5_0_1000 : POS.Net.POSPrivateLanServiceHandler<string, decimal>
	{
		/// <summary>
		/// Returns a scale reading fetched from a local service; the staff, client and data
		/// arguments are not used.
		/// </summary>
		protected override decimal Process(POS.Business.Staff staff, int client, string data)
        {
            // Sends a "System.Scale" request to the loopback address on port 2802, with an empty
            // string and 0M as the remaining arguments.
            return Communicator.Request<decimal>(new IPEndPoint(IPAddress.Loopback, 2802), "System.Scale", "", 0M);
		}
	}
	
	/// <summary>
	/// 范具过贷范瓢畔曲逼拂
	/// </summary>
	public class POSItemScaleUpdateHandler_5_0_1000 : POS.Net.POSPrivateLanServiceHandler<POS.Data.OrderedItemScaleUpdateData[], POS.Data.OrderResultData>
	{
		/// <summary>
		/// Sets a new scale on each listed item and adjusts each order's total and checkout price
		/// the same way the fee handler does. All entries must pass or the call returns null.
		/// </summary>
		protected override POS.Data.OrderResultData Process(POS.Business.Staff staff, int client, POS.Data.OrderedItemScaleUpdateData[] items)
        {
			if( !POS.Net.Synchronizer.Ready || (items ?.Length ?? 0) == 0 ) return null;

            var updatedItems = new Dictionary<ulong, RMS.Data.OrderedItemData>();
            var updatedOrders = new Dictionary<ulong, RMS.Data.OrderData>();
            var orderItems = new Dictionary<ulong, List<RMS.Data.OrderedItemData>>();

            var orderLogs  = new List<RMS.Data.OrderLog>();
            var itemLogs  = new List<RMS.Data.OrderedItemLog>();

            return POS.Net.Host.LockDataSynchronization<POS.Data.OrderResultData>(() => 
            {
                for( int i = 0; i < items.Length; i++ )
                {
                    var data = items[i];

                    if( data == null ) return null; // Does not exist?

					if ( updatedItems.ContainsKey(data.Item.ID) ) continue;

                    // Uses the same editability checks as the fee handler: a valid entry, a locked
                    // table, an order that is not blocked, and a table order.
                    if( !(data.IsValid && Common.HostHelper.ClientHasLocks(client, data.Item.Order.Table) && (data.Item.Order.State & RMS.Data.OrderStates.QontractBlocked) <= 0) || data.Item.Order.TableID == 0 ) return null; // Editable?

                    // Staff does not hold modification permission?
                    if( data.Item.IsOnline ) // Online order
                    {
                        if ( !staff.IsAny(StaffPermissions.ManageOnlineOrders) ) return null; // Should have permission to change scales on tablets
                    }
                    else // Local order
                    {
                        if ( !staff.IsAny(StaffPermissions.CanModifyItemOnline | StaffPermissions.CanModifyItemLocally) ) return null; // Should have permission to change scales on local.
                    }

                    // The clone is stored before it is edited, so repeats are skipped and the
                    // edits reach the queued instruction.
                    OrderedItemData rootData = updatedItems[data.Item.ID] = RMSDataCache<OrderedItemData>.RetriveClone(data.Item.ID);

                    rootData.Scale = data.Scale;
                    rootData.LastStaffID = staff.ID;

                    OrderData order;

                    if( updatedOrders.ContainsKey(rootData.OrderID) ) 
                    {
                        order = updatedOrders[rootData.OrderID];
                    }
                    else
                    {
                        order = updatedOrders[rootData.OrderID] = RMSDataCache<RMS.Data.OrderData>.RetriveClone(rootData.OrderID);

                        orderItems[rootData.OrderID] = new List<OrderedItemData>();
                    }
                    
                    orderItems[rootData.OrderID].Add(rootData);

                    // The new amount uses the new scale. For instance, Price 5 with the scale
                    // going from 2 to 3, no fees and an old checkout price of 10 gives a
                    // correction of 5. The order is then flagged ExtraFeeModified, as in the fee
                    // handler.
                    var correction = rootData.Scale * rootData.Price + (rootData.ExtraFee + rootData.Discount) - data.Item.CheckoutPrice;

                    if( correction != decimal.Zero )
                    {
                        order.LastStaffID = staff.ID;
                        order.State |= RMS.Data.OrderStates.ExtraFeeModified;

                        order.TotalPrice = order.TotalPrice + correction ^ Configuration.DefaultCurrency;

                        orderLogs.Add(RMS.Data.OrderLog.Create(order, RMS.Data.OrderActions.ExtraFee, (String)(correction + (order.ExtraFee + order.Discount))));
                    }
                    
                    // The log records the old scale from the live item and the new scale from the
                    // clone.
                    itemLogs.Add(RMS.Data.OrderedItemLog.Create(rootData, RMS.Data.OrderedItemActions.Scale, "" + data.Item.Scale + " -> " + rootData.Scale));
                }

                foreach( var pair in updatedOrders ) 
                {
                    // Checkout prices are recomputed once per touched order, from the items
                    // collected for it.
                    pair.Value.CheckoutPrice = HostHelper.GetOrderCheckoutPriceWith(pair.Value, orderItems[pair.Key].ToArray()) ^ Configuration.DefaultCurrency;
                }

                var orders = new RMS.Data.OrderData[updatedOrders.Count];
                var updated = new RMS.Data.OrderedItemData[updatedItems.Count];

                updatedOrders.Values.CopyTo(orders, 0);
                updatedItems.Values.CopyTo(updated, 0);

				var now = RMSTime.UniqueUtcNow;
                
                foreach( var i in orders )
                    i.LastUpdate = now;

                foreach( var i in updated )
                    i.LastUpdate = now;
                
                foreach( var i in itemLogs )
                    i.ActionTime = now;

                foreach( var i in orderLogs )
                    i.ActionTime = now;

                // Nothing is published unless all four instructions are queued.
                if( !POS.Net.Synchronizer.Queue( 
					new POS.Data.Synchronization.UpdateOrdersInstruction(orders),
					new POS.Data.Synchronization.UpdateOrderedItemsInstruction(updated), 
					new POS.Data.Synchronization.AddOrderedItemLogsInstruction(itemLogs),
					new POS.Data.Synchronization.AddOrderLogsInstruction(orderLogs)) 
				) return null;

                SynchronizedEntity<RMS.Data.OrderedItemData>.Update(updated);
                SynchronizedEntity<RMS.Data.OrderData>.Update(orders);

				return POS.Data.OrderResultData.Create(orders, updated);
            } );
		}
	}
}
