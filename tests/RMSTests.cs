using System;
using System.Threading;
using RMS.Net;
using RMS.Runtime;
using Shark.Components;
using Xunit;

[assembly: SharkService("RMS:Time", typeof(Tests.TimeHandler))]

namespace Tests
{
    public class TimeHandler : StandardServiceHandler<string, DateTime>
    {
        /// <summary>
        /// Three days ahead, so the local clock alone can never land in the asserted range.
        /// </summary>
        public static readonly DateTime Answer = DateTime.UtcNow.AddDays(3);

        protected override DateTime Process(RMSRequestInfo<string, RMSPublicAccess> request) => Answer;
    }

    public class RMSTests
    {
        [Fact]
        public void RMSTime_takes_the_time_the_server_answers()
        {
            TestHost.Start();

            // Fails after 10 seconds instead of hanging if synchronization never completes.
            Assert.True(SpinWait.SpinUntil(() => RMSTime.Synchronized, 10000));
            // RMSTime counts in steps of 10 ms.
            Assert.InRange(RMSTime.UtcNow, TimeHandler.Answer.AddMilliseconds(-10), TimeHandler.Answer.AddMinutes(1));
        }
    }
}
