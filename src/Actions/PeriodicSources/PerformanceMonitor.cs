/*
 * Samples the configured performance counters on each run and rates recent load as green, yellow
 * or red. The constructor creates one PerformanceCounter per configured name. GetData reads each
 * counter's next value. GetStatus takes the highest counter in each recent sample, finds the
 * median of those peaks, and compares it with the configured thresholds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using HOMo.Configuration;
using HOMo.Properties;

namespace HOMo.Actions.PeriodicSources
{
    [Export]
    class PerformanceMonitor
        : PeriodicSource<PerformanceMonitorElement, Dictionary<string, float>>
        , IStatusReporter
    {
        private Dictionary<string, PerformanceCounter> counters;

        private bool disposed;

        [ImportingConstructor]
        public PerformanceMonitor([Import("HistorySpan")] TimeSpan historySpan, PerformanceMonitorElement configuration)
            : base(historySpan, configuration)
        {
            // Duplicate configured names make ToDictionary throw, and construction fails.
            this.counters = configuration.Counters.ToDictionary(c => c.Name, c => new PerformanceCounter(c.Category, c.Counter, c.Instance));
        }

        /// <summary>
        /// NextValue on a rate counter returns 0 on its first call, so the first sample can be low.
        /// </summary>
        protected override async Task<Dictionary<string, float>> GetData()
            => this.counters.ToDictionary(kv => kv.Key, kv => kv.Value.NextValue());

        public IStatusReporter.Status GetStatus(TimeSpan timeSpan)
        {
            // Each value is divided by 100, so a counter reading 85 becomes 0.85 before the median
            // is compared with the thresholds.
            var peaks = this.GetCurrentHistory(timeSpan)
                            .Select(e => e.Data.Max(kv => kv.Value / 100d))
                            .OrderBy(v => v);
            // For the sorted peaks 0.2, 0.5, 0.9, the index is 3/2 = 1, so the median is 0.5. With
            // four peaks it picks index 2, the upper middle value. With no history the result is
            // 0, which rates as green.
            var median = peaks.ElementAtOrDefault(peaks.Count() / 2);

            var ret = new IStatusReporter.Status
            {
                text = string.Format(CultureInfo.InvariantCulture, Resources.iconTextPerformanceFormat, 100 * median),
                level = IStatusReporter.Level.Green
            };
            // Checked in order: a median above both thresholds ends as red, because the second
            // check overwrites yellow.
            if (median > this.configuration.StatusMaxGreenMedian)
            {
                ret.level = IStatusReporter.Level.Yellow;
            }
            if (median > this.configuration.StatusMaxYellowMedian)
            {
                ret.level = IStatusReporter.Level.Red;
            }

            return ret;
        }

        protected override void Dispose(bool disposing)
        {
            if (this.disposed)
            {
                return;
            }

            if (disposing)
            {
                this.counters.ToList().ForEach(kv => kv.Value.Dispose());
            }

            this.disposed = true;
            base.Dispose(disposing);
        }
    }
}
