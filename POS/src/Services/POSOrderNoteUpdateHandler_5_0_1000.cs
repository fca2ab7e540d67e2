/*
 * Replaces the note text of an offline order under the synchronization lock and queues the change
 * with a log of the old and new lengths.
 */
namespace POS.Services {
using Data = POS.Data;
using POS;
using POS.Common;
using POS.Runtime;
using Net = POS.Net;
using Business = POS.Business;
using POS.Data.Synchronization;
using Commom = POS.Common;
using RMS.Data;
using RMS.Runtime;

public class POSOrderNoteUpdateHandler_5_0_1000 : Net.POSPrivateLanServiceHandler <Data.OrderNoteUpdateData, OrderData> {
  protected override OrderData Process(Business.Staff staff, int client, Data.OrderNoteUpdateData data) {
    return Net.Host.LockDataSynchronization(() => {
      // All checks run inside the lock: the synchronizer must be ready, the request valid, the
      // staff allowed to order and the client holding the table's lock.
      if (!Net.Synchronizer.Ready || !data.IsValid || !staff.IsAny(StaffPermissions.CanOrder) || !Common.HostHelper.ClientHasLocks(client, data.Order.Table)) return null;
      // Online orders are refused here, so their note text can change only through other handlers.
      if (data.Order.IsOnline) return null;
      var target = RMSDataCache<OrderData>.RetriveClone(data.Order.ID);
      target.NoteText = data.NoteText;
      target.LastStaffID = staff.ID;
      target.LastUpdate = RMSTime.UniqueUtcNow;
      // If store operation failed
      if (!Net.Synchronizer.Queue(
        new UpdateOrdersInstruction(target),
        new AddOrderLogsInstruction(OrderLog.Create(target, OrderActions.NoteChanged, (data.Order.NoteText == null ? 0 : data.Order.NoteText.Length) + " -> " + (target.NoteText == null ? 0 : target.NoteText.Length)))
      )) return null;
      Business.SynchronizedEntity<OrderData>.Update(target);
      return target;
    });
  }
}
}
