/*
 * Runs a recurring task that cancels items of the order on table 0 once they have gone 48 hours
 * without an update. Each cancellation subtracts the item's price, extra fee and discount from the
 * order total. The change is queued before states are stored and caches are updated. The task then
 * sleeps until the earliest pending 48-hour mark, or about a minute when none is pending.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using POS.Business;
using POS.Common;
using POS.Data.Synchronization;
using POS.Net;
using RMS.Data;
using RMS.Runtime;
using Shark;
using Shark.Components;

namespace POS.Runtime
{
    public class DisposalOrderUpdator : Worker, IAutomation
    {
        protected override void Initialise()
        {
            this.RegisterTask(new Task(_DisposalOrderCheckingTask));
        }

        private void _DisposalOrderCheckingTask(object state)
        {
            DateTime? next = null;

            try
            {
                // Runs only on a started host. Table 0 holds the order whose items are cleaned up,
                // and a missing table or order ends the pass.
                Order disposal = Host.Started ? Table.Get(0)?.Order : null;

                if (disposal != null)
                    foreach (OrderedItem item in disposal.Items)
                    {
                        if ((RMSTime.UtcNow - item.LastUpdate).TotalHours >= 48)
                        {
                            Host.LockDataSynchronization(() =>
                            {
                                DateTime now = RMSTime.UtcNow;

                                // Already canceled items are skipped, so their amount is not
                                // subtracted twice.
                                if (!item.IsCanceled)
                                {
                                    OrderedItemData itemData = item.CloneData();

                                    itemData.State |= OrderedItemStates.Canceled;
                                    itemData.LastUpdate = now;

                                    OrderData disposalData = disposal.CloneData();

                                    // The total falls by the item's full amount: its price plus
                                    // its extra fee plus its discount, as stored on the item.
                                    disposalData.TotalPrice -= itemData.Price + (itemData.ExtraFee + itemData.Discount);
                                    disposalData.LastUpdate = now;

                                    if (Synchronizer.Queue(new SyncInstruction[]
                                    {
                                        new UpdateOrdersInstruction(disposalData),
                                        new UpdateOrderedItemsInstruction(itemData)
                                    }))
                                    {
                                        // States are stored and caches updated only after both
                                        // updates were queued.
                                        HostHelper.StoreStates(itemData);
                                        HostHelper.StoreStates(disposalData);

                                        SynchronizedEntity<OrderData>.Update(disposalData);
                                        SynchronizedEntity<OrderedItemData>.Update(itemData);
                                    }
                                }
                            });
                        }
                        else if (!next.HasValue || next > item.LastUpdate.AddHours(48))
                        {
                            // Tracks the earliest time at which a still-recent item reaches 48
                            // hours.
                            next = item.LastUpdate.AddHours(48);
                        }
                    }
            }
            finally
            {
                // Sleeps until that time less TaskSleepInterval, or 60 seconds less it when
                // nothing is pending. If TaskSleepInterval were 1000 and the next item reached 48
                // hours in ten minutes, the wait would be 599000 ms. A zero or negative result
                // skips the wait. Because this runs in finally, the wait also follows an
                // exception, with next possibly unset.
                int timeout = !next.HasValue ? 60000 - Workers.TaskSleepInterval : (int)(next.Value - RMSTime.UtcNow).TotalMilliseconds - Workers.TaskSleepInterval;

                if (timeout > 0)
                    Thread.CurrentThread.Join(timeout);
            }
        }
    }
}
