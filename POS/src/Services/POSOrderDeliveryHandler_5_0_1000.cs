/*
 * Marks an online order as being delivered and prints it for delivery. An unknown or offline order
 * is refused before the synchronization lock is taken. An order already flagged as delivering
 * returns its cached data without being queued or printed again; this check comes before the
 * permission check. Otherwise a clone gets the delivering flag and is queued with a state-change
 * log. Only after the queue accepts it is the order updated locally and sent to the online-order
 * printer.
 */
namespace POS.Services {
using Data = POS.Data;
using POS;
using POS.Runtime;
using Net = POS.Net;
using Business = POS.Business;
using POS.Data.Synchronization;
using Commom = POS.Common;
using RMS.Data;
using Shark.Runtime;
using RMS.Runtime;

public class POSOrderDeliveryHandler_5_0_1000 : Net.POSPrivateLanServiceHandler<Data.Identifier, OrderData> {
  protected override OrderData Process(Business.Staff staff, int client, Data.Identifier id) {
    if (!Net.Synchronizer.Ready) return null;
    var order = Business.BusinessEntity<Business.Order, OrderData>.Get(id);
    if (!(order?.IsOnline ?? false)) return null;
    return Net.Host.LockDataSynchronization(() => {
      if ((order.State & OrderStates.Delivering) > 0) return Cache<ulong, OrderData>.Retrive(order.ID);
      if (!staff.IsAny(StaffPermissions.CanOrderDelivery)) return null;
      var data = RMSDataCache<OrderData>.RetriveClone(order.ID);
      data.State |= OrderStates.Delivering;
      data.LastStaffID = staff.ID;
      data.LastUpdate = RMSTime.UniqueUtcNow;
      // If store operation failed
      if (!Net.Synchronizer.Queue(
        new UpdateOrdersInstruction(data),
        new AddOrderLogsInstruction(OrderLog.Create(data, OrderActions.StateChanged, (OrderStates.Delivering).ToString()))
      )) return null;
      Business.SynchronizedEntity<OrderData>.Update(data);
      // Print request
      var items = Business.BusinessEntity<Business.Order, OrderData>.Get(data.ID).Items;
      var data2 = new OrderedItemData[items.Length];
      // Each item's current data is read from the cache so the print shows the items as they are
      // stored.
      for (int i = 0; i < data2.Length; i++) data2[i] = Cache<ulong, OrderedItemData>.Retrive(items[i].ID);
      Commom.HostHelper.PrintOnlineOrder(data, data2);
      return data;
    });
  }
}
}
