/*
 * Returns the stored state flags of the ordered item whose ID is the request data, through
 * HostHelper.GetStoredItemState, with no permission check.
 */
using System;
using Shark.Components;
using RMS.Data;
using POS.Business;
using POS.Common;
using POS.Net;

namespace POS.Services
{
	public class POSItemStateGetHandler_5_0_1000 : POSPrivateLanServiceHandler<UInt64, OrderedItemStates>
	{
		protected override OrderedItemStates Process(Staff staff, Int32 client, UInt64 data)
		{
			return HostHelper.GetStoredItemState(data);
		}
	}
}
