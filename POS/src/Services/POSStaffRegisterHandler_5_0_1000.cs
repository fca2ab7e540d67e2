/*
 * Pairs a client device with a staff member, or unpairs it when no staff is given, and queues the
 * matching logout and login instructions to the synchronizer. The previous credential is read
 * before the synchronized block, and each queue call is retried until it succeeds.
 */
using System.Collections.Generic;
using POS.Business;
using POS.Data;
using POS.Data.Synchronization;
using POS.Net;
using POS.Runtime;
using Shark.Net;
using Shark.Runtime;
using RMS.Common;
using RMS.Data;
using RMS.Net;
using RMS.Runtime;
using RMS.Security;
using Shark.Utilities;
using System.Linq;

namespace POS.Services
{
    public class POSStaffRegisterHandler_5_0_1000 : POSPublicLanServiceHandler<StaffRegistrationData, LoginResult>
    {
        protected override LoginResult Process(Connection connection, StaffRegistrationData data)
        {
            var oldStaff = Host.GetCredential(data.ClientID);

            return Host.LockDataSynchronization(() =>
               {

                   if (data.Staff == null)
                   {
                       if (oldStaff != null)
                       {
                           if (Host.PairUp(data.ClientID, null))
                           {
                               // Each failed Queue call is followed by a 100 ms wait on the
                               // current thread; the loop has no retry limit.
                               while (!Synchronizer.Queue(new StaffLogoutInstruction(oldStaff.ID, RMSTime.UniqueUtcNow)))
                                   System.Threading.Thread.CurrentThread.Join(100);

                               return LoginResult.Successful;
                           }
                           else return LoginResult.Unknown;
                       }
                       else return LoginResult.Successful;
                   }


                   if (oldStaff != null)
                   {
                       while (!Synchronizer.Queue(new StaffLogoutInstruction(oldStaff.ID, RMSTime.UniqueUtcNow)))
                           System.Threading.Thread.CurrentThread.Join(100);
                   }

                   // The previous staff's logout is already queued when pairing fails here, so
                   // UnknownDevice is returned after that logout.
                   if (!Host.PairUp(data.ClientID, data.Staff)) return LoginResult.UnknownDevice;

                   while (!Synchronizer.Queue(new StaffLoginInstruction(data.Staff.ID, RMSTime.UniqueUtcNow)))
                       System.Threading.Thread.CurrentThread.Join(100);

                   return LoginResult.Successful;
               });
        }
    }
}
