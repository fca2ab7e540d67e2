/*
 * Replaces the extra fee and discount of an existing order and recomputes its checkout price under
 * the synchronization lock. Orders that are invalid, have table id 0 or are delivering are
 * refused. Online orders need the delivery-order permission, while other orders need order or
 * delivery permission. The client must also hold the table's lock. The updated clone is queued
 * with a log showing the old and new combined fees, then updated locally.
 */
namespace POS.Services {
using Data = POS.Data;
using POS;
using POS.Common;
using POS.Runtime;
using Net = POS.Net;
using Business = POS.Business;
using POS.Data.Synchronization;
using RMS.Data;
using Shark;
using Shark.Runtime;
using RMS.Runtime;
using Commom = POS.Common;
using Settings = POS.Business.Configuration;

public class POSOrderFeeUpdateHandler_5_0_1000 : Net.POSPrivateLanServiceHandler <Data.OrderExtraFeeUpdateData, OrderData> {
  protected override OrderData Process(Business.Staff staff, int client, Data.OrderExtraFeeUpdateData data) {
    if (!Net.Synchronizer.Ready) return null;
    return Net.Host.LockDataSynchronization(() => {
      if (!data.IsValid || data.Order.TableID == 0 || (data.Order.State & OrderStates.Delivering) > 0) return null;
      if (data.Order.IsOnline) {
        if (!staff.IsAny(StaffPermissions.CanOrderDelivery)) return null;
      } else {
        if (!staff.IsAny(StaffPermissions.CanOrder | StaffPermissions.CanDelivery)) return null;
      }
      // The combined fee from before the change is kept only for the log text.
      var oFees = new AppliedFee() + data.Order.ExtraFee + data.Order.Discount;
      var table = data.Order.Table;
      if (!Common.HostHelper.ClientHasLocks(client, table)) {
        return null;
      } else {
        var target = data.Order.CloneData();
        target.State |= OrderStates.FeeChanged;
        target.LastStaffID = staff.ID;
        // The fees follow the same rule as item creation: kept apart in free mode, otherwise
        // netted into one positive or one negative part.
        if (Settings.AllowFreeExtraAndDiscount) {
          target.ExtraFee = data.Extra?.PositiveFee;
          target.Discount = data.Discount?.NegativeFee;
        } else {
          var all = data.Extra + data.Discount;
          target.ExtraFee = all?.PositiveFee;
          target.Discount = all?.NegativeFee;
        }
        var nFees = new AppliedFee() + target.ExtraFee + target.Discount;
        // The checkout price is recomputed from the clone so it reflects the new fees.
        target.CheckoutPrice = Commom.HostHelper.GetOrderCheckoutPrice(target) ^ Settings.DefaultCurrency;
        target.LastUpdate = RMSTime.UniqueUtcNow;
        // If store operation failed
        if (!Net.Synchronizer.Queue(
          new UpdateOrdersInstruction(target),
          new AddOrderLogsInstruction(OrderLog.Create(target, OrderActions.FeeChanged, (string)oFees + " -> " + (string)nFees))
        )) return null;
        Business.SynchronizedEntity<OrderData>.Update(target);
        return target;
      }
    });
  }
}
}
