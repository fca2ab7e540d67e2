/*
 * Checks that RMSTime takes its time from the RMS:Time service registered in this assembly, and
 * that a TableFragment draws a far-aligned column in the right half of the page.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using RMS.Data;
using RMS.Net;
using RMS.Printing;
using RMS.Runtime;
using Shark.Components;
using Xunit;

[assembly: SharkService("RMS:Time", typeof(Tests.TimeHandler))]

namespace Tests
{
    public class TimeHandler : StandardServiceHandler<string, DateTime>
    {
        /// <summary>
        /// Set three days ahead of the time the class loads, so a clock that has synchronised with
        /// the service cannot be mistaken for the local time.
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

            Assert.True(SpinWait.SpinUntil(() => RMSTime.Synchronized, 10000));
            // RMSTime counts in steps of 10 ms.
            Assert.InRange(RMSTime.UtcNow, TimeHandler.Answer.AddMilliseconds(-10), TimeHandler.Answer.AddMinutes(1));
        }

        [Fact]
        public void A_wrapping_column_is_drawn_at_its_alignment()
        {
            var table = new TableFragment();
            table.SetColumns("");
            table.SetAligns(Alignment.Far);
            table.AddRow("12");
            using (var page = new Bitmap(200, 40))
            using (var g = Graphics.FromImage(page))
            {
                g.Clear(Color.White);
                table.Draw(g, 0, 200);
                // Reports whether any pixel in columns from up to, but not including, to has a red
                // value below 128.
                Func<int, int, bool> inked = (from, to) => Enumerable.Range(from, to - from).Any(x => Enumerable.Range(0, 40).Any(y => page.GetPixel(x, y).R < 128));
                // With far alignment on a 200-pixel width, "12" leaves the left half blank and
                // puts ink in the right half.
                Assert.False(inked(0, 100));
                Assert.True(inked(100, 200));
            }
        }
    }
}
