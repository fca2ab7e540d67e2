/*
 * Makes the client leave its host when the caller's address and the given port match the joined
 * host; always answers true.
 */
using System.Net;
using POS.Net;
using Shark;
using Shark.Net;

namespace POS.Services
{
  public class POSClientLeaveHandler_5_0_1000: POSPublicLanServiceHandler<int, bool>
  {
    protected override bool Process(Connection connection, int hostPort)
    {
      // A missing connection or endpoint compares as the loopback address.
      if(Client.HostEndPoint != null)
        if(Client.HostEndPoint.Address.ToString() == (connection?.RemoteEndPoint?.Address.ToString() ?? IPAddress.Loopback.ToString()))
          if (Client.HostEndPoint.Port == hostPort)
            Client.LeaveHost();

      return true;
    }
  }
}
