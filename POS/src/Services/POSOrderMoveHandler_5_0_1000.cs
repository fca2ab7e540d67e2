/*
 * Moves an order and its unpaid items from one table to another under the synchronization lock.
 * The client must lock both tables, the order must not be delivering, and an offline table cannot
 * move to an online one. Online orders need delivery permission and must be accepted. Moving an
 * online order to an offline table also requires no fees and no positive service percentage. The
 * order gets the new table id and is queued with a move log, together with the moving items and
 * their logs.
 */
namespace POS.Services {
using System;
using System.Linq;
using System.Collections.Generic;
using Common = POS.Common;
using Data = POS.Data;
using POS;
using POS.Common;
using Business = POS.Business;
using POS.Runtime;
using Net = POS.Net;
using POS.Data.Synchronization;
using RMS.Runtime;
using Shark.Runtime;
using RMS.Data;

public class POSOrderMoveHandler_5_0_1000 : Net.POSPrivateLanServiceHandler<Data.OrderMoveData, Data.OrderResultData> {
  protected override Data.OrderResultData Process(Business.Staff staff, int client, Data.OrderMoveData data) {
    if (!Net.Synchronizer.Ready || !data.IsValid) return null;
    var items = data.Order.Items;
    return Net.Host.LockDataSynchronization(() => {
      if (!Common.HostHelper.ClientHasLocks(client, data.From, data.To) || data.Order.IsDelivering) return null;
      if (data.To.IsOnline && !data.From.IsOnline) return null;
      if (data.Order.IsOnline) {
        if (!staff.IsAny(StaffPermissions.CanOrderDelivery) || !data.Order.IsAccepted) return null;
        if (!data.To.IsOnline) {
          // The order's fees must leave its total unchanged.
          if (data.Order.TotalPrice + data.Order.Fees != data.Order.TotalPrice) return null;
          double servicePercentage = 1;
          // TryParse overwrites the initial 1 and sets 0 on failure, so only a parsed positive
          // fifth note line refuses the move.
          if (double.TryParse(data.Order.NoteText.Split(new[] { "\n" }, StringSplitOptions.None).ElementAtOrDefault(4), out servicePercentage) && servicePercentage > 0) return null;
        }
      } else {
        if (!staff.IsAny(StaffPermissions.CanOrder)) return null;
      }
      var targetOrder = RMSDataCache<OrderData>.RetriveClone(data.OrderIdentifier.ID);
      // Paid is always cleared, and Accepted is cleared only when the destination table is
      // offline.
      targetOrder.State &= ~OrderStates.Paid;
      if (!data.To.IsOnline) {
        targetOrder.State &= ~OrderStates.Accepted;
      }
      targetOrder.State |= OrderStates.Moved;
      targetOrder.LastStaffID = staff.ID;
      targetOrder.TableID = data.To.ID;
      var allData = new List<OrderedItemData>();
      var allLogs = new List<OrderedItemLog>();
      var action = data.From.Name + " -> " + data.To.Name;
      for (int i = 0; i < items.Length; i++) {
        // Paid items are left untouched: they get no moving flag and no log.
        if (items[i].HasAnyState(OrderedItemStates.Payed)) continue;
        // Make sure state is changed before copy
        // Since copy is dirty checked according to mod count
        var newItem = RMSDataCache<OrderedItemData>.RetriveClone(items[i].ID);
        newItem.State |= OrderedItemStates.Moving;
        newItem.LastStaffID = staff.ID;
        allData.Add(newItem);
        // Prepare log
        allLogs.Add(OrderedItemLog.Create(newItem, OrderedItemActions.ItemMoved, action));
      }
      // Data validation
      var stime = RMSTime.UniqueUtcNow;
      targetOrder.LastUpdate = stime;
      foreach (var item in allData) {
        item.LastUpdate = stime;
      }
      foreach (var log in allLogs) {
        log.ActionTime = stime;
      }
      // When no item is moved, the item instructions are passed as null and only the order is
      // updated.
      if (!Net.Synchronizer.Queue(
        new UpdateOrdersInstruction(targetOrder),
        new AddOrderLogsInstruction(OrderLog.Create(targetOrder, OrderActions.Moved, action)),
        allData.Count > 0 ? new UpdateOrderedItemsInstruction(allData.ToArray()) : null,
        allData.Count > 0 ? new AddOrderedItemLogsInstruction(allLogs) : null
      )) return null;
      Business.SynchronizedEntity<OrderData>.Update(targetOrder);
      Business.SynchronizedEntity<OrderedItemData>.Update(allData.ToArray());
      Common.HostHelper.PrintMoveRequest(Cache<ulong, StaffData>.Retrive(staff.ID), RMSTime.UtcNow, Cache<ulong, TableData>.Retrive(data.From.ID), Cache<ulong, TableData>.Retrive(data.To.ID), allData.ToArray());
      return Data.OrderResultData.Create(targetOrder, allData);
    });
  }
}
}
