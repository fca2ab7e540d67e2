/*
 * Adds state flags to ordered items for a staff member. When the added flags include Serving, it
 * also marks an order Served once every one of its items is either in this request or already
 * served. All work runs inside Host.LockDataSynchronization on cloned cache data, and every change
 * is stamped with one UniqueUtcNow time. Changes are queued to the Synchronizer first; only if
 * that succeeds are they written to the business entities and the served orders printed. The
 * handler returns null when the synchronizer is not ready, the data is invalid, RegisterIn
 * permission is missing or queueing fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Shark;
using Shark.Components;
using Shark.Net;
using Shark.Runtime;
using Shark.Utilities;
using RMS.Common;
using RMS.Data;
using RMS.Net;
using RMS.Runtime;
using POS.Automations;
using POS.Business;
using POS.Common;
using POS.Data;
using POS.Data.Synchronization;
using POS.Net;
using BusinessTable = POS.Business.Table;

namespace POS.Services
{
	public class POSItemStateAddHandler_5_0_1000 : POSPrivateLanServiceHandler<OrderedItemStateAddData, OrderResultData>
	{
		protected override OrderResultData Process(Staff staff, Int32 clientID, OrderedItemStateAddData data)
		{
			if (!Synchronizer.Ready || !data.IsValid)
				return null;

			return Host.LockDataSynchronization(() =>
			{
				if (!staff.IsAny(StaffPermissions.RegisterIn))
					return null;

				List<OrderedItemData> items = new List<OrderedItemData>();
				List<OrderedItemLog> logs = new List<OrderedItemLog>();
				List<UInt64> itemIDs = new List<UInt64>();
				Dictionary<UInt64, OrderData> orders = new Dictionary<UInt64, OrderData>();
				Dictionary<UInt64, OrderedItemData[]> orderItems = new Dictionary<UInt64, OrderedItemData[]>();

				foreach (var itemInfo in data.Items)
				{
					// Duplicate IDs in the request are handled once, because itemIDs records each
					// accepted item.
					if (itemIDs.Contains(itemInfo.ID))
						continue;

					OrderedItemData item = RMSDataCache<OrderedItemData>.RetriveClone(itemInfo.ID);
					OrderData order = (item == null ? null : RMSDataCache<OrderData>.RetriveClone(item.OrderID));

					// Items missing from the cache, or whose order is missing, are skipped without
					// error.
					if (order == null)
						continue;

					// An order becomes a Served candidate only when Serving is among the added
					// flags and the order is flagged NeedsStaffServe.
					if (data.State.HasFlag(OrderedItemStates.Serving) && !orders.ContainsKey(item.OrderID))
					{
						if (order != null && order.State.HasFlag(OrderStates.NeedsStaffServe))
							orders[order.ID] = order;
					}

					// Flags are OR-ed in, so states the item already has are never cleared.
					item.State |= data.State;

					// Only orders on a real table (TableID not 0) record the staff member and get
					// an item log. Table-0 items only get a one-second LastUpdate bump, which the
					// shared time stamp below replaces.
					if (order.TableID != 0)
					{
						item.LastStaffID = staff.ID;
					}
					else
					{
						item.LastUpdate = item.LastUpdate.AddSeconds(1);
					}

					items.Add(item);
					itemIDs.Add(item.ID);

					if (order.TableID != 0)
						logs.Add(OrderedItemLog.Create(item, OrderedItemActions.Update, data.State.ToString()));
				}

				UInt64[] oids = new UInt64[orders.Count];
				orders.Keys.CopyTo(oids, 0);

				List<OrderLog> orderLogs = new List<OrderLog>();
				for (Int32 index = 0; index < oids.Length; index++)
				{
					Order order = Order.Get(oids[index]);
					OrderedItem[] orderedItems = OrderedItem.Get(order);
					OrderedItemData[] orderItemData = new OrderedItemData[orderedItems.Length];
					// An order with no items is never marked Served. Example: for an order with
					// three items, two in this request and one already served, isServed stays
					// true; if the third item were unserved, the loop would break on it.
					Boolean isServed = orderedItems.Length > 0;
					for (Int32 ii = 0; ii < orderedItems.Length; ii++)
					{
						if (!itemIDs.Contains(orderedItems[ii].ID) && !orderedItems[ii].IsServed)
						{
							isServed = false;
							break;
						}
						// The collected item data is kept in orderItems and passed to the printer
						// for each served order.
						orderItemData[ii] = Cache<UInt64, OrderedItemData>.Retrive(orderedItems[ii].ID);
					}

					if (isServed)
					{
						orders[oids[index]].State |= OrderStates.Served;
						orders[oids[index]].LastStaffID = staff.ID;
						orderItems[oids[index]] = orderItemData;
						orderLogs.Add(OrderLog.Create(orders[oids[index]], OrderActions.Update, OrderStates.Served.ToString()));
					}
					else
					{
						// Orders that are not fully served are dropped, so they are neither
						// updated nor printed.
						orders.Remove(oids[index]);
					}
				}

				OrderData[] ods = new OrderData[orders.Count];
				orders.Values.CopyTo(ods, 0);

				DateTime time = RMSTime.UniqueUtcNow;
				foreach (OrderedItemData item in items)
					item.LastUpdate = time;
				foreach (OrderData item in ods)
					item.LastUpdate = time;
				foreach (OrderedItemLog item in logs)
					item.ActionTime = time;
				foreach (OrderLog item in orderLogs)
					item.ActionTime = time;

				// The order-update and order-log instructions are passed as null when there is
				// nothing to send. If queueing fails, nothing has been changed locally.
				if (!Synchronizer.Queue(new UpdateOrderedItemsInstruction(items.ToArray()), ods.Length == 0 ? null : new UpdateOrdersInstruction(ods), new AddOrderedItemLogsInstruction(logs.ToArray()), orderLogs.Count <= 0 ? null : new AddOrderLogsInstruction(orderLogs.ToArray())))
					return null;

				BusinessEntity<OrderedItem, OrderedItemData>.Update(items.ToArray());
				BusinessEntity<Order, OrderData>.Update(ods);
				for (Int32 index = 0; index < ods.Length; index++)
				{
					HostHelper.PrintOnlineOrder(ods[index], orderItems[ods[index].ID]);
				}

				return OrderResultData.Create(ods, items.ToArray());
			});
		}
	}
}
