/*
 * Runs a recurring task that clears table locks which no longer have a live holder. On the host, a
 * lock older than five seconds is cleared when neither a local check nor a request to the locker
 * confirms it. The change is published as a table update under the data-synchronization lock. On a
 * client, locks stamped with this client's emergency activation token are released through an
 * unlock request when the local check finds them incomplete. Each pass ends with a one-second
 * pause.
 */
using System.Threading;
using POS.Business;
using POS.Net;
using RMS.Data;
using RMS.Net;
using RMS.Runtime;
using Shark;
using Shark.Components;
using Shark.Runtime;

namespace POS.Automations
{
    public class TableLockValidator : Worker, IAutomation
    {
        protected override void Initialise()
        {
            this.RegisterTask(new Task(TableLockValidationTask));
        }

        /// <summary>
        /// Start index of the scan. It starts at zero and both branches set it back to zero.
        /// </summary>
        private static int lastIndex = 0;

        private static void TableLockValidationTask(object state)
        {
            ulong[] indexes = Cache<ulong, TableData>.Indexes;

            if (Host.Started)
            {
                for (int i = lastIndex; i < indexes.Length; i++)
                {
                    Host.LockDataSynchronization(() =>
                    {
                        TableData table = RMSDataCache<TableData>.RetriveClone(indexes[i]);

                        if (table == null)
                            return;

                        if (table.Locker != null)
                        {
                            // A lock that changed within the last five seconds is left alone.
                            if ((RMSTime.UtcNow - table.LastLockChanged).TotalSeconds < 5)
                                return;

                            // The Locker string is parsed as the number of the client to ask. The
                            // lock stays if all locks are held here, or if that client answers
                            // true; false is the default when there is no answer.
                            if (Table._HasAllLocks(table) || Host.Request<bool>(int.Parse(table.Locker), "POS.Table.HasLock_5_0_1000", (POS.Data.Identifier)Table.Get(table.ID), false))
                                return;

                            // Clearing the locker and stamping a fresh unique time publishes the
                            // release as a table update.
                            table.Locker = null;
                            table.LastLockChanged = RMSTime.UniqueUtcNow;

                            SynchronizedEntity<TableData>.Update(table);
                        }
                    });
                }

                lastIndex = 0;
            }
            else if (Client.Started)
            {
                for (int i = 0; i < indexes.Length; i++)
                {
                    TableData table = RMSDataCache<TableData>.RetriveClone(indexes[i]);

                    if (table == null || table.Locker == null)
                        continue;

                    int token = RMSCommunicator.EmergencyModeActivationToken;

                    // Only locks whose Locker equals this client's emergency activation token, as
                    // a string, are handled here.
                    if (token.ToString() != table.Locker)
                        continue;

                    if (!Table._HasAllLocks(table))
                    {
                        Table _table = Table.Get(indexes[i]);

                        if (_table == null)
                            continue;

                        TableData[] response = Client.RequestRMS<POS.Data.Identifier[], TableData[]>("POS.Table.Unlock_5_0_1000", new POS.Data.Identifier[] { _table });
                    }
                }

                lastIndex = 0;
            }

            Thread.CurrentThread.Join(1000);
        }
    }
}
