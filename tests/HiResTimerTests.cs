/*
 * Checks that HiResTimer reports one sample whose maximum and average lie near a 100 ms sleep, and
 * that a timer stopped without a start reports that it never started.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading;
using Obtanix.Utility;
using Xunit;

namespace Obtanix.Tests
{
    public class HiResTimerTests
    {
        [Fact]
        public void TimerMeasuresOneSampleOfASleep()
        {
            var timer = new HiResTimer("sleep");
            timer.Start();
            Thread.Sleep(100);
            timer.Stop();

            var report = timer.ToString();
            Assert.Contains("Samples: 1", report);
            foreach (var name in new[] { "Max", "Average" })
            {
                // The 0.09 lower bound allows a sleep slightly short of 100 ms; the upper bound
                // allows for slow scheduling.
                var seconds = double.Parse(Regex.Match(report, name + @" Seconds: (\S+)").Groups[1].Value, CultureInfo.CurrentCulture);
                Assert.InRange(seconds, 0.09, 5.0);
            }
        }

        [Fact]
        public void StopWithoutStartReportsNeverStarted()
        {
            var timer = new HiResTimer("idle");
            timer.Stop();
            Assert.Equal("idle never started", timer.ToString());
        }
    }
}
