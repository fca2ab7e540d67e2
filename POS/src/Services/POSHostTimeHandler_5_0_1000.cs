/*
 * Answers with the current UTC time from RMSTime; the string argument is not used.
 */
using POS.Net;
using RMS.Runtime;
using Shark;
using Shark.Net;
using System;

namespace POS.Services
{
  public class POSHostTimeHandler_5_0_1000: POSPublicLanServiceHandler<string, DateTime>
  {
    protected override DateTime Process(Connection connection, string data)
    {
      return RMSTime.UtcNow;
    }
  }
}
