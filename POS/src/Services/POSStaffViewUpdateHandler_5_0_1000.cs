/*
 * Registers the printing group found by the requested identifier as the one the calling staff
 * member views, and returns the Host's result.
 */
using POS.Business;
using POS.Common;
using POS.Data;
using POS.Data.Synchronization;
using POS.Net;
using POS.Runtime;
using RMS.Data;
using RMS.Net;

namespace POS.Services
{
    public class POSStaffViewUpdateHandler_5_0_1000 : POSPrivateLanServiceHandler<Identifier, bool>
    {
        protected override bool Process(Staff staff, int clientID, Identifier id)
        {
            return POS.Net.Host.RegisterViewingPrintingGroup(staff, POS.Business.PrintingGroup.Get(id));
        }
    }
}
