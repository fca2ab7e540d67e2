/*
 * Creates a new order for a table from a client request, together with one ordered item per
 * requested menu item. The work runs inside the host's data-synchronization lock. Each item is
 * priced in the default currency and gets an ordered log, plus logs for its scale, fee and note
 * when these differ from the defaults. The order, items and logs share one unique timestamp and
 * are queued to the synchronizer as a single batch. Only after the batch is accepted are local
 * entities updated, notes cached and a print request sent; any failed check returns null.
 */
namespace POS.Services {
using System.Collections.Generic;
using System.Linq;
using Common = POS.Common;
using Business = POS.Business;
using Data = POS.Data;
using RMS.Data;
using POS;
using POS.Common;
using POS.Runtime;
using Net = POS.Net;
using POS.Data.Synchronization;
using RMS.Runtime;
using Shark.Runtime;
using Settings = POS.Business.Configuration;

public class POSOrderCreateHandler_5_0_1000 : Net.POSPrivateLanServiceHandler <Data.OrderCreateData, Data.OrderResultData> {
  protected override Data.OrderResultData Process(Business.Staff staff, int client, Data.OrderCreateData data) {
    // These checks run before the lock is taken, and null tells the client the request was
    // refused.
    if (!Net.Synchronizer.Ready || !data.IsValid) return null;
    return Net.Host.LockDataSynchronization(() => {
      // The client must hold the table's lock, the staff must have every flag in CanOrder, and
      // tables in an online-only group are refused; a null Group counts as not online-only.
      if (!Common.HostHelper.ClientHasLocks(client, data.Table) || !staff.IsAll(StaffPermissions.CanOrder) || (data.Table.Group?.IsOnlineOnly ?? false)) return null;
      // creationTime is UTC shifted by the configured offset in hours, and is used only to choose
      // which fees apply at that moment.
      var now = RMSTime.UtcNow; var creationTime = now.AddHours(Settings.TimeZoneOffset);
      // Fees applied to this order
      var fees = data.Items == null || data.Items.Length == 0 ? new AppliedFee[0] : Common.HostHelper.GetApplyingFeesAt(creationTime, FeeTypes.PerItemOrder);
      // Create order
      var order = OrderData.Create(Identification<OrderData>.GenerateUniqueIdentifier(), data.Table.ID, Common.HostHelper.GetApplyingFeesAt(creationTime, FeeTypes.PerOrder), null, null, staff.ID, null, RMSTime.BeginOfTime);
      // Store orders
      var orders = new List<OrderedItemData>();
      var notes = new List<string>();
      var logs = new List<OrderedItemLog>();
      // Calculate need data
      Price price = new Price();
      // With a null item list the loop is skipped, so the order is created empty and no item
      // instructions, logs or print follow.
      if (data.Items != null)
      for (var i = 0; i < data.Items.Length; i++) {
        // Find out menu item
        var menuData = RMSDataCache<MenuItemData>.RetriveClone(data.Items[i].MenuItemID);
        // Menu ids missing from the cache are skipped, and the order is still created with the
        // remaining items.
        if (menuData == null) continue;
        // Converting before the item is built puts every item price in the default currency, so
        // the running total adds like with like.
        menuData.Price.ChangeTo(Settings.DefaultCurrency);
        // Load target item data
        var item = OrderedItemData.Create(Identification<OrderedItemData>.GenerateUniqueIdentifier(), order, menuData, data.Items[i], staff, fees, RMSTime.BeginOfTime);
        // A null result from Create drops the item without failing the order.
        if (item == null) continue;
        // Free mode keeps only the positive part of the extra and the negative part of the
        // discount. Otherwise the two are netted first, so an extra of +10 and a discount of -4
        // end as an extra of +6 and no negative discount.
        if (Settings.AllowFreeExtraAndDiscount) {
          item.ExtraFee = item.ExtraFee?.PositiveFee;
          item.Discount = item.Discount?.NegativeFee;
        } else {
          var total = new AppliedFee() + item.ExtraFee + item.Discount;
          item.ExtraFee = total.PositiveFee;
          item.Discount = total.NegativeFee;
        }
        // Update target data
        orders.Add(item);
        logs.Add(OrderedItemLog.Create(item, OrderedItemActions.ItemOrderred, null));
        // The line price is scale times unit price plus the net fee. For scale 2, price 5 and no
        // fees it is 10, which differs from 5 and so leads to a scale log below.
        var price2 = item.Scale * item.Price + (item.ExtraFee + item.Discount);
        // Detail logs are written only when the line price differs from the unit price, and each
        // one records the change from the default (scale 1, fee 0%).
        if (price2 != item.Price) {
          if (item.Scale != 1) logs.Add(OrderedItemLog.Create(item, OrderedItemActions.ScaleChanged, "1 -> " + item.Scale));
          if (Price.Create(1) + (item.ExtraFee + item.Discount) != 0) logs.Add(OrderedItemLog.Create(item, OrderedItemActions.ExtraChanged, "0% -> " + (string)(item.ExtraFee + item.Discount)));
        }
        price += price2;
        // The note count is logged as a change from zero, and the notes are gathered so they can
        // be cached once the save succeeds.
        if (item.Notes.Length != 0) {
          logs.Add(OrderedItemLog.Create(item, OrderedItemActions.NoteChanged, "0 -> " + item.Notes.Length));
          notes.AddRange(item.Notes);
        }
      }
      order.TotalPrice = price ^ Settings.DefaultCurrency;
      // TotalPrice is set first because the checkout helper receives this same order object.
      order.CheckoutPrice = Common.HostHelper.GetOrderCheckoutPriceWith(order, orders.ToArray()) ^ Settings.DefaultCurrency;
      var result = Data.OrderResultData.Create(order, orders);
      // Data validation
      price ^= Settings.DefaultCurrency;
      // A single unique timestamp stamps the order, every item and every log, so they all record
      // the same creation and update time.
      var time = RMSTime.UniqueUtcNow;
      order.CreationTime = order.LastUpdate = time;
      foreach (var item in orders) {
        item.CreationTime = item.LastUpdate = time;
      }
      foreach (var log in logs) log.ActionTime = time;
      // When the order has no items, the item-count log and the item instructions are passed as
      // null. The count log reads as count then total, for example "3 -> " followed by the price
      // text. If the queue refuses the batch, nothing local is touched and null is returned.
      if (!Net.Synchronizer.Queue(
        new CreateOrderInstruction(order),
        new AddOrderLogsInstruction(OrderLog.Create(order, OrderActions.Created, null)),
        orders.Count > 0 ? new AddOrderLogsInstruction(OrderLog.Create(order, OrderActions.ItemCountChanged, orders.Count + " -> " + (string)price)) : null,
        orders.Count > 0 ? new CreateOrderedItemsInstruction(result.Items) : null,
        orders.Count > 0 ? new AddOrderedItemLogsInstruction(logs) : null
      )) return null;
      // Local entities are updated only after the queue has accepted the batch.
      Business.SynchronizedEntity<OrderData>.Update(result.Orders);
      Business.SynchronizedEntity<OrderedItemData>.Update(result.Items);
      // The collected notes are handed to the item-note handler's cache update.
      if (notes.Count > 0) POSItemNoteUpdateHandler_5_0_1000.UpdateNoteCacheASync(notes.ToArray(), null);
      // Print order
      if (orders.Count > 0) Common.HostHelper.PrintRequest(order, orders.ToArray(), false);
      return result;
    });
  }
}
}
