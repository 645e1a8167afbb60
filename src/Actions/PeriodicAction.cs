/*
 * Declares the base for background jobs that repeat until stopped, with one task and one
 * cancellation source per run and a time-limited list of the exceptions they raised. A subclass
 * must implement Start to create both the task and the source; StopAsync cancels the task, waits
 * for it, and releases both. Because of the inherited export, the composition container exports
 * every derived class under this base type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading;
using System.Threading.Tasks;

namespace HOMo.Actions
{
    [InheritedExport]
    internal abstract class PeriodicAction : IDisposable
    {

        protected readonly TimeSpan historySpan;
        /// <summary>
        /// Entries are added from the background loop, so writers lock this list.
        /// </summary>
        protected readonly List<HistoryEntry<Exception>> exceptionHistory = new List<HistoryEntry<Exception>>();
        public IReadOnlyList<HistoryEntry<Exception>> ExceptionHistory => exceptionHistory;

        protected Task session = null;
        protected CancellationTokenSource sessionStopper = null;

        protected PeriodicAction(TimeSpan historySpan)
        {
            this.historySpan = historySpan;
        }

        public abstract void Start();
        /// <summary>
        /// Cancelling before awaiting matters: awaiting first would wait on a loop that only exits
        /// once cancellation is requested. Clearing both fields afterwards lets a later Start begin
        /// a new session.
        /// </summary>
        public async Task StopAsync()
        {
            if (session != null && sessionStopper != null)
            {
                sessionStopper.Cancel();
                await session;
                session.Dispose();
                session = null;
                sessionStopper.Dispose();
                sessionStopper = null;
            }
        }

        protected abstract Task RunSingleAsync();

        bool disposed = false;
        /// <summary>
        /// Only records that disposal has happened; subclasses release their own resources and then
        /// call this.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;
            disposed = true;
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
