/*
 * Returns the Language.All dictionary as it is; the string argument is not used.
 */
using POS.Net;
using RMS.Common;
using Shark;
using Shark.Net;
using System.Collections.Generic;

namespace POS.Services
{
  public class POSHostLanguageGetHandler_5_0_1000: POSPublicLanServiceHandler<string, Dictionary<string, string>>
  {
    protected override Dictionary<string, string> Process(Connection connection, string data)
    {
      return Language.All;
    }
  }
}
