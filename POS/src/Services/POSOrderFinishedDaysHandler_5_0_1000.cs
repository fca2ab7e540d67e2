/*
 * Returns the days that have finished orders, or an empty array without delivery or backup-order
 * access; the string argument is not used.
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
using System;

public class POSOrderFinishedDaysHandler_5_0_1000 : Net.POSPrivateLanServiceHandler<string, DateTime[]> {
  protected override DateTime[] Process(Business.Staff staff, int client, string data) {
    if (!staff.IsAny(StaffPermissions.CanDelivery | StaffPermissions.CanAccessBackupOrders)) return new DateTime[0];
    return Commom.HostHelper.GetFinishedOrderDays();
  }
}
}
