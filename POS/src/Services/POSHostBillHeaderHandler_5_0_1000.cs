/*
 * Returns the bytes of templates/bill-header.jpg in the framework data directory, or null if that
 * file is absent; the string argument is not used.
 */
using POS.Net;
using Shark;
using Shark.Net;
using System.IO;

namespace POS.Services
{
  public class POSHostBillHeaderHandler_5_0_1000: POSPublicLanServiceHandler<string, byte[]>
  {
    protected override byte[] Process(Connection connection, string data)
    {
      var path = Path.Combine(Framework.DataDirectory, "templates");
      path = Path.Combine(path, "bill-header.jpg");

      if(File.Exists(path))
      {
        return File.ReadAllBytes(path);
      }

      return null;
    }
  }
}
