/*
 * Returns a staff member's gross amount for a time range: zero in the default currency when income
 * is hidden and the staff lacks CloseBook, otherwise the RMS service's answer or a local
 * computation.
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
    public class POSStaffGrossAmountHandler_5_0_1000 : POSPrivateLanServiceHandler<StaffGrossAmountRequestData,Price>
    {
        protected override Price Process(Staff staff, int clientID, StaffGrossAmountRequestData data)
        {
            if (Configuration.HideIncomeMode && !staff.IsAny(StaffPermissions.CloseBook))
                return Price.Create(0, Configuration.DefaultCurrency);

            var result=RMS.Net.RMSCommunicator.Request<StaffGrossAmountRequestData, Price>("Coffee.GetStaffGrossAmount", data, Price.Create(-1));

            // -1 is the fallback passed to Request, so a failed call and a real -1 both lead to
            // the local HostHelper computation.
            if (result == -1)
            {
                result = HostHelper.GetGrossAmount(staff, data.FromTime, data.ToTime);
            }

            return result;
        }
    }
}
