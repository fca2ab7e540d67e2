/*
 * Checks out an order for a cashier. Every non-canceled item and the order itself are marked Paid,
 * and the order loses Unserved. The order is saved through HostHelper.SaveOrder and the changes
 * are then queued; if queueing fails, the saved record is deleted again. Optional printing, state
 * storage and entity updates follow only after a successful queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Shark;
using RMS.Data;
using RMS.Runtime;
using POS.Automations;
using POS.Business;
using POS.Common;
using POS.Data;
using POS.Data.Synchronization;
using POS.Net;

namespace POS.Services
{
	public class POSOrderCheckoutHandler_5_0_1000 : POSPrivateLanServiceHandler<OrderCheckoutData, OrderResultData>
	{
		protected override OrderResultData Process(Staff staff, Int32 client, OrderCheckoutData data)
		{
			if (!Synchronizer.Ready || !data.IsValid)
				return null;

			return Host.LockDataSynchronization(() =>
			{
				// The requesting client must hold locks on the order's table, and the staff member
				// needs Cash permission.
				if (!Common.HostHelper.ClientHasLocks(client, data.Order?.Table) || !staff.IsAny(StaffPermissions.Cash))
					return null;

				// Staff with working areas may check out only tables whose GroupID matches one of
				// them; staff with none may check out any table.
				UInt64 waID = (UInt64)(data.Order?.Table.GroupID ?? 0);
				if ((staff.WorkingAreas?.Length ?? 0) > 0 && staff.WorkingAreas.FirstOrDefault(i => i.ID == waID) == null)
					return null;

				OrderedItem[] items = data.Order.Items;
				// In bartender mode, every item must be Canceled or Serving, or the whole checkout
				// is refused.
				if (Configuration.UseBartenderMode)
				{
					for (Int32 index = 0; index < items.Length; index++)
					{
						if (!items[index].HasAnyState(OrderedItemStates.Canceled | OrderedItemStates.Serving))
							return null;
					}
				}

				List<OrderedItemData> items2 = new List<OrderedItemData>();
				List<OrderedItemLog> logs = new List<OrderedItemLog>();
				for (Int32 index = 0; index < items.Length; index++)
				{
					if (!items[index].IsCanceled)
					{
						OrderedItemData data2 = items[index].CloneData();
						data2.State |= OrderedItemStates.Paid;
						data2.LastStaffID = staff.ID;
						items2.Add(data2);
						logs.Add(OrderedItemLog.Create(data2, OrderedItemActions.Pay, (String)(data2.Price + (data2.ExtraFee + data2.Discount))));
					}
				}
				// An order whose items are all canceled cannot be checked out.
				if (items2.Count == 0)
					return null;

				OrderData data3 = data.Order.CloneData();
				data3.LastStaffID = staff.ID;
				data3.State |= OrderStates.Paid;
				data3.State &= ~OrderStates.Unserved;

				DateTime time = RMSTime.UniqueUtcNow;
				data3.LastUpdate = time;
				foreach (OrderedItemData item in items2)
					item.LastUpdate = time;
				foreach (OrderedItemLog item in logs)
					item.ActionTime = time;

				// A null identifier means the save failed. Otherwise the identifier is used for
				// printing and for deleting the record if queueing fails.
				String nid = HostHelper.SaveOrder(data3, items2.ToArray());
				if (nid == null)
					return null;

				if (!Synchronizer.Queue(
					new UpdateOrdersInstruction(data3),
					new AddOrderLogsInstruction(OrderLog.Create(data3, OrderActions.Checkout, items2.Count + "/" + data.ItemCount + " -> " + (String)data.TotalPrice + "/" + (String)data.CheckoutPrice)),
					new UpdateOrderedItemsInstruction(items2.ToArray()),
					new AddOrderedItemLogsInstruction(logs)))
				{
					HostHelper.DeleteOrder(nid);
					return null;
				}

				if (data.Print)
				{
					HostHelper.PrintOrder(nid, false);
				}

				OrderResultData result = OrderResultData.Create(data3, items2);
				HostHelper.StoreStates(result.Orders);
				HostHelper.StoreStates(result.Items);
				BusinessEntity<Order, OrderData>.Update(result.Orders);
				BusinessEntity<OrderedItem, OrderedItemData>.Update(result.Items);
				OnlineOrder.RemoveInformation(data3);

				return result;
			});
		}
	}
}
