/*
 * Runs the updater and a ping together for three history spans to check scheduling. Failing runs
 * are logged and repeated, and a second Start adds no session. Entries older than the history span
 * are pruned, runs are at least an interval apart, and nothing more is recorded after StopAsync.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using HOMo.Actions.PeriodicActions;
using HOMo.Actions.PeriodicSources;
using HOMo.Configuration;
using Xunit;

namespace HOMo.Tests
{
    public class SchedulingTests
    {
        [Fact]
        public void RunsGoOnAfterFailuresNeverOverlapArePrunedAndStop()
        {
            using (var container = Composition.Compose())
            {
                var historySpan = container.GetExportedValue<TimeSpan>("HistorySpan");
                var interval = container.GetExportedValue<PingElement>().Interval;
                var updater = container.GetExportedValue<Updater>();
                var ping = container.GetExportedValue<Ping>();
                updater.Start();
                ping.Start();
                ping.Start();
                // Three spans long, so any entry from the first span must have been pruned by the
                // end.
                Thread.Sleep(historySpan + historySpan + historySpan);
                Composition.Stop(updater);
                Composition.Stop(ping);

                // Nothing answers the updater's link, so every run fails and the next one comes.
                Assert.True(updater.ExceptionHistory.Count >= 2);
                Assert.All(updater.ExceptionHistory, e => Assert.IsType<HttpRequestException>(e.Data));

                // Anything older than one history span, with half a second of slack, should be
                // gone.
                var oldest = DateTime.Now - historySpan - TimeSpan.FromSeconds(0.5);
                Assert.All(updater.ExceptionHistory.Select(e => e.DateTime).Concat(ping.History.Select(e => e.DateTime)), t => Assert.True(t > oldest));

                // One session only, which waits the interval after each run.
                Assert.Empty(ping.ExceptionHistory);
                var times = ping.History.Select(e => e.DateTime).ToList();
                // Each gap may fall short of the interval by at most 15 ms; the message shows the
                // offending gap.
                Assert.All(times.Zip(times.Skip(1), (a, b) => b - a), gap => Assert.True(gap > interval - TimeSpan.FromMilliseconds(15), gap.ToString()));

                int count = ping.History.Count;
                // Three intervals after stopping, the count must not have grown.
                Thread.Sleep(interval + interval + interval);
                Assert.Equal(count, ping.History.Count);
            }
        }
    }
}
