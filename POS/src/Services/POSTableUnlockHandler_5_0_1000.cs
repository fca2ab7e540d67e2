/*
 * Locks and unlocks tables for a client, writing the client id as text into each table's Locker
 * and one shared time into LastLockChanged. Changed tables are pushed through
 * SynchronizedEntity<TableData>.Update and returned. Tables that are unknown, invalid or held
 * elsewhere are left out of the result.
 */
using System.Collections.Generic;
using POS.Business;
using POS.Data;
using POS.Data.Synchronization;
using POS.Net;
using POS.Runtime;
using RMS.Common;
using RMS.Data;
using RMS.Net;
using RMS.Runtime;
using Shark.Utilities;

namespace POS.Services
{
    public class POSTableLockHandler_5_0_1000 : POSPrivateLanServiceHandler<Identifier[], TableData[]>
    {
        protected override TableData[] Process(Staff staff, int clientID, Identifier[] data)
        {
            // A null list, or staff without any of the four table-related permissions, gets an
            // empty array rather than null.
            if (data == null || !staff.IsAny(StaffPermissions.Manager | StaffPermissions.General | StaffPermissions.Tables | StaffPermissions.CloseBook))
                return new TableData[0];

            return Host.LockDataSynchronization(() =>
            {
                var time = RMSTime.UniqueUtcNow;
                var results = new List<TableData>();

                for (int i = 0; i < data.Length; i++)
                {
                    var t = Table.Get(data[i]);
                    if (t == null || !t.IsValid)
                        continue;

                    var clone = t.CloneData();
                    // A table held by another client is taken over only when that client, found by
                    // parsing Locker as its id, answers false. Because the request defaults to
                    // false, an unanswered query also lets the lock be taken.
                    if ((t.Locker != null) && t.Locker != clientID.ToString())
                   {
                        if (Host.Request<bool>(int.Parse(clone.Locker), "POS.Table.HasLock_5_0_1000", (Identifier)t, false)) 
                            continue;
                   }
                  
                    clone.Locker = clientID.ToString();
                    clone.LastLockChanged = time;
                    results.Add(clone);
                }

                if (results.Count > 0)
                {
                    SynchronizedEntity<TableData>.Update(results.ToArray());
                }
                
                return  results.ToArray();
            });
        }
    }

    public class POSTableUnlockHandler_5_0_1000 : POSPrivateLanServiceHandler<Identifier[], TableData[]>
    {
        protected override TableData[] Process(Staff staff, int clientID, Identifier[] data)
        {
            var results = new List<TableData>();

            // Results are gathered inside the synchronized block and returned after it; only
            // tables whose Locker equals this client's id are released.
            Host.LockDataSynchronization(() =>
            {
            var tables = Table.Get(data);
            var time = RMSTime.UniqueUtcNow;

                foreach (var t in tables)
                {
                    if ((!t.IsValid) || t.Locker != clientID.ToString())
                        continue;
                    var clone = t.CloneData();
                    clone.Locker = null;
                    clone.LastLockChanged = time;
                    results.Add(clone);
                }

                if (results.Count > 0)
                {
                    SynchronizedEntity<TableData>.Update(results.ToArray());
                }

            });

            return results.ToArray();
        }
    }
}
