/*
 * Serves a staff member's cached image bytes, keyed "staff:image:" plus the staff id, and returns
 * an empty array when nothing is cached; the request identifier is the id's hash code.
 */
using System;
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
    public class POSStaffImageGetHandler_5_0_1000 : POSPublicLanServiceHandler<UInt64, byte[]>
    {
        public POSStaffImageGetHandler_5_0_1000()
            : base()
        { }

        protected override int ComputeIdentifier(NetworkServiceRequestInfo<ulong> request)
        {
            return request.Data.GetHashCode();
        }

        protected override byte[] Process(Connection connection, ulong id)
        {
            return RMS.Runtime.RMSStateCache<byte[]>.Retrive("staff:image:" + id, new byte[0]);
        }
    }
}
