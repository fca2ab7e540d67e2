/*
 * Refreshes the cached image of a staff member when the cache entry is older than the staff
 * record's LastUpdate. The bytes come from RMS when logged in, otherwise from the LAN host when
 * one is known. A missing or empty result is logged as an error and yields false. A successful
 * store is stamped with the record's LastUpdate and also refreshes the "staff:image" timestamp.
 */
using System;
using POS.Business;
using POS.Data;
using POS.Data.Synchronization;
using POS.Net;
using POS.Runtime;
using RMS.Common;
using RMS.Data;
using RMS.Net;
using RMS.Runtime;
using Shark.Components;
using Shark.Net;
using Shark.Utilities;

namespace POS.Services
{
    public class POSStaffImageLoadHandler_5_0_1000 : ServiceHandler<StaffData, bool>
    {

        protected override int ComputeIdentifier(ServiceRequestInfo<StaffData> request)
        {
            return request.Data?.ID.GetHashCode() ?? 0;
        }

        protected override bool Process(ServiceRequestInfo<StaffData> info)
        {
            if (info.Data == null) return false;

            // A missing entry counts as GlobalSettings.BeginOfTime, so a record with any later
            // LastUpdate triggers a load. Once the image is stored with that LastUpdate, the same
            // record is not loaded again.
            if (RMSStateCache<byte[]>.GetLastModifiedUtc("staff:image:" + info.Data.ID, GlobalSettings.BeginOfTime) < info.Data.LastUpdate)
            {
                byte[] data = null;
                if (RMSCommunicator.IsLoggedIn)
                {
                    data = RMSCommunicator.Request <ulong, byte[]>("RMS.Staff.Image:Get", info.Data.ID, new byte[0]);
                }
                else if (POS.Net.Client.HostEndPoint != null)
                {
                    data = POS.Net.Client.RequestCasual<byte[]>("POS.Staff.Image.Get_5_0_1000", info.Data.ID, new byte[0]);
                }

                // This branch is also reached when neither RMS nor a host endpoint is available,
                // since data stays null. The error goes to the Host or Client log depending on
                // login state.
                if (data == null || data.Length == 0)
                {
                    if (RMSCommunicator.IsLoggedIn)
                    {
                        Log<POS.Net.Host>.Error("Staff image is not loaded", "Staff: " + info.Data.Name + " (#" + info.Data.ID + ")");
                    }
                    else
                    {
                       Log<POS.Net.Client>.Error("Staff image is not loaded", "Staff: " + info.Data.Name + " (#" + info.Data.ID + ")");
                    }
                    return false;
                }

                // A false result from the cache update falls through to the final false without
                // logging.
                if (RMSStateCache<byte[]>.Update("staff:image:" + info.Data.ID, data, info.Data.LastUpdate))
                {
                    if (RMSCommunicator.IsLoggedIn)
                    {
                        Log<POS.Net.Host>.Information("Staff image is loaded", "Staff: " + info.Data.Name + " (#" + info.Data.ID + ")");
                    }
                    else
                    {
                        Log<POS.Net.Client>.Information("Staff image is loaded", "Staff: " + info.Data.Name + " (#" + info.Data.ID + ")");
                    }

                    RMSStateCache<DateTime>.Update("staff:image", RMSTime.UtcNow);
                    return true;
                }
            }
            return false;
        }
    }
}
