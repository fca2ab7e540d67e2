/*
 * Returns the order state that HostHelper has stored for the requested order identifier, with no
 * permission or synchronizer checks.
 */
using System;
using POS.Business;
using POS.Data;
using POS.Data.Synchronization;
using POS.Net;
using POS.Runtime;
using RMS.Data;
using RMS.Net;

namespace POS.Services
{
    public class POSOrderStateGetHandler_5_0_1000:POSPrivateLanServiceHandler<UInt64,OrderStates>
    {
        protected override OrderStates Process(Staff staff, int client , ulong data)
        {
             return Common.HostHelper.GetStoredOrderState(data);
        }
    }
}
