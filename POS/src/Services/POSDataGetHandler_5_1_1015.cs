/*
 * Answers a client's incremental data request. For each data type the client names with a
 * timestamp, it returns clones of host records changed since then, the IDs of the host records of
 * that type and the host's current modification times, all gathered inside
 * Host.LockDataSynchronization.
 */
using POS.Business;
using POS.Net;
using RMS.Data;
using RMS.Runtime;
using Shark;
using Shark.Net;
using Shark.Runtime;
using System;
using System.Collections.Generic;
using System.Linq;
using POS.Data;

namespace POS.Services
{
  public class POSDataGetHandler_5_1_1015: POSPublicLanServiceHandler<Dictionary<DataTypes, DateTime>, ShopData>
  {
    /// <summary>
    /// Returns changed records of type T, or null when the type was not requested or nothing
    /// changed; as a side effect it fills existing and lastUpdate for the key.
    /// </summary>
    T[] Check<T>(DataTypes key, Dictionary<DataTypes, DateTime> dict, ref Dictionary<DataTypes, ulong[]> existing, ref Dictionary<DataTypes, DateTime> lastUpdate)
      where T: class, IHistorical, IUniqueID, ICloneable<T>
    {
      // Tables are also processed when only their lock state is requested.
      if(dict.ContainsKey(key) || (typeof(T) == typeof(TableData) && dict.ContainsKey(DataTypes.TablesLockState)))
      {
        var hostIndexes = new HashSet<ulong>(Cache<ulong, T>.Indexes);
        // The index list stored under "order" for T is merged with the host's cache indexes.
        var clientIndexes = new HashSet<ulong>(RMSStateCache<ulong[]>.Retrive<T>("order", new ulong[0]));
        foreach(var index in hostIndexes)
          if(!clientIndexes.Contains(index))
            clientIndexes.Add(index);

        var result = new List<T>();
        var order = new List<ulong>();
        foreach(var index in clientIndexes)
        {
          // Indexes not in the host cache are dropped, so existing lists only records the host
          // holds.
          if(hostIndexes.Contains(index))
          {
            var hostData = Cache<ulong, T>.Retrive(index);
            if(hostData == null)
              continue;
            // With a Tables timestamp of 10:00, a table updated at 10:05 is cloned into the result
            // while one updated at 09:00 is only listed in existing; a table whose lock changed
            // after the TablesLockState timestamp is cloned too.
            if((dict.ContainsKey(key) && hostData.LastUpdate > dict[key])
              || (hostData is TableData && dict.ContainsKey(DataTypes.TablesLockState)
              && (hostData as TableData).LastLockChanged > dict[DataTypes.TablesLockState]))
              result.Add(hostData.Clone());

            order.Add(index);
          }
        }

        lastUpdate[key] = Cache<ulong, T>.LastEntryModifiedUtc;
        existing[key] = order.ToArray();

        if(key == DataTypes.Tables)
        {
          // The lock-state timestamp is returned alongside, matching the TablesLockState key
          // handled above.
          lastUpdate[DataTypes.TablesLockState] = Table.LastLockModifiedUtc;
        }

        return result.Count > 0 ? result.ToArray() : null;
      }
      else
        return null;
    }

    protected override ShopData Process(Connection connection, Dictionary<DataTypes, DateTime> data)
    {
      var response = ShopData.Create();

      var existing = new Dictionary<DataTypes, ulong[]>();
      var lastUpdate = new Dictionary<DataTypes, DateTime>();

      Host.LockDataSynchronization(() =>
      {
        // Configuration is cloned whole when it is newer than the client's timestamp.
        if(data.ContainsKey(DataTypes.Configuration) && Configuration.LastUpdate > data[DataTypes.Configuration])
          response.Configuration = Configuration.ClonedData;

        response.Currencies = Check<CurrencyData>(DataTypes.Currencies, data, ref existing, ref lastUpdate);
        response.Fees = Check<FeeData>(DataTypes.Fees, data, ref existing, ref lastUpdate);

        response.Tables = Check<TableData>(DataTypes.Tables, data, ref existing, ref lastUpdate);
        response.TableGroups = Check<TableGroupData>(DataTypes.TableGroups, data, ref existing, ref lastUpdate);

        response.MenuItems = Check<MenuItemData>(DataTypes.MenuItems, data, ref existing, ref lastUpdate);
        response.MenuGroups = Check<MenuGroupData>(DataTypes.MenuGroups, data, ref existing, ref lastUpdate);

        response.Orders = Check<OrderData>(DataTypes.Orders, data, ref existing, ref lastUpdate);
        response.OrderedItems = Check<OrderedItemData>(DataTypes.OrderedItems, data, ref existing, ref lastUpdate);

        response.Staffs = Check<StaffData>(DataTypes.Staffs, data, ref existing, ref lastUpdate);

        response.Notes = Check<NoteData>(DataTypes.Notes, data, ref existing, ref lastUpdate);

        response.Printers = Check<PrinterData>(DataTypes.Printers, data, ref existing, ref lastUpdate);
        response.PrintingGroups = Check<PrintingGroupData>(DataTypes.PrintingGroups, data, ref existing, ref lastUpdate);

        response.ExistingRecords = existing;
        response.LastDataUpdate = lastUpdate;
      });

      return response;
    }
  }
}
