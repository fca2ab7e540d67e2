/*
 * Adds menu items to an existing order on the host. It checks locks, order state and permission,
 * builds new ordered items with fees and logs, recomputes the order's totals, then queues the
 * changes for synchronization before updating caches, printing and note storage, all inside
 * Host.LockDataSynchronization.
 */
using POS.Business;
using POS.Common;
using POS.Data;
using POS.Data.Synchronization;
using POS.Net;
using POS.Runtime;
using RMS.Data;
using RMS.Runtime;
using Shark;
using Shark.Net;
using Shark.Runtime;
using System.Collections.Generic;

namespace POS.Services
{
  public class POSItemAddHandler_5_0_1000: POSPrivateLanServiceHandler<OrderedItemAddData, OrderResultData>
  {
    protected override OrderResultData Process(Staff staff, int client, OrderedItemAddData data)
    {
      if(!Synchronizer.Ready || !data.IsValid)
        return null;

      return Host.LockDataSynchronization(() =>
      {
        var order = data.Order;

        // The calling client must hold the lock on the order's table, the order must not be
        // delivering and the staff needs the AddOrderedItem permission.
        if(!Common.HostHelper.ClientHasLocks(client, order.Table)
          || order.IsDelivering
          || !staff.IsAny(StaffPermissions.AddOrderedItem))
          return null;

        // The client's checkpoint is older than the order, so nothing is added; instead it
        // receives the host's current copy of the order and of each item that order lists.
        if(data.CheckPoint < order.LastUpdate)
        {
          var items = order.Items;
          var foos = new OrderedItemData[items.Length];

          for(int i = 0; i < items.Length; ++i)
            foos[i] = Cache<ulong, OrderedItemData>.Retrive(items[i].ID);

          return OrderResultData.Create(new[] { Cache<ulong, OrderData>.Retrive(data.Order.ID) }, foos);
        }

        var orderedItems = new List<OrderedItemData>();
        var orderedItemComments = new List<OrderedItemLog>();

        var notes = new List<string>();

        var total = new Price();

        var now = RMSTime.UtcNow;
        // Fees are selected at shop-local time, UTC plus Configuration.TimeZoneOffset hours.
        var appliedFees = HostHelper.GetApplyingFeesAt(now.AddHours(Configuration.TimeZoneOffset), FeeTypes.OrderedItem);
        for(int i = 0; i < data.Items.Length; ++i)
        {
          var menuItem = RMSDataCache<MenuItemData>.RetriveClone(data.Items[i].MenuItemID);
          if(menuItem is null)
            continue;

          menuItem.Price.ChangeTo(Configuration.DefaultCurrency);
          var item = OrderedItemData.Create(Identification<OrderedItemData>.GenerateUniqueIdentifier(), data.Order, menuItem, data.Items[i], staff, appliedFees, RMS.Runtime.RMSTime.BeginOfTime);
          if(item is null)
            continue;

          // When allowed, the extra fee keeps only its positive part and the discount only its
          // negative part; otherwise both are summed into one net fee that is then split, so a
          // larger discount cancels the extra fee into a single net discount.
          if(Configuration.AllowFreeExtraAndDiscount)
          {
            item.ExtraFee = item.ExtraFee?.PositiveFee;
            item.Discount = item.Discount?.NegativeFee;
          }
          else
          {
            var fee = new AppliedFee() + item.ExtraFee + item.Discount;
            item.ExtraFee = fee.PositiveFee;
            item.Discount = fee.NegativeFee;
          }

          if(data.Order.State.HasFlag(OrderStates.ServiceRequired))
            item.State |= OrderedItemStates.Served;

          orderedItems.Add(item);
          orderedItemComments.Add(OrderedItemLog.Create(item, staff, OrderedItemActions.Add, item.LastUpdate, null));
          // The line price is the scaled unit price plus the fees; whenever that differs from the
          // unit price a price change is logged.
          var price = item.Scale * item.Price + (item.ExtraFee + item.Discount);


          if(price != item.Price)
            orderedItemComments.Add(OrderedItemLog.Create(item, OrderedItemActions.PriceChange, "0% -> " + (string)(item.ExtraFee + item.Discount)));

          total += price;

          if(item.Notes.Length > 0)
          {
            notes.AddRange(item.Notes);
            orderedItemComments.Add(OrderedItemLog.Create(item, OrderedItemActions.NoteChange, "0 -> " + (item.Notes.Length)));
          }
        }

        // Nothing is saved when every requested item was skipped.
        if(orderedItems.Count == 0)
          return null;

        var newOrder = RMSDataCache<OrderData>.RetriveClone(data.OrderIdentifier.ID);
        newOrder.State |= OrderStates.ItemFormChanged;

        // The order total and checkout price are recomputed with the new items and converted to
        // the default currency.
        newOrder.TotalPrice = (newOrder.TotalPrice + total) ^ Configuration.DefaultCurrency;

        newOrder.CheckoutPrice = HostHelper.GetOrderCheckoutPriceWith(newOrder, orderedItems.ToArray()) ^ Configuration.DefaultCurrency;
        newOrder.LastStaffID = staff.ID;

        total ^= Configuration.DefaultCurrency;

        // One timestamp is stamped on the order, each new item's LastUpdate and CreationTime, and
        // each item log, so all of them line up.
        var now2 = RMSTime.UniqueUtcNow;
        newOrder.LastUpdate = now2;
        foreach(var orderedItem in orderedItems)
        {
          var o = orderedItem;

          orderedItem.LastUpdate = now = now2;
          o.CreationTime = now;
        }

        foreach(var foo in orderedItemComments)
        {
          foo.ActionTime = now2;
        }

        // If the synchronizer rejects the batch, null is returned before the caches, printing or
        // notes are touched.
        if(!Synchronizer.Queue(new SyncInstruction[]
          {
            new UpdateOrdersInstruction(newOrder),
            new AddOrderLogsInstruction(OrderLog.Create(newOrder, OrderActions.ItemChange, orderedItems.Count + " -> " + (string)newOrder.CheckoutPrice)),
            new CreateOrderedItemsInstruction(orderedItems.ToArray()),
            new AddOrderedItemLogsInstruction(orderedItemComments),
          }))
          return null;

        var result = OrderResultData.Create(newOrder, orderedItems);

        SynchronizedEntity<OrderData>.Update(result.Orders);
        SynchronizedEntity<OrderedItemData>.Update(result.Items);

        if(result.Items.Length > 0)
          HostHelper.PrintRequest(newOrder, result.Items, false);

        if(notes.Count > 0)
          POSItemNoteUpdateHandler_5_0_1000.UpdateNoteCacheASync(notes.ToArray(), null);

        return result;
      });
    }
  }
}
