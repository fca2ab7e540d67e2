/*
 * Logs out the terminal's current staff when the requested identifier matches it, clearing the
 * current staff and all table locks. A null identifier counts as success and a mismatch as
 * failure.
 */
using POS.Business;
using POS.Data;
using POS.Data.Synchronization;
using POS.Net;
using POS.Runtime;
using RMS.Data;
using RMS.Net;
using Shark.Net;
using RMS.Common;

namespace POS.Services
{
    public class POSStaffLogoutHandler_5_0_1000 : POSPublicLanServiceHandler<Identifier, bool>
    {
        protected override bool Process(Connection connection, Identifier data)
        {
            if (data == null) return true;

            if (Staff.Current?.ID == data.ID)
            {
                Staff._Current = null;
                Table._ClearTableLocks();
                return true;
            }

            return false;
        }
    }
}
