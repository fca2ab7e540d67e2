/*
 * Cancels a table order under the synchronization lock. The order is marked Canceled, loses
 * Unserved and has its prices zeroed. Each live item is then either marked Canceled (mustBePrinted
 * true) or, when cancellation is too late, moved as a Free item into the order of table 0, which
 * is created if missing. All changes share one time stamp and are queued before anything else
 * happens. After that, the cancel request is printed for table orders, the states are stored, the
 * entities are updated and the online order information is removed.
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
using POS.Runtime;
using BusinessTable = POS.Business.Table;

namespace POS.Services
{
	public class POSOrderCancelHandler_5_0_1000 : POSPrivateLanServiceHandler<Identifier, OrderResultData>
	{
		protected override OrderResultData Process(Staff staff, Int32 client, Identifier orderIdentifier)
		{
			if (!Synchronizer.Ready)
				return null;

			Order order = Order.Get(orderIdentifier);

			// Orders without a table are rejected before the lock is taken; the items are read
			// outside the lock.
			if (order?.Table == null)
				return null;

			OrderedItem[] items = order.Items;

			return Host.LockDataSynchronization(() =>
			{
				Boolean mustBePrinted = true;

				// Staff with ForceCancel skip every check below, and mustBePrinted stays true.
				if (!staff.IsAny(StaffPermissions.ForceCancel))
				{
					// Without ForceCancel, orders on table 0 cannot be canceled.
					if (order.TableID == 0)
						return null;

					if (!order.IsOnline)
					{
						if (!staff.IsAny(StaffPermissions.Cancel))
							return null;

						// CancelablePeriod is compared in seconds. Example: with a period of 300,
						// an order or any live item that is 301 seconds old sends all items to the
						// free order instead of canceling them.
						if ((RMSTime.UtcNow - order.CreationTime).TotalSeconds >= Configuration.CancelablePeriod)
							mustBePrinted = false;

						if (mustBePrinted)
						{
							foreach (OrderedItem item in items)
							{
								if (item.IsCanceled)
									continue;

								if ((RMSTime.UtcNow - item.CreationTime).TotalSeconds >= Configuration.CancelablePeriod)
								{
									mustBePrinted = false;
									break;
								}
							}
						}
					}
					else
					{
						// If any working staff member holds OnlineOrders, only such staff may
						// cancel online orders; otherwise Cash permission is enough.
						if (Host.HasWorkingStaffWithAnyPermissions(StaffPermissions.OnlineOrders))
						{
							if (!staff.IsAny(StaffPermissions.OnlineOrders))
								return null;
						}
						else
						{
							if (!staff.IsAny(StaffPermissions.Cash))
								return null;
						}

						if (!OnlineOrder.IsCancelable(order))
							mustBePrinted = false;
					}
				}

				OrderData data = order.CloneData();

				data.State |= OrderStates.Canceled;
				data.State &= ~OrderStates.Unserved;
				data.TotalPrice = Price.Create(0M, Configuration.DefaultCurrency);
				data.CheckoutPrice = Price.Create(0M, Configuration.DefaultCurrency);
				data.LastStaffID = staff.ID;

				List<OrderedItemData> items2 = new List<OrderedItemData>();
				List<OrderedItemLog> logs = new List<OrderedItemLog>();
				List<OrderLog> logs2 = new List<OrderLog>();
				Price newItemsPrice = new Price();
				// The current order of table 0 is reused when it exists; otherwise it is created
				// on the first moved item.
				OrderData newOrder = BusinessEntity<BusinessTable, TableData>.Get(0)?.Order?.CloneData();

				for (Int32 index = 0; index < items.Length; index++)
				{
					if (!items[index].IsCanceled)
					{
						OrderedItemData data2 = items[index].CloneData();
						data2.LastStaffID = staff.ID;

						if (mustBePrinted)
						{
							data2.State |= OrderedItemStates.Canceled;
							logs.Add(OrderedItemLog.Create(data2, OrderedItemActions.Cancel, null));
						}
						else
						{
							if (newOrder == null)
							{
								// A new free order starts with BeginOfTime as its creation time,
								// which is replaced by the shared time stamp below.
								newOrder = OrderData.Create(Identification<OrderData>.GenerateUniqueIdentifier(), 0, staff.ID, "", RMSTime.BeginOfTime);
								newOrder.TotalPrice = Price.Create(0M, Configuration.DefaultCurrency);
								newOrder.CheckoutPrice = Price.Create(0M, Configuration.DefaultCurrency);
								logs2.Add(OrderLog.Create(newOrder, OrderActions.Add, null));
							}

							data2.State |= OrderedItemStates.Free;
							data2.OrderID = newOrder.ID;
							data2.NoteText = order.Table.Name;
							// Each moved item adds its price plus extra fee and discount to the
							// free order's total.
							newOrder.TotalPrice += (data2.Price + (data2.ExtraFee + data2.Discount));
							logs.Add(OrderedItemLog.Create(data2, OrderedItemActions.Free, order.Table.Name + " -> (x)"));
						}
						items2.Add(data2);
						// newItemsPrice sums every affected item in either branch and is written
						// into the AlterRequest log.
						newItemsPrice += (data2.Price + (data2.ExtraFee + data2.Discount));
					}
				}

				if (items2.Count > 0)
				{
					data.State |= OrderStates.Altered;
					logs2.Add(OrderLog.Create(data, OrderActions.AlterRequest, items2.Count + " -> " + (String)newItemsPrice));

					if (!mustBePrinted)
					{
						newOrder.CheckoutPrice = HostHelper.GetOrderCheckoutPriceWith(newOrder, items2.ToArray());
						logs2.Add(OrderLog.Create(newOrder, OrderActions.Alter, items2.Count.ToString()));
					}
				}

				logs2.Add(OrderLog.Create(data, OrderActions.Cancel, null));
				newItemsPrice ^= Configuration.DefaultCurrency;

				DateTime time = RMSTime.UniqueUtcNow;
				data.LastUpdate = time;
				foreach (OrderLog item in logs2)
					item.ActionTime = time;
				foreach (OrderedItemData item in items2)
					item.LastUpdate = time;
				foreach (OrderedItemLog item in logs)
					item.ActionTime = time;
				if (!mustBePrinted && items2.Count > 0)
				{
					newOrder.LastUpdate = time;
					if (newOrder.CreationTime == RMSTime.BeginOfTime)
						newOrder.CreationTime = time;
				}

				// The free order is sent only when items moved to it, and the items and item logs
				// only when any exist. A queue failure returns null before any local change.
				if (!Synchronizer.Queue(
					new UpdateOrdersInstruction(data),
					new AddOrderLogsInstruction(logs2),
					mustBePrinted || items2.Count <= 0 ? null : new UpdateOrdersInstruction(newOrder),
					items2.Count <= 0 ? null : new UpdateOrderedItemsInstruction(items2.ToArray()),
					items2.Count <= 0 ? null : new AddOrderedItemLogsInstruction(logs)))
					return null;

				OrderResultData result = OrderResultData.Create(data, items2);

				// The cancel request is printed only when items were affected and the order is on
				// a real table.
				if (items2.Count > 0 && data.TableID != default(UInt64))
					HostHelper.PrintRequest(data, items2.ToArray(), true);

				if (!mustBePrinted && items2.Count > 0)
					BusinessEntity<Order, OrderData>.Update(newOrder);

				HostHelper.StoreStates(result.Orders);
				HostHelper.StoreStates(result.Items);
				BusinessEntity<Order, OrderData>.Update(result.Orders);
				BusinessEntity<OrderedItem, OrderedItemData>.Update(result.Items);
				OnlineOrder.RemoveInformation(data);

				return result;
			});
		}
	}
}
