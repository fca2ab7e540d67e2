/*
 * Compares announced per-type modification times with the client's last synchronized times and
 * stores the stale types as a pending update request; it always answers true.
 */
using POS.Business;
using POS.Data;
using POS.Net;
using RMS.Runtime;
using Shark;
using Shark.Net;
using System;
using System.Collections.Generic;

namespace POS.Services
{
  public class POSDataValidateHandler_5_1_1015: POSPublicLanServiceHandler<Dictionary<DataTypes, DateTime>, bool>
  {
    protected override bool Process(Connection connection, Dictionary<DataTypes, DateTime> data)
    {
      if(Host.Started || Communicator.IsLocalServer(Client.HostEndPoint)) // Prevent self-loop
        return true;

      Client.Started = Client.HostEndPoint != null;

      var hasUpdate = new Dictionary<DataTypes, DateTime>();

      foreach(var pair in data)
      {
        lock(Client._LastDataSynchronizedUtc)
        {
          // A type seen for the first time starts from the local modification time.
          if(!Client._LastDataSynchronizedUtc.ContainsKey(pair.Key))
            Client._LastDataSynchronizedUtc[pair.Key] = _GetLastDataSynchronizedUtc(pair.Key);

          // Example: announced Orders 10:05 and client at 10:00 gives hasUpdate[Orders] = 10:00,
          // the client's own time.
          if(Client._LastDataSynchronizedUtc[pair.Key] < pair.Value)
            hasUpdate[pair.Key] = Client._LastDataSynchronizedUtc[pair.Key];
        }
      }

      // An empty result only fills a null pending request, so it never erases an earlier one that
      // lists updates.
      if(hasUpdate.Count > 0 || Client._LastPendingUpdateRequest == null)
        Client._LastPendingUpdateRequest = hasUpdate;

      return true;
    }

    static DateTime _GetLastDataSynchronizedUtc(DataTypes type)
    {
      switch(type)
      {
        case DataTypes.Configuration:
          return Configuration.LastUpdate;

        case DataTypes.TablesLockState:
          return Table.LastLockModifiedUtc;

          default:
          return SynchronizationContractAttribute.Get(type)?.LastDataModifiedUtc ?? RMSTime.BeginOfTime;
      }
    }
  }
}
