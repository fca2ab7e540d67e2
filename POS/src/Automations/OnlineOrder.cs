/*
 * Runs a recurring task that pulls online orders from the server, stores them as local orders and
 * moves them through marking, seating at an online-only table and printing. Each pass first
 * rebuilds two shared static values when their source data has changed: the list of tables in
 * online-only groups, and the staff member recorded as actor on every change. Locally queued
 * orders are then sorted by the delivery time kept in their notes. Each is taken through three
 * state changes, every one under the data-synchronization lock. Finally new orders are fetched,
 * accepted, queued for synchronization, and given a cancel deadline that IsCancelable reads back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using POS.Business;
using POS.Common;
using POS.Data.Synchronization;
using POS.Net;
using POS.Runtime;
using POS.UI;
using RMS.Common;
using RMS.Data;
using RMS.Net;
using RMS.Printing;
using RMS.Runtime;
using Shark;
using Shark.Components;
using Shark.Runtime;

namespace POS.Automations
{
    public class OnlineOrder : Worker, IAutomation
    {
        /// <summary>
        /// Each Last*Update holds the latest modification time already processed, and its rebuild
        /// runs only when the matching synchronized data is newer. Starting at BeginOfTime makes
        /// the first pass rebuild everything.
        /// </summary>
        private static DateTime LastTableUpdate = GlobalSettings.BeginOfTime;
        private static DateTime LastStaffUpdate = GlobalSettings.BeginOfTime;
        private static DateTime LastOrderUpdate = GlobalSettings.BeginOfTime;
        /// <summary>
        /// Number of online orders still in the queued state, printed or not. It is counted in the
        /// last order pass and sent to the server with each fetch.
        /// </summary>
        private static int QueuedCount = 0;

        /// <summary>
        /// Parses the note format "dd/MM/yyyy HH:mm". Splitting on slash, space and colon yields
        /// day, month, year, hour and minute in that order, and seconds are set to zero. A string
        /// with fewer than five parts, or with non-numeric parts, throws.
        /// </summary>
        private static DateTime StringToDate(string date)
        {
            var temp = date.Split(new string[] { "/", " ", ":" }, StringSplitOptions.None);
            return new DateTime(int.Parse(temp[2]), int.Parse(temp[1]), int.Parse(temp[0]), int.Parse(temp[3]), int.Parse(temp[4]), 0);
        }

        /// <summary>
        /// Takes the second-to-last line because the last note line holds the distance. A note with
        /// fewer than two lines throws.
        /// </summary>
        private static DateTime DeliveryDateFromNote(string note)
        {
            string[] lines = note.Split(new string[] { "\n" }, StringSplitOptions.None);
            return StringToDate(lines[lines.Length - 2]);
        }

        /// <summary>
        /// A null order is never cancelable; otherwise the check is made by ID.
        /// </summary>
        public static bool IsCancelable(Business.Order order)
        {
            return order == null ? false : OnlineOrder.IsCancelable(order.ID);
        }

        public static bool IsCancelable(OrderData order)
        {
            return order == null ? false : OnlineOrder.IsCancelable(order.ID);
        }

        /// <summary>
        /// The stored value is the cancel deadline written when the order was confirmed. A missing
        /// entry returns the default now, which is not later than now, so the result is false. The
        /// result is true only while the deadline lies in the future.
        /// </summary>
        public static bool IsCancelable(ulong orderID)
        {
            DateTime now = RMSTime.UtcNow;

            return RMSStateCache<DateTime>.Retrive("online-" + orderID, now) > now;
        }

        /// <summary>
        /// A null order yields false without touching the cache.
        /// </summary>
        public static bool RemoveInformation(Business.Order order)
        {
            return order == null ? false : OnlineOrder.RemoveInformation(order.ID);
        }

        public static bool RemoveInformation(OrderData order)
        {
            return order == null ? false : OnlineOrder.RemoveInformation(order.ID);
        }

        /// <summary>
        /// Returns the result of deleting the cache entry keyed by "rms-state:online-" plus the
        /// order ID.
        /// </summary>
        public static bool RemoveInformation(ulong orderID)
        {
            return Cache<string, DateTime>.Delete("rms-state:online-" + orderID);
        }

        /// <summary>
        /// IDs of every table whose group is online-only. New online orders are placed on the first
        /// of these, and step two seats orders on the first free one.
        /// </summary>
        private static List<ulong> Tables = new List<ulong>();
        /// <summary>
        /// Actor recorded as last staff on every change this task makes. It is the first staff
        /// member with Operator permission, otherwise the first Cashier. When neither exists it is
        /// null, and order handling and fetching are skipped.
        /// </summary>
        private static StaffData Staff = null;

        protected override void Initialise()
        {
            this.RegisterTask(new Task(OnlineOrderUpdatingTask));
        }

        /// <summary>
        /// One pass of the worker task, ending with a one-second pause. Nothing else happens until
        /// the host has started and the synchronizer is ready.
        /// </summary>
        private static void OnlineOrderUpdatingTask(object state)
        {
            if (Host.Started && Synchronizer.Ready)
            {
                DateTime time0 = SynchronizedEntity<TableData>.LastDataModifiedUtc;
                DateTime time1 = SynchronizedEntity<TableGroupData>.LastDataModifiedUtc;
                // The later of the two modification times is used, so a change to either tables or
                // groups triggers a rebuild.
                DateTime time2 = time0 > time1 ? time0 : time1;

                if (time2 > LastTableUpdate)
                {
                    Tables.Clear();

                    TableData[] tables = Cache<ulong, TableData>.Data;
                    TableGroupData[] groups = Cache<ulong, TableGroupData>.Data;

                    // Nested scan: for each online-only group, every table with that group ID is
                    // added, in cache order.
                    for (int i = 0; i < groups.Length; i++)
                    {
                        if (groups[i].IsOnlineOnly)
                            for (int j = 0; j < tables.Length; j++)
                                if (tables[j].GroupID == groups[i].ID)
                                    Tables.Add(tables[j].ID);
                    }

                    LastTableUpdate = time2;
                }

                time2 = SynchronizedEntity<StaffData>.LastDataModifiedUtc;

                if (time2 > LastStaffUpdate)
                {
                    StaffData[] staff = Cache<ulong, StaffData>.Data;

                    Staff = null;

                    for (int i = 0; i < staff.Length; i++)
                    {
                        if ((staff[i].Permissions & StaffPermissions.Operator) != StaffPermissions.None)
                        {
                            Staff = staff[i];

                            break;
                        }
                    }

                    // The Cashier search runs only when no Operator was found.
                    if (Staff == null)
                        for (int i = 0; i < staff.Length; i++)
                        {
                            if ((staff[i].Permissions & StaffPermissions.Cashier) != StaffPermissions.None)
                            {
                                Staff = staff[i];

                                break;
                            }
                        }

                    LastStaffUpdate = time2;
                }

                // Order handling reruns when either order data or client credentials changed since
                // the last pass.
                time0 = SynchronizedEntity<OrderData>.LastDataModifiedUtc;
                time1 = Host.LastClientCredentialUpdate;
                time2 = time0 > time1 ? time0 : time1;

                if (Staff != null && time2 > LastOrderUpdate)
                {
                    OrderData[] all = Cache<ulong, OrderData>.Data;
                    List<OrderData> orders = new List<OrderData>();

                    // Reset and recounted from scratch on every order pass.
                    QueuedCount = 0;

                    for (int i = 0; i < all.Length; i++)
                    {
                        // Both the Online and Queued bits must be set. Only those orders not yet
                        // Printed become candidates for the three steps below.
                        if ((all[i].State & (OrderStates.Online | OrderStates.Queued)) == (OrderStates.Online | OrderStates.Queued))
                        {
                            QueuedCount++;

                            if ((all[i].State & OrderStates.Printed) == OrderStates.None)
                                orders.Add(all[i]);
                        }
                    }

                    // The three steps run only while some working staff member holds one of these
                    // permissions. When they are skipped, LastOrderUpdate still advances, so the
                    // candidates are revisited only after the next order or credential change.
                    if (Host.HasWorkingStaffWithAnyPermissions(StaffPermissions.OrderManage |
                        StaffPermissions.LessOrderPrint | StaffPermissions.Cashier | StaffPermissions.Operator))
                    {
                        all = orders.ToArray();

                        // Delivery dates are parsed lazily into this map during the sort and
                        // reused in step two.
                        Dictionary<ulong, DateTime> deliveryDates = new Dictionary<ulong, DateTime>();

                        // A single order never enters the sort loop, which runs to Length - 1, so
                        // its delivery date is parsed here. The date is the note line before the
                        // distance, as built when the order is created below.
                        if (all.Length == 1)
                            deliveryDates[all[0].ID] = DeliveryDateFromNote(all[0].NoteText);

                        // Exchange sort, ascending by delivery date: after pass i, position i
                        // holds the earliest remaining date. For A=12:00, B=10:00 and C=11:00,
                        // pass 0 gives B,A,C and pass 1 gives B,C,A. Every order ID ends up in the
                        // map because the inner loop reaches the last element.
                        for (int i = 0; i < all.Length - 1; i++)
                        {
                            if (!deliveryDates.ContainsKey(all[i].ID))
                                deliveryDates[all[i].ID] = DeliveryDateFromNote(all[i].NoteText);

                            for (int k = i + 1; k < all.Length; k++)
                            {
                                if (!deliveryDates.ContainsKey(all[k].ID))
                                    deliveryDates[all[k].ID] = DeliveryDateFromNote(all[k].NoteText);

                                if (deliveryDates[all[i].ID] > deliveryDates[all[k].ID])
                                {
                                    OrderData temp = all[i];

                                    all[i] = all[k];
                                    all[k] = temp;
                                }
                            }
                        }

                        // Each candidate goes through three separately locked steps with a 10 ms
                        // pause between them. Each step reloads a fresh clone, so it sees the
                        // outcome of the step before.
                        for (int i = 0; i < all.Length; i++)
                        {
                            Host.LockDataSynchronization(() =>
                            {
                                // Step one marks an online priority order that is not yet marked.
                                // It does so only when no working staff member holds Operator
                                // permission.
                                OrderData order = RMSDataCache<OrderData>.RetriveClone(all[i].ID);

                                if (order != null && (order.State & OrderStates.Online) == OrderStates.Online &&
                                    (order.State & OrderStates.Priority) == OrderStates.Priority && (order.State & OrderStates.Marked) == OrderStates.None &&
                                    !Host.HasWorkingStaffWithAllPermissions(StaffPermissions.Operator))
                                {
                                    order.State |= OrderStates.Marked;
                                    order.LastStaffID = Staff.ID;
                                    order.LastUpdate = RMSTime.UtcNow;

                                    // The local cache is updated only after the order update and
                                    // its log were queued. If queuing fails, the order stays
                                    // unmarked and is tried again on a later pass.
                                    if (Synchronizer.Queue(new SyncInstruction[]
                                    {
                                        new UpdateOrdersInstruction(order),
                                        new AddOrderLogsInstruction(OrderLog.Create(order, OrderActions.Access, OrderStates.Marked.ToString()))
                                    }))
                                    {
                                        SynchronizedEntity<OrderData>.Update(order);
                                    }
                                }
                            });

                            Thread.CurrentThread.Join(10);

                            Host.LockDataSynchronization(() =>
                            {
                                OrderData order = RMSDataCache<OrderData>.RetriveClone(all[i].ID);

                                // Step two seats a marked priority order whose delivery day has
                                // arrived in local time. Whole dates are compared, so the year
                                // is taken into account.
                                if (order != null &&
                                    (order.State & (OrderStates.Online | OrderStates.Priority | OrderStates.Marked)) == (OrderStates.Online | OrderStates.Priority | OrderStates.Marked) &&
                                    deliveryDates[order.ID].Date <= RMSTime.UtcNow.AddHours(Configuration.TimeZoneOffset).Date)
                                {
                                    // Tries the online tables in list order and stops at the first
                                    // free table whose changes were queued. If none is free, the
                                    // order stays marked and priority for a later pass.
                                    for (int j = 0; j < Tables.Count; j++)
                                    {
                                        Table table = Table.Get(Tables[j]);

                                        if (table != null && table.Order == null)
                                        {
                                            DateTime now = RMSTime.UtcNow;

                                            // Clearing Priority keeps step one from marking the
                                            // order again and lets step three flag it as printed.
                                            order.State &= ~OrderStates.Priority;
                                            order.LastUpdate = now;
                                            order.LastStaffID = Staff.ID;

                                            ulong oldTable = order.TableID;

                                            order.TableID = Tables[j];

                                            // Items are read through the business order. Each is
                                            // then cloned from the data cache and flagged Queued
                                            // for reorder, with one log per item.
                                            OrderedItem[] beforeItems = Order.Get(order.ID).Items;
                                            OrderedItemData[] items = new OrderedItemData[beforeItems.Length];
                                            List<OrderedItemLog> logs = new List<OrderedItemLog>();

                                            for (int k = 0; k < items.Length; k++)
                                            {
                                                items[k] = RMSDataCache<OrderedItemData>.RetriveClone(beforeItems[k].ID);
                                                items[k].LastUpdate = now;
                                                items[k].State |= OrderedItemStates.Queued;
                                                items[k].LastStaffID = Staff.ID;

                                                logs.Add(OrderedItemLog.Create(items[k], OrderedItemActions.Reorder, OrderedItemStates.Queued.ToString()));
                                            }

                                            // The transfer log is included only when the table
                                            // changes, and the item-log entry only when there are
                                            // items; otherwise those entries are null.
                                            if (Synchronizer.Queue(new SyncInstruction[]
                                                {
                                                    new UpdateOrdersInstruction(order),
                                                    new UpdateOrderedItemsInstruction(items),
                                                    new AddOrderLogsInstruction(OrderLog.Create(order, OrderActions.Access, "!" + OrderStates.Priority)),
                                                    oldTable != Tables[j] ? new AddOrderLogsInstruction(OrderLog.Create(order, OrderActions.Transfer, Table.Get(oldTable).Name + " -> " + table.Name)) : null,
                                                    logs.Count > 0 ? new AddOrderedItemLogsInstruction(logs.ToArray()) : null
                                                }))
                                            {
                                                SynchronizedEntity<OrderData>.Update(order);
                                                SynchronizedEntity<OrderedItemData>.Update(items);

                                                // The print request for the order and its items is
                                                // sent only after a successful queue.
                                                HostHelper.PrintRequest(order, items, false);

                                                break;
                                            }
                                        }
                                    }
                                }
                            });

                            Thread.CurrentThread.Join(10);

                            // Step three flags any online order without Priority as Printed,
                            // unless a working staff member holds OrderManage or Operator
                            // permission. Printed orders stop being candidates, though they still
                            // count in QueuedCount while they are Queued.
                            Host.LockDataSynchronization(() =>
                            {
                                OrderData order = RMSDataCache<OrderData>.RetriveClone(all[i].ID);

                                if (order != null && (order.State & OrderStates.Online) == OrderStates.Online &&
                                    (order.State & OrderStates.Priority) == OrderStates.None &&
                                    !Host.HasWorkingStaffWithAnyPermissions(StaffPermissions.OrderManage | StaffPermissions.Operator))
                                {
                                    order.State |= OrderStates.Printed;
                                    order.LastStaffID = Staff.ID;
                                    order.LastUpdate = RMSTime.UtcNow;

                                    if (Synchronizer.Queue(new SyncInstruction[]
                                    {
                                            new UpdateOrdersInstruction(order),
                                            new AddOrderLogsInstruction(OrderLog.Create(order, OrderActions.Access, OrderStates.Printed.ToString()))
                                    }))
                                    {
                                        SynchronizedEntity<OrderData>.Update(order);
                                    }
                                }
                            });

                            Thread.CurrentThread.Join(10);
                        }
                    }

                    // Recorded even when the three steps were skipped.
                    LastOrderUpdate = time2;
                }

                // Fetching needs an actor and at least one online table, because new orders are
                // placed on Tables[0].
                if (Staff != null && Tables.Count > 0)
                {
                    // The request carries the queued count and the number of online tables. A null
                    // reply or a null order list ends the pass.
                    OnlineOrdersData output = RMSCommunicator.Request<int[], OnlineOrdersData>("Coffee.GetOnlineOrders", new int[] { QueuedCount, Tables.Count }, null);

                    if (output != null && output.Orders != null)
                    {
                        List<ulong> confirmed = new List<ulong>();

                        for (int i = 0; i < output.Orders.Length; i++)
                        {
                            // Orders lacking items, a contact number or a delivery address are
                            // skipped without being accepted on the server.
                            if (output.Orders[i] == null || output.Orders[i].Items == null || output.Orders[i].Items.Length == 0 ||
                                String.IsNullOrEmpty(output.Orders[i].ContactNumber) || String.IsNullOrEmpty(output.Orders[i].DeliveryAddress))
                                continue;

                            // Each order must be accepted by the server before a local copy is
                            // made. On refusal, or on the false default, it is skipped.
                            if (!RMSCommunicator.Request<ulong, bool>("Coffee.AcceptOnlineOrder", output.Orders[i].ID, false))
                                continue;

                            DateTime now = RMSTime.UtcNow;
                            ulong id = Identification<OrderData>.GenerateUniqueIdentifier();
                            ulong table = Tables[0];
                            // New orders start as Online, Queued and Priority, so later passes
                            // carry them through steps one to three.
                            OrderStates orderState = OrderStates.Online | OrderStates.Queued | OrderStates.Priority;
                            AppliedFee[] fees = new AppliedFee[]
                            {
                                AppliedFee.Create(0, 0, FeeTypes.DELIVERY_PLACE, Language.Get("print-label-delivery-fee", ""), output.Orders[i].DeliveryFee)
                            };
                            AppliedFee discount = new AppliedFee();
                            AppliedFee addition = new AppliedFee();
                            ulong waiter = Staff.ID;
                            ulong cashier = Staff.ID;
                            // The delivery time goes on the line before the distance, in local time as
                            // "dd/MM/yyyy HH:mm". StringToDate and the sort above depend on that
                            // position and format.
                            string note = output.Orders[i].ContactName + "\n" + output.Orders[i].ContactNumber + "\n" + output.Orders[i].DeliveryAddress +
                                "\n" + output.Orders[i].DeliveryTime.AddHours(Configuration.TimeZoneOffset).ToString("dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture) + "\n" +
                                output.Orders[i].Distance;
                            Price price = output.Orders[i].TotalPrice;
                            // The stored total adds the delivery fee to the item price; the same
                            // fee also appears as a delivery-place fee.
                            Price total = output.Orders[i].TotalPrice + output.Orders[i].DeliveryFee;
                            OrderData order = OrderData.Create(id, table, orderState, fees, discount, addition, waiter, cashier, note, price, total, now, now);
                            List<OrderedItemData> itemsData = new List<OrderedItemData>();
                            List<OrderedItemLog> itemLogs = new List<OrderedItemLog>();

                            // Each item becomes a separate ordered item with quantity 1 and state
                            // Ordered plus Online. Null entries are skipped.
                            for (int j = 0; j < output.Orders[i].Items.Length; j++)
                            {
                                if (output.Orders[i].Items[j] == null)
                                    continue;

                                ulong menuItemID = output.Orders[i].Items[j].MenuItemID;
                                string name = output.Orders[i].Items[j].Name;
                                AppliedFee[] emptyFees = new AppliedFee[0];
                                OrderedItemData item = OrderedItemData.Create(Identification<OrderedItemData>.GenerateUniqueIdentifier(),
                                    order.ID, menuItemID, name, 1, output.Orders[i].Items[j].Price, Staff.ID, Staff.ID, OrderedItemStates.Ordered | OrderedItemStates.Online,
                                    emptyFees, new AppliedFee(), new AppliedFee(), "", now, now);

                                itemsData.Add(item);
                                itemLogs.Add(OrderedItemLog.Create(item, OrderedItemActions.Order));
                            }

                            // If every item was null, no local order is created and the order is
                            // not confirmed.
                            if (itemsData.Count > 0)
                            {
                                if (Synchronizer.Queue(new SyncInstruction[]
                            {
                                new CreateOrderInstruction(order),
                                new AddOrderLogsInstruction(new OrderLog[]
                                {
                                    OrderLog.Create(order, OrderActions.Print),
                                    OrderLog.Create(order, OrderActions.Order, itemsData.Count + " -> " + (string)output.Orders[i].TotalPrice)
                                }),
                                new CreateOrderedItemsInstruction(itemsData.ToArray()),
                                new AddOrderedItemLogsInstruction(itemLogs.ToArray())
                            }))
                                {
                                    // Cache updates and confirmation happen only after the order,
                                    // its print and order logs, its items and its item logs were
                                    // all queued.
                                    SynchronizedEntity<OrderData>.Update(order);
                                    SynchronizedEntity<OrderedItemData>.Update(itemsData.ToArray());

                                    confirmed.Add(order.ID);
                                }
                            }
                        }

                        // Every order confirmed in this pass gets the same cancel deadline: now
                        // plus CancelablePeriod seconds times the number confirmed. With a period
                        // of 60 and three orders, all three stay cancelable for 180 seconds.
                        if (confirmed.Count > 0)
                        {
                            for (int i = 0; i < confirmed.Count; i++)
                                RMSStateCache<DateTime>.Update("online-" + confirmed[i],
                                    RMSTime.UtcNow.AddSeconds(output.CancelablePeriod * confirmed.Count));
                        }

                        // The alert with the count of new orders is shown only when there is no
                        // current staff member, or that member lacks Operator permission.
                        Business.Staff current = Business.Staff.Current;

                        if (confirmed.Count > 0 & (current == null || !current.IsAny(StaffPermissions.Operator)))
                            UIOperator.Alert(Language.Get("alert-online-order", "") + " (" + confirmed.Count + ")");
                    }
                }
            }

            // This pause also runs on passes where the host or synchronizer was not ready.
            Thread.CurrentThread.Join(1000);
        }
    }
}
