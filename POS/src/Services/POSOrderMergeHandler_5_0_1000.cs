namespace POS.Services {
using System;
using System.Linq;
using System.Collections.Generic;
using Data = POS.Data;
using POS;
using POS.Common;
using Shark.Runtime;
using POS.Runtime;
using Net = POS.Net;
using Business = POS.Business;
using POS.Data.Synchronization;
using RMS.Runtime;
using Common = POS.Common;
using RMS.Data;
using Settings = POS.Business.Configuration;

public class POSOrderMergeHandler_5_0_1000 : Net.POSPrivateLanServiceHandler<Data.OrderMergeData, Data.OrderResultData> {
  protected override Data.OrderResultData Process(Business.Staff staff, int client, Data.OrderMergeData data) {
    if (!Net.Synchronizer.Ready || !data.IsValid) return null;
    // The item list is read from the request before the lock is taken.
    var items = data.Source.Items;
    return Net.Host.LockDataSynchronization(() => {
      if (!Common.HostHelper.ClientHasLocks(client, data.Source.Table, data.Target.Table) || data.Source.IsDelivering || data.Target.IsDelivering) return null;
      if (data.Source.IsOnline && data.Target.IsOnline) {
        if (!staff.IsAny(StaffPermissions.CanOrderDelivery)) return null;
        if (data.Target.IsWaiting != data.Source.IsWaiting) return null;
        // The notes are split on newlines and compared line by line at indexes 1 to 3.
        var sNotes = data.Source.NoteText.Split(new[] { "\n" }, StringSplitOptions.None);
        var tNotes = data.Target.NoteText.Split(new[] { "\n" }, StringSplitOptions.None);
        // Adding each order's fees to a price of 1 compares the fees by their effect rather than
        // by object.
        if (sNotes[1] != tNotes[1] || sNotes[2] != tNotes[2] || sNotes[3] != tNotes[3] || Price.Create(1) + data.Source.Fees != Price.Create(1) + data.Target.Fees) return null;
      } else {
        if (data.Source.IsOnline) {
          if (!staff.IsAny(StaffPermissions.CanOrderDelivery)) return null;
          // The source's fees must leave its total unchanged.
          if (data.Source.TotalPrice + data.Source.Fees != data.Source.TotalPrice) return null;
          double servicePercentage = 0;
          // The fifth note line is read as a number, and a positive value refuses the merge. A
          // missing or non-numeric line lets it through.
          if (double.TryParse(data.Source.NoteText.Split(new[] { "\n" }, StringSplitOptions.None).ElementAtOrDefault(4), out servicePercentage) && servicePercentage > 0) return null;
        } else {
          if (!staff.IsAny(StaffPermissions.CanOrder)) return null;
        }
        // This refuses any online target outside the both-online case.
        if (data.Target.IsOnline) return null;
      }
      var allData = new List<OrderedItemData>();
      var allLogs = new List<OrderedItemLog>();
      var action = data.Source.Table.Name + " -> " + data.Target.Table.Name;
      var price = new Price();
      // Invalid items are skipped. Each kept clone is marked as moving, reassigned to the target
      // order and added to the moved total.
      for (int i = 0; i < items.Length; i++) {
        if (!items[i].IsValid) continue;
        var newItem = items[i].CloneData();
        newItem.State |= OrderedItemStates.Moving;
        newItem.LastStaffID = staff.ID;
        newItem.OrderID = data.Target.ID;
        price += newItem.Scale * newItem.Price + (newItem.ExtraFee + newItem.Discount);
        allData.Add(newItem);
        // Prepare log
        allLogs.Add(OrderedItemLog.Create(newItem, OrderedItemActions.ItemMoved, action));
      }
      price ^= Settings.DefaultCurrency;
      // With no valid items, null is returned before any order is changed.
      if (allData.Count == 0) return null;
      var source = data.Source.CloneData();
      var target = data.Target.CloneData();
      // The source is flagged merged, closed and empty, and its modified flag is cleared.
      source.State |= OrderStates.Merged | OrderStates.Closed | OrderStates.Empty;
      source.State &= ~OrderStates.Modified;
      target.State |= OrderStates.Merged | OrderStates.ItemsChanged;
      // The target's own fees are reset to empty fee objects before its checkout price is
      // recomputed with the moved items.
      target.ExtraFee = new AppliedFee();
      target.Discount = new AppliedFee();
      // In C#, + binds tighter than ^, so the two totals are summed first and the sum is then
      // combined with the default currency.
      target.TotalPrice = target.TotalPrice + source.TotalPrice ^ Settings.DefaultCurrency;
      target.CheckoutPrice = Common.HostHelper.GetOrderCheckoutPriceWith(target, allData.ToArray()) ^ Settings.DefaultCurrency;
      source.TotalPrice = Price.Create(0, Settings.DefaultCurrency);
      source.CheckoutPrice = Price.Create(0, Settings.DefaultCurrency);
      source.LastStaffID = target.LastStaffID = staff.ID;
      // Data validation
      var stime = RMSTime.UniqueUtcNow;
      // One timestamp marks both orders, every moved item and every item log.
      source.LastUpdate = target.LastUpdate = stime;
      foreach (var item in allData) {
        item.LastUpdate = stime;
      }
      foreach (var log in allLogs) {
        log.ActionTime = stime;
      }
      // Store data
      // If store operation failed
      if (!Net.Synchronizer.Queue(
        new UpdateOrdersInstruction(source, target),
        new AddOrderLogsInstruction(
          OrderLog.Create(source, OrderActions.Merged, action),
          OrderLog.Create(source, OrderActions.DeliverringFlagChanged, null),
          OrderLog.Create(target, OrderActions.Merged, action),
          OrderLog.Create(source, OrderActions.ItemsRemoved, allData.Count + " -> " + (string)price),
          OrderLog.Create(target, OrderActions.ItemCountChanged, allData.Count + " -> " + (string)price)
        ),
        new UpdateOrderedItemsInstruction(allData.ToArray()),
        new AddOrderedItemLogsInstruction(allLogs)
      )) return null;
      // The result holds the source, the target and the moved items.
      var result = Data.OrderResultData.Create(source, target, allData);
      // Only the source's state is passed to StoreStates.
      Common.HostHelper.StoreStates(new [] { source });
      Business.SynchronizedEntity<OrderData>.Update(result.Orders);
      Business.SynchronizedEntity<OrderedItemData>.Update(result.Items);
      // The move slip uses the cached staff and both tables as they are after the merge.
      Common.HostHelper.PrintMoveRequest(Cache<ulong, StaffData>.Retrive(staff.ID), RMSTime.UtcNow, Cache<ulong, TableData>.Retrive(source.TableID), Cache<ulong, TableData>.Retrive(target.TableID), result.Items);
      return result;
    });
  }
}
}
