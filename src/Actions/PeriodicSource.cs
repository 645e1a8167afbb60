/*
 * Keeps a time-limited history of the values a periodic source collects. HistoryEntry pairs each
 * value with the local time of its creation. RunSingleAsync prunes old entries, calls GetData and
 * appends the result. Readers receive a filtered copy made under the same lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using HOMo.Configuration;

namespace HOMo.Actions
{
    class HistoryEntry<TData>
    {
        private readonly DateTime dateTime;
        public DateTime DateTime => this.dateTime;

        private readonly TData data;
        public TData Data => this.data;

        public HistoryEntry(TData data)
        {
            this.data = data;
            this.dateTime = DateTime.Now;
        }

        /// <summary>
        /// Lets a plain TData or Exception be stored directly in a history list.
        /// </summary>
        public static implicit operator HistoryEntry<TData>(TData data)
        {
            return new HistoryEntry<TData>(data);
        }
    }

    abstract class PeriodicSource<TConfigurationElement, TData>
        : PeriodicAction<TConfigurationElement>
        where TConfigurationElement : PeriodicSourceElement
        where TData : class
    {
        protected readonly List<HistoryEntry<TData>> history;
        protected abstract Task<TData> GetData();

        public IReadOnlyList<HistoryEntry<TData>> History => this.history;

        protected PeriodicSource(TimeSpan historySpan, TConfigurationElement configuration)
            : base(historySpan, configuration)
        {
            this.history = new List<HistoryEntry<TData>>();
        }

        /// <summary>
        /// GetData is awaited outside the lock because C# does not allow an await inside a lock
        /// body, so the list is locked twice.
        /// </summary>
        protected override async Task RunSingleAsync()
        {
            lock (this.history)
            {
                this.history.RemoveAll(e => DateTime.Now - e.DateTime > this.historySpan);
            }

            HistoryEntry<TData> data = await this.GetData();

            lock (this.history)
            {
                this.history.Add(data);
            }
        }

        /// <summary>
        /// Returns a new list, so callers can enumerate it while the loop keeps adding. Example:
        /// with a window of 5 minutes, an entry made 6 minutes ago is left out, even if historySpan
        /// still keeps it.
        /// </summary>
        public IReadOnlyList<HistoryEntry<TData>> GetCurrentHistory(TimeSpan timeSpan)
        {
            lock (this.history)
            {
                return this.history.Where(e => DateTime.Now - e.DateTime < timeSpan).ToList();
            }
        }
    }
}
