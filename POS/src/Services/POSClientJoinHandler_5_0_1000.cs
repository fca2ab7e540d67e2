/*
 * Handles a peer's request to join its host: under one lock it may retire the local host, then
 * joins the announced host when it differs from the current one.
 */
using POS.Business;
using POS.Data;
using POS.Net;
using Shark;
using Shark.Net;
using System.Linq;
using RMS.Data;
using RMS.Net;

namespace POS.Services
{
  public class POSClientJoinHandler_5_0_1000: POSPublicLanServiceHandler<HostJoinRequest, bool>
  {
    object _Locker = new object();

    protected override bool Process(Connection connection, HostJoinRequest data)
    {
      lock(_Locker)
      {
        var hostAddress = data.HostAddress;

        // A remote sender's observed address overrides the one it reported; a local sender keeps
        // its reported address.
        if(connection != null && !Communicator.IsLocalAddress(connection.RemoteEndPoint.Address))
          hostAddress.Address = connection.RemoteEndPoint.Address;

        if(POS.Net.Host.Started && connection != null)
        {
          var retires = RMSCommunicator.IsPrimary && !data.IsPrimary;
          var isBehindOnOrders = data.LastOrderDataModifiedUtc < new[] { SynchronizedEntity<OrderData>.LastDataModifiedUtc, SynchronizedEntity<OrderedItemData>.LastDataModifiedUtc }.Max();

          if(!retires     // Preserve OLD primary host
            && !isBehindOnOrders) // Nor give way to a host with older orders
            POS.Net.Host.Retire();
        }

        var endPoint = Client.HostEndPoint;

        // New host available
        if(endPoint == null || endPoint.ToString() != hostAddress.ToString())
        {
          if(connection != null)
          {
            connection.RemoteServer = hostAddress;
          }

          Client.JoinHost(connection, data.TokenID, data.Session, data.LastOrderDataModifiedUtc);

          endPoint = Client.HostEndPoint;
          // Success means the client's endpoint, compared as text, now matches the requested
          // address.
          return endPoint != null && endPoint.ToString() == hostAddress.ToString();
        }

        // Already on this host: the answer only says whether the request carries the emergency
        // mode activation token.
        return RMSCommunicator.EmergencyModeActivationToken == data.TokenID;
      }
    }
  }
}
