/*
 * On each period, pings every configured host at the same time and records a host-to-reply map as
 * one history entry. Its status combines two figures over a history window: how many entries had
 * any failed host, and the median of each entry's slowest roundtrip. Either figure above the
 * configured green or yellow limits raises the level. Each host gets its own Ping object, which is
 * disposed with the source.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace HOMo.Actions.PeriodicSources
{
	[Export]
	class Ping : PeriodicSource<Configuration.PingElement, Dictionary<string, PingReply>>, IStatusReporter
	{
		readonly List<Pinger> pingers;

		bool disposed;

		[ImportingConstructor]
		public Ping([Import("HistorySpan")] TimeSpan historySpan, Configuration.PingElement configuration)
			: base(historySpan, configuration)
		{
			IEnumerable<string> hosts = configuration.Hosts.Select(h => h.Host);
			pingers = hosts.Select(h => new Pinger(h, configuration.Timeout)).ToList();
		}

		protected override async Task<Dictionary<string, PingReply>> GetData()
		{
			IEnumerable<Task<KeyValuePair<string, PingReply>>> tasks = pingers.Select(p => p.Ping());

			KeyValuePair<string, PingReply>[] results = await Task.WhenAll(tasks);

			// ToDictionary throws on a repeated host, so configured hosts must be distinct.
			return results.ToDictionary(kv => kv.Key, kv => kv.Value);
		}

		int GetNumErrors(TimeSpan timeSpan)
		{
			IEnumerable<bool> errors = GetCurrentHistory(timeSpan).Select(e => e.Data.Any(d => d.Value.Status != IPStatus.Success)).ToArray();

			IEnumerable<bool> counts;
			if (this.configuration.StatusIgnoreSingleErrors)
			{
				// Only adjacent failing pairs count here: errors F,T,T,T,F give pairs F,T,T,F, so
				// 2 errors instead of 3.
				counts = errors
					.Zip(errors.Skip(1), (first, second) => first && second);
			}
			else
			{
				counts = errors;
			}

			return counts.Count(e => e);
		}

		long GetMedianRoundtripTime(TimeSpan timeSpan)
		{
			IOrderedEnumerable<long> values = GetCurrentHistory(timeSpan)
				.Select(e => e.Data.Max(d => d.Value.RoundtripTime))
				.OrderBy(v => v);

			// With five values, index 2 is the middle; with four, it takes the upper of the two
			// middle values; an empty history gives 0.
			return values.ElementAtOrDefault(values.Count() / 2);
		}

		public IStatusReporter.Status GetStatus(TimeSpan timeSpan)
		{
			int numErrors = GetNumErrors(timeSpan);
			long medianRoundTripTime = GetMedianRoundtripTime(timeSpan);

			IStatusReporter.Status status = new IStatusReporter.Status { text = string.Format(CultureInfo.InvariantCulture, Properties.Resources.iconTextPingFormat, medianRoundTripTime, numErrors), level = IStatusReporter.Level.Green };
			if (numErrors > configuration.StatusMaxGreenErrors || medianRoundTripTime > configuration.StatusMaxGreenMedian)
			{
				status.level = IStatusReporter.Level.Yellow;
			}
			// This check runs after the yellow one so Red overrides it, and both limits use a
			// strict greater-than.
			if (numErrors > configuration.StatusMaxYellowErrors || medianRoundTripTime > configuration.StatusMaxYellowMedian)
			{
				status.level = IStatusReporter.Level.Red;
			}
			return status;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposed)
			{
				return;
			}

			if (disposing)
			{
				pingers.ForEach(p => p.Dispose());
			}
			disposed = true;

			base.Dispose(disposing);
		}

		class Pinger : System.Net.NetworkInformation.Ping
		{
			string host;
			int timeout;

			public Pinger(string host, TimeSpan timeout)
			{
				this.host = host;
				// SendPingAsync takes an int, so the timeout is cut to whole milliseconds.
				this.timeout = (int)timeout.TotalMilliseconds;
			}

			public async Task<KeyValuePair<string, PingReply>> Ping()
			{
				// An empty buffer sends the echo request with no payload.
				PingReply reply = await SendPingAsync(host, timeout, Array.Empty<byte>());
				return new KeyValuePair<string, PingReply>(host, reply);
			}
		}
	}
}
