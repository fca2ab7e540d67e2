/*
 * Moves selected ordered items from a source table's order to a target table's order, creating the
 * target order when the target table has none. After permission, lock and state checks, it
 * re-prices both orders and stamps them, the moved items and their logs with one shared time. It
 * then queues order, log and item instructions to the synchronizer. Only when queuing succeeds are
 * the cached entities updated and a move request printed. Every rejection returns null.
 */
using System;
using System.Collections.Generic;
using POS.Business;
using POS.Common;
using POS.Data;
using POS.Data.Synchronization;
using POS.Net;
using POS.Runtime;
using RMS.Common;
using RMS.Data;
using RMS.Net;
using RMS.Runtime;
using Shark.Runtime;

namespace POS.Services
{
    public class POSOrderSplitHandler_5_0_1000:POSPrivateLanServiceHandler<OrderSplitData, OrderResultData>
    {
        protected override OrderResultData Process(Staff staff, int client, OrderSplitData data)
        {

            if (!Synchronizer.Ready) return null;

            if (!data.IsValid) return null;

            return Host.LockDataSynchronization(() =>
                {
                    // The client must hold locks on both tables and the staff needs General
                    // permission. An online-only group on either side or a locked source order
                    // also rejects the move.
                    if (!Common.HostHelper.ClientHasLocks(client, new[] { data.Source, data.Target })
                        || !staff.IsAny(StaffPermissions.General)
                        || (data.Source.Group?.IsOnlineOnly ?? false)
                        || (data.Target.Group?.IsOnlineOnly ?? false)
                        || (data.Source.Order.State & OrderStates.IsLocked) > 0
                        )
                    {
                        return null;
                    }

                    OrderData target;

                    // A new target order gets per-order fees looked up at local time (UTC plus
                    // Configuration.TimeZoneOffset hours) and a BeginOfTime creation time. That
                    // creation time is replaced by the shared timestamp further down.
                    if (data.Target.Order == null)
                    {
                        //
                        // New order for target    
                        //
                        target = OrderData.Create(Identification<OrderData>.GenerateUniqueIdentifier(),
                            data.Target.ID,
                            HostHelper.GetApplyingFeesAt(RMSTime.UtcNow.AddHours(Configuration.TimeZoneOffset), FeeTypes.PerOrder),
                            null,
                            null,
                            staff.ID,
                            null, RMSTime.BeginOfTime);

                        if (target == null) return null;
                    }
                    else
                    {
                        //
                        // Update target's order
                        //
                        if ((data.Target.Order.State & OrderStates.IsLocked) > 0)
                        {
                            return null;
                        }
                        target = RMSDataCache<OrderData>.RetriveClone(data.Target.Order.ID);
                    }

                    //
                    // Prepare items
                    //

                    var items = new List<OrderedItemData>();
                    var itemsLogs = new List<OrderedItemLog>();
                    var source = data.Source.Order;
                    // Text of the form "<source name> -> <target name>", attached to every item
                    // move log and to the order move and target settle logs.
                    var comment = data.Source.Name + " -> " + data.Target.Name;
                    var sorder = RMSDataCache<OrderData>.RetriveClone(source.ID);
                    var total = new Price();
                    for (var i = 0; i < data.Items.Length; i++)
                    {
                        // Skips null, invalid or canceled entries and any item whose order is not
                        // the source order, so only items of the source order are moved.
                        if (!(data.Items[i] != null && data.Items[i].IsValid && !data.Items[i].IsCanceled && data.Items[i].Order.ID == source.ID))
                        {
                            continue;
                        }

                        var item = data.Items[i].CloneData();
                        item.OrderID = target.ID;
                        item.LastStaffID = staff.ID;

                        // The item is flagged Moved and its value is added to total as Scale *
                        // Price + ExtraFee + Discount; for Scale 2, Price 5, ExtraFee 1 and
                        // Discount 0 that adds 11.
                        item.State |= OrderedItemStates.Moved;

                        //
                        //  Calculates total sum of products
                        //

                        total +=
                            (item.Scale * item.Price +
                            (item.ExtraFee + item.Discount));

                        items.Add(item);
                        itemsLogs.Add(OrderedItemLog.Create(item, OrderedItemActions.Moved, comment));
                    }

                    // The sum is combined with Configuration.DefaultCurrency through the Price ^
                    // operator, the same way as every price written below.
                    total ^= Configuration.DefaultCurrency;

                    if (items.Count == 0) return null;

                    sorder.State |= OrderStates.IsClosed | OrderStates.IsMoved;

                    // When the moved count equals the source's item count the source is emptied,
                    // so it is also settled and received and no longer open; moving 3 of 3 items
                    // does this, while 2 of 3 leaves it open.
                    if (source.Items.Length == items.Count)
                    {
                        sorder.State |= OrderStates.IsSettled | OrderStates.IsReceived;
                        sorder.State &= ~OrderStates.IsOpen;
                    }

                    sorder.LastStaffID = staff.ID;
                    // C# binds - and + tighter than ^, so the difference is computed first and
                    // then combined with the default currency; the target below gains the same
                    // total.
                    sorder.TotalPrice = sorder.TotalPrice - total ^ Configuration.DefaultCurrency;
                    // HostHelper recomputes the checkout prices with the moved items taken out of
                    // the source and added to the target.
                    sorder.CheckoutPrice =
                        HostHelper.GetOrderCheckoutPriceWithout(sorder, items.ToArray()) ^ Configuration.DefaultCurrency;

                    target.State |= OrderStates.IsReceived | OrderStates.IsMerged;
                    target.LastStaffID = staff.ID;
                    target.TotalPrice = target.TotalPrice + total ^ Configuration.DefaultCurrency;
                    target.CheckoutPrice =
                        HostHelper.GetOrderCheckoutPriceWith(target, items.ToArray()) ^ Configuration.DefaultCurrency;

                    // One unique timestamp is shared by both orders, every moved item and every
                    // item log, so all records of this move carry the same LastUpdate or
                    // ActionTime.
                    var time = RMSTime.UniqueUtcNow;
                    sorder.LastUpdate = target.LastUpdate = time;
                    if (target.CreationTime == RMSTime.BeginOfTime)
                        target.CreationTime = time;
                    foreach (var item in items)
                    {
                        item.LastUpdate = time;
                    }
                    foreach (var il in itemsLogs)
                    {
                        il.ActionTime = time;
                    }

                    // If queuing fails, null is returned before the cached entities are updated,
                    // states are stored or anything is printed. The source's settle and receive
                    // logs are non-null only when the source was fully emptied.
                    if (!Synchronizer.Queue(
                        new UpdateOrdersInstruction(sorder, target),
                        new AddOrderLogsInstruction(
                            OrderLog.Create(sorder, OrderActions.Moved, comment),
                            sorder.State.HasFlag(OrderStates.IsSettled) ? OrderLog.Create(sorder, OrderActions.Settled) : null,
                            sorder.State.HasFlag(OrderStates.IsSettled) ? OrderLog.Create(sorder, OrderActions.Received) : null,
                            OrderLog.Create(target, OrderActions.Settled, comment),
                            OrderLog.Create(sorder, OrderActions.Selected, items.Count + " -> " + total),
                            OrderLog.Create(target, OrderActions.Created, items.Count + " -> " + total),
                            sorder.State.HasFlag(OrderStates.IsSettled) ? OrderLog.Create(sorder, OrderActions.Received) : null),
                        new UpdateOrderedItemsInstruction(items.ToArray()),
                        new AddOrderedItemLogsInstruction(itemsLogs))) return null;

                    var result = OrderResultData.Create(sorder, target, items);

                    // Order states are stored only for a source that became settled.
                    if (sorder.State.HasFlag(OrderStates.IsSettled))
                        HostHelper.StoreStates(sorder);

                    SynchronizedEntity<OrderData>.Update(result.Orders);
                    SynchronizedEntity<OrderedItemData>.Update(result.Items);

                    //
                    // Print
                    //
                    HostHelper.PrintMoveRequest(Cache<ulong, StaffData>.Retrive(staff.ID),
                        RMSTime.UtcNow,
                        Cache<ulong, TableData>.Retrive(sorder.TableID),
                        Cache<ulong, TableData>.Retrive(target.TableID),
                        result.Items);

                    return result;
                });
        }
    }
}
