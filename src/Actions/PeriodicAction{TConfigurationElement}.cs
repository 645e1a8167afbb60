/*
 * Runs RunSingleAsync on a background task, once every configured Interval, until the cancellation
 * source is cancelled. Each pass first removes exceptions older than historySpan, then runs one
 * step and records any exception it throws. Waiting on the cancellation token lets StopAsync end
 * the wait at once.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using HOMo.Configuration;

namespace HOMo.Actions
{
    abstract class PeriodicAction<TConfigurationElement>
        : PeriodicAction
        where TConfigurationElement : PeriodicActionElement
    {
        protected readonly TConfigurationElement configuration;

        protected PeriodicAction(TimeSpan historySpan, TConfigurationElement configuration)
            : base(historySpan)
        {
            this.configuration = configuration;
        }

        public override void Start()
        {
            // A second Start call while a session exists does nothing.
            if (session == null || sessionStopper == null)
            {
                this.sessionStopper = new CancellationTokenSource();
                this.session = Task.Run(
                    async () =>
                    {
                        while (!this.sessionStopper.Token.IsCancellationRequested)
                        {
                            // Old entries are removed before each step, so an exception is dropped
                            // on the first pass after it becomes older than historySpan.
                            lock (this.exceptionHistory)
                            {
                                this.exceptionHistory.RemoveAll(e => DateTime.Now - e.DateTime > this.historySpan);
                            }

                            try
                            {
                                await this.RunSingleAsync();
                            }
                            catch (Exception ex)
                            {
                                lock (this.exceptionHistory)
                                {
                                    // Uses the implicit conversion to HistoryEntry, which stamps
                                    // the current time.
                                    this.exceptionHistory.Add(ex);
                                }
                            }

                            try
                            {
                                // Cancellation during this wait throws, and the return ends the
                                // loop, so StopAsync's await completes.
                                await Task.Delay(this.configuration.Interval, this.sessionStopper.Token);
                            }
                            catch (OperationCanceledException)
                            {
                                return;
                            }
                        }
                    },
                    this.sessionStopper.Token);
            }
        }
    }
}
