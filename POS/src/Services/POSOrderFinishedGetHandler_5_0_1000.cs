/*
 * Returns one page of finished orders for a day, using the request's limit and offset, or an empty
 * array without delivery or backup-order access.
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

public class POSOrderFinishedGetHandler_5_0_1000 : Net.POSPrivateLanServiceHandler<Data.FinishedOrderQueryData, Business.FinishedOrder[]> {
  protected override Business.FinishedOrder[] Process(Business.Staff staff, int client, Data.FinishedOrderQueryData data) {
    if (!staff.IsAny(StaffPermissions.CanDelivery | StaffPermissions.CanAccessBackupOrders)) return new Business.FinishedOrder[0];
    return Commom.HostHelper.GetFinishedOrders(data.Day, data.Limit, data.Offset);
  }
}
}
