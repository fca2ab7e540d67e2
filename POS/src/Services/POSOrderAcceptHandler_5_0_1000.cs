/*
 * Marks an online order as Accepted by a staff member holding the OnlineOrders permission. It runs
 * under the synchronization lock, queues the order update with a log entry, and then updates the
 * local entity.
 */
using System;
using System.Collections.Generic;
using Shark;
using Shark.Runtime;
using RMS.Data;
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
	public class POSOrderAcceptHandler_5_0_1000 : POSPrivateLanServiceHandler<Identifier, OrderData>
	{
		protected override OrderData Process(Staff staff, Int32 client, Identifier data)
		{
			if (!Synchronizer.Ready)
				return null;

			return Host.LockDataSynchronization(() =>
			{
				Order order = Order.Get(data);

				// Unknown or non-online orders give null. An already accepted order returns its
				// cached data without a permission check, so repeated accept calls give the same
				// result.
				if (order == null || !order.IsOnline)
					return null;
				else if (order.State.HasFlag(OrderStates.Accepted))
					return Cache<UInt64, OrderData>.Retrive(order.ID);
				else if (!staff.IsAny(StaffPermissions.OnlineOrders))
					return null;

				OrderData data2 = RMSDataCache<OrderData>.RetriveClone(order.ID);

				data2.State |= OrderStates.Accepted;
				data2.LastStaffID = staff.ID;
				data2.LastUpdate = RMSTime.UniqueUtcNow;

				// Queueing happens before the local update; on failure, nothing is changed and
				// null is returned.
				if (!Synchronizer.Queue(new UpdateOrdersInstruction(data2), new AddOrderLogsInstruction(OrderLog.Create(data2, OrderActions.Update, OrderStates.Accepted.ToString()))))
					return null;

				BusinessEntity<Order, OrderData>.Update(data2);
				return data2;
			});
		}
	}
}
