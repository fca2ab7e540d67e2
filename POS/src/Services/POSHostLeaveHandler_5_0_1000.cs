/*
 * Removes the given client ID from the host; an ID the host doesn't have counts as success.
 */
using POS.Net;
using Shark;
using Shark.Net;

namespace POS.Services
{
  public class POSHostLeaveHandler_5_0_1000: POSPublicLanServiceHandler<int, bool>
  {
    protected override bool Process(Connection connection, int id)
    {
      if (!Host.HasClient(id))
        return true;

      return Host.RemoveClient(id);
    }
  }
}
