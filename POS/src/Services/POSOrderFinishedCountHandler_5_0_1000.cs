/*
 * Returns how many orders finished on the given date, or 0 when the staff has neither delivery nor
 * backup-order access.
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

public class POSOrderFinishedCountHandler_5_0_1000 : Net.POSPrivateLanServiceHandler<DateTime, int> {
  protected override int Process(Business.Staff staff, int client, DateTime data) {
    if (!staff.IsAny(StaffPermissions.CanDelivery | StaffPermissions.CanAccessBackupOrders)) return 0;
    return Commom.HostHelper.CountFinishedOrders(data);
  }
}
}
