/*
 * Exercises the status reporters in the composed container: ping of the loopback hosts, ping with
 * a zero timeout against the error thresholds, the performance monitor against its median
 * thresholds, and the icon changer's tray icon and text. Most tests sample, stop, then change the
 * exported settings element and call GetStatus again. They rely on each reporter reading that same
 * shared element on every call, so no restart is needed.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using HOMo.Actions;
using HOMo.Actions.PeriodicActions;
using HOMo.Actions.PeriodicSources;
using HOMo.Configuration;
using HOMo.Properties;
using Xunit;
using IPStatus = System.Net.NetworkInformation.IPStatus;

namespace HOMo.Tests
{
    public class MonitorTests
    {
        /// <summary>
        /// Passed to GetStatus so that the whole history counts, however old.
        /// </summary>
        static readonly TimeSpan Always = TimeSpan.MaxValue;

        [Fact]
        public void PingOfLoopbackHostsIsGreen()
        {
            using (var container = Composition.Compose())
            {
                var ping = container.GetExportedValue<Ping>();
                ping.Start();
                Composition.WaitUntil(() => ping.History.Count > 0);
                Composition.Stop(ping);

                Assert.All(ping.History, e => Assert.Equal(new[] { "127.0.0.1", "localhost" }, e.Data.Keys));
                Assert.All(ping.History.SelectMany(e => e.Data.Values), r => Assert.Equal(IPStatus.Success, r.Status));
                // Takes each sample's slowest reply, sorts them and picks index Count / 2, the
                // upper median for an even count: 1, 2, 3 and 5 ms give index 2, which is 3 ms.
                var median = ping.History.Select(e => e.Data.Values.Max(r => r.RoundtripTime)).OrderBy(t => t).ElementAt(ping.History.Count / 2);
                var status = ping.GetStatus(Always);
                Assert.Equal(IStatusReporter.Level.Green, status.level);
                // Zero errors, since every reply succeeded; the invariant culture keeps the number
                // format fixed.
                Assert.Equal(string.Format(CultureInfo.InvariantCulture, Resources.iconTextPingFormat, median, 0), status.text);
            }
        }

        [Fact]
        public void PingCountsFailedRepliesAgainstTheThresholds()
        {
            using (var container = Composition.Compose())
            {
                var element = container.GetExportedValue<PingElement>();
                // A zero timeout makes every reply time out, which is asserted below.
                element.Timeout = TimeSpan.Zero;
                var ping = container.GetExportedValue<Ping>();
                ping.Start();
                Composition.WaitUntil(() => ping.History.Count >= 3);
                Composition.Stop(ping);
                int samples = ping.History.Count;
                Assert.All(ping.History.SelectMany(e => e.Data.Values), r => Assert.Equal(IPStatus.TimedOut, r.Status));

                // With n timed-out samples, n errors are above the green maximum of n - 1 but not
                // above the yellow maximum of n, so the level is yellow: for 5 samples, 5 > 4 and
                // 5 <= 5.
                element.StatusMaxGreenErrors = samples - 1;
                element.StatusMaxYellowErrors = samples;
                Assert.Equal(IStatusReporter.Level.Yellow, ping.GetStatus(Always).level);
                Assert.EndsWith($" {samples} err", ping.GetStatus(Always).text);

                // Single errors are skipped in pairs: n failed samples make n - 1 pairs.
                element.StatusIgnoreSingleErrors = true;
                // For 5 samples the count drops to 4, which equals the green maximum of 5 - 1, so
                // the level falls back to green.
                Assert.Equal(IStatusReporter.Level.Green, ping.GetStatus(Always).level);
                Assert.EndsWith($" {samples - 1} err", ping.GetStatus(Always).text);

                // With both maxima at n - 2, the n - 1 counted errors exceed both, for example 4
                // errors against maxima of 3, so the level is red.
                element.StatusMaxGreenErrors = element.StatusMaxYellowErrors = samples - 2;
                Assert.Equal(IStatusReporter.Level.Red, ping.GetStatus(Always).level);
            }
        }

        [Fact]
        public void PerformanceMonitorLevelFollowsTheMedianThresholds()
        {
            using (var container = Composition.Compose())
            {
                var monitor = container.GetExportedValue<PerformanceMonitor>();
                monitor.Start();
                Composition.WaitUntil(() => monitor.History.Count >= 3);
                Composition.Stop(monitor);

                Assert.All(monitor.History, e => Assert.Equal(new[] { "cpu" }, e.Data.Keys));
                // Counter values are percents, so they are divided by 100 onto the thresholds'
                // fraction scale; the median is picked as for ping.
                var median = monitor.History.Select(e => e.Data["cpu"] / 100d).OrderBy(v => v).ElementAt(monitor.History.Count / 2);
                var status = monitor.GetStatus(Always);
                Assert.Equal(IStatusReporter.Level.Green, status.level);
                // The text shows the median as a percent again.
                Assert.Equal(string.Format(CultureInfo.InvariantCulture, Resources.iconTextPerformanceFormat, 100 * median), status.text);

                var element = container.GetExportedValue<PerformanceMonitorElement>();
                // A green maximum just below the median turns the level yellow, and a yellow
                // maximum just below it turns it red.
                element.StatusMaxGreenMedian = median - 0.01;
                Assert.Equal(IStatusReporter.Level.Yellow, monitor.GetStatus(Always).level);
                element.StatusMaxYellowMedian = median - 0.01;
                Assert.Equal(IStatusReporter.Level.Red, monitor.GetStatus(Always).level);
            }
        }

        [Fact]
        public void IconChangerShowsTheWorstLevelAndTheJoinedTexts()
        {
            using (var container = Composition.Compose())
            {
                var notifyIcon = container.GetExportedValue<MainForm>().notifyIcon;
                // Reading Handle creates the window handle before the icon changer runs; WaitUntil
                // then pumps this thread's messages.
                Assert.NotEqual(IntPtr.Zero, container.GetExportedValue<MainForm>().Handle);
                var reporters = container.GetExportedValues<IStatusReporter>().ToList();
                var ping = container.GetExportedValue<Ping>();
                var monitor = container.GetExportedValue<PerformanceMonitor>();
                var iconChanger = container.GetExportedValue<IconChanger>();
                var actions = new PeriodicAction[] { ping, monitor, iconChanger };
                ping.Start();
                monitor.Start();
                Composition.WaitUntil(() => ping.History.Count > 0 && monitor.History.Count > 0);
                // Started only after both sources have data, so the first icon it sets already
                // reflects them.
                iconChanger.Start();

                // The icons differ by color, so one pixel near the middle tells which one is
                // shown.
                Color IconColor() => notifyIcon.Icon.ToBitmap().GetPixel(8, 8);
                // The tray text is every reporter's text joined with "; ", in the container's
                // export order.
                Composition.WaitUntil(() => IconColor() == Resources.greenIcon.ToBitmap().GetPixel(8, 8)
                    && notifyIcon.Text == string.Join("; ", reporters.Select(r => r.GetStatus(TimeSpan.FromSeconds(1)).text)));

                // A yellow maximum of -1 lies below any median, so ping turns red, and the icon
                // must show the worst level even though the performance monitor stays green.
                container.GetExportedValue<PingElement>().StatusMaxYellowMedian = -1;
                Composition.WaitUntil(() => IconColor() == Resources.redIcon.ToBitmap().GetPixel(8, 8));

                Array.ForEach(actions, Composition.Stop);
            }
        }

        class LongTextReporter : IStatusReporter
        {
            /// <summary>
            /// Only the text is set, 40 characters long.
            /// </summary>
            public IStatusReporter.Status GetStatus(TimeSpan timeSpan) => new IStatusReporter.Status { text = new string('x', 40) };
        }

        [Fact]
        public void IconChangerCutsJoinedTextsToTheTrayLimit()
        {
            using (var container = Composition.Compose())
            {
                var form = container.GetExportedValue<MainForm>();
                Assert.NotEqual(IntPtr.Zero, form.Handle);
                var reporters = new IStatusReporter[] { new LongTextReporter(), new LongTextReporter() };
                // Built directly so that its reporters are just the two long-text ones, not the
                // container's.
                var iconChanger = new IconChanger(TimeSpan.FromSeconds(1), container.GetExportedValue<IconChangerElement>(), form, reporters);
                iconChanger.Start();

                // The joined text is 40 + 2 + 40 = 82 characters.
                string joined = string.Join("; ", reporters.Select(r => r.GetStatus(Always).text));
                // The test expects the tray text cut to its first 63 characters.
                Composition.WaitUntil(() => form.notifyIcon.Text == joined.Substring(0, 63));
                Composition.Stop(iconChanger);
            }
        }
    }
}
