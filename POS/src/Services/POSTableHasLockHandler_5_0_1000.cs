/*
 * Answers whether this terminal holds all locks on the requested table; its name matches the
 * service string the table-lock handler requests.
 */
using POS.Business;
using POS.Data;
using POS.Data.Synchronization;
using POS.Net;
using POS.Runtime;
using RMS.Data;
using RMS.Net;
using Shark.Net;

namespace POS.Services
{
    public class POSTableHasLockHandler_5_0_1000 : POSPublicLanServiceHandler<Identifier, bool>
    {
        protected override bool Process(Connection connection, Identifier data)
        {
            return Table._HasAllLocks(data);
        }
    }
}
