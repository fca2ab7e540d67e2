// Stand-in: the central server's side of the terminals' data synchronization.
using System;
using System.Collections.Generic;
using System.Linq;
using CentralServer;
using POS.Data;
using POS.Data.Synchronization;
using RMS.Common;
using RMS.Data;
using RMS.Net;
using Shark.Components;

[assembly: SharkService("Coffee.SubmitData", typeof(SubmitDataHandler))]
[assembly: SharkService("POS.Data.Get_5_1_1015", typeof(DataGetHandler))]

namespace CentralServer
{
    /// <summary>
    /// Applies each package of the terminal's outbox once, by its instruction, and answers which
    /// packages are stored and when each kind of record last changed here.
    /// </summary>
    class SubmitDataHandler : SessionHandler<SyncRequest, SyncResult>
    {
        protected override SyncResult Process(RMSRequestInfo<SyncRequest, Session> request)
        {
            Shop.Refresh();
            var shop = Shop.Current;
            var stored = new List<SyncID>();

            lock (shop)
            {
                foreach (var package in request.Data.InstructionPackages ?? new SyncInstructionPackage[0])
                {
                    if (!shop.AppliedPackages.Contains(package.SyncID.ToString()))
                    {
                        var instruction = package.Instruction;
                        if (instruction == null)
                            continue;
                        Apply(shop, instruction);
                        shop.AppliedPackages.Add(package.SyncID.ToString());
                    }
                    stored.Add(package.SyncID);
                }

                return new SyncResult(stored.ToArray(), shop.Configuration.LastUpdate,
                    Last(shop.Fees.Select(f => f.LastUpdate)), Last(shop.Currencies.Select(c => c.LastUpdate)),
                    Last(shop.Staffs.Select(s => s.LastUpdate)), Last(shop.Tables.Select(t => t.LastUpdate)),
                    Last(shop.TableGroups.Select(t => t.LastUpdate)), Last(shop.Orders.Values.Select(o => o.LastUpdate)),
                    Last(shop.OrderedItems.Values.Select(i => i.LastUpdate)), Last(shop.MenuItems.Select(m => m.LastUpdate)),
                    Last(shop.MenuGroups.Select(m => m.LastUpdate)), Last(shop.Notes.Values.Select(n => n.LastUpdate)),
                    Last(shop.Printers.Values.Select(p => p.LastUpdate)), Last(shop.PrintingGroups.Select(p => p.LastUpdate)));
            }
        }

        static DateTime Last(IEnumerable<DateTime> times) => times.DefaultIfEmpty(GlobalSettings.BeginOfTime).Max();

        /// <summary>
        /// Order and item logs and staff logins and logouts are taken and not kept: nothing here
        /// reads them.
        /// </summary>
        static void Apply(Shop shop, SyncInstruction instruction)
        {
            switch (instruction)
            {
                case CreateOrderInstruction i: shop.Orders[i.Order.ID] = i.Order; break;
                case UpdateOrdersInstruction i: foreach (var o in i.Orders.Where(o => o != null)) shop.Orders[o.ID] = o; break;
                case CreateOrderedItemsInstruction i: foreach (var o in i.Items) shop.OrderedItems[o.ID] = o; break;
                case UpdateOrderedItemsInstruction i: foreach (var o in i.Items) shop.OrderedItems[o.ID] = o; break;
                case UpdateNotesInstruction i: foreach (var n in i.Notes) shop.Notes[n.ID] = n; break;
                case CreatePrintersInstruction i: foreach (var p in i.Printers) shop.Printers[p.ID] = p; break;
                case DeletePrintersInstruction i: foreach (var id in i.IDs) shop.Printers.Remove(id); break;
            }
        }
    }

    /// <summary>
    /// For each kind of record asked for: those changed after the given time, the IDs of all that
    /// live, and the time of the last change; the configuration when it is newer.
    /// </summary>
    class DataGetHandler : SessionHandler<Dictionary<DataTypes, DateTime>, ShopData>
    {
        protected override ShopData Process(RMSRequestInfo<Dictionary<DataTypes, DateTime>, Session> request)
        {
            Shop.Refresh();
            var shop = Shop.Current;
            var since = request.Data ?? new Dictionary<DataTypes, DateTime>();
            var data = ShopData.Create();
            data.ExistingRecords = new Dictionary<DataTypes, ulong[]>();
            data.LastDataUpdate = new Dictionary<DataTypes, DateTime>();

            lock (shop)
            {
                data.Staffs = Changed(data, since, DataTypes.Staffs, shop.Staffs, r => r.ID, r => r.LastUpdate);
                data.TableGroups = Changed(data, since, DataTypes.TableGroups, shop.TableGroups, r => r.ID, r => r.LastUpdate);
                data.Tables = Changed(data, since, DataTypes.Tables, shop.Tables, r => r.ID, r => r.LastUpdate);
                data.MenuGroups = Changed(data, since, DataTypes.MenuGroups, shop.MenuGroups, r => r.ID, r => r.LastUpdate);
                data.MenuItems = Changed(data, since, DataTypes.MenuItems, shop.MenuItems, r => r.ID, r => r.LastUpdate);
                data.PrintingGroups = Changed(data, since, DataTypes.PrintingGroups, shop.PrintingGroups, r => r.ID, r => r.LastUpdate);
                data.Currencies = Changed(data, since, DataTypes.Currencies, shop.Currencies, r => r.ID, r => r.LastUpdate);
                data.Fees = Changed(data, since, DataTypes.Fees, shop.Fees, r => r.ID, r => r.LastUpdate);
                data.Printers = Changed(data, since, DataTypes.Printers, shop.Printers.Values.ToArray(), r => r.ID, r => r.LastUpdate);
                data.Notes = Changed(data, since, DataTypes.Notes, shop.Notes.Values.ToArray(), r => r.ID, r => r.LastUpdate);
                data.Orders = Changed(data, since, DataTypes.Orders, shop.Orders.Values.ToArray(), r => r.ID, r => r.LastUpdate);
                data.OrderedItems = Changed(data, since, DataTypes.OrderedItems, shop.OrderedItems.Values.ToArray(), r => r.ID, r => r.LastUpdate);

                // The shop's one configuration is listed among the live records, so that an answer
                // with no other kind of record is not empty, which the terminal would drop.
                if (since.TryGetValue(DataTypes.Configuration, out DateTime time))
                {
                    data.ExistingRecords[DataTypes.Configuration] = new[] { shop.Configuration.ID };
                    if (shop.Configuration.LastUpdate > time)
                        data.Configuration = shop.Configuration;
                }
            }
            return data;
        }

        static T[] Changed<T>(ShopData data, Dictionary<DataTypes, DateTime> since, DataTypes type, T[] records, Func<T, ulong> id, Func<T, DateTime> lastUpdate)
        {
            if (!since.TryGetValue(type, out DateTime time))
                return null;

            data.ExistingRecords[type] = records.Select(id).ToArray();
            data.LastDataUpdate[type] = records.Select(lastUpdate).DefaultIfEmpty(GlobalSettings.BeginOfTime).Max();
            return records.Where(r => lastUpdate(r) > time).ToArray();
        }
    }
}
