/*
 * Polls WMI with the configured queries and merges all returned objects into a single dictionary
 * per run. It maps each object path to that object's property names and values. The constructor
 * connects each scope and checks the queried class once. A query that fails this check is recorded
 * in the exception history and skipped, so the remaining queries still run. Each poll runs every
 * searcher at the same time through asynchronous observers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Management;
using System.Threading.Tasks;
using HOMo.Configuration;

namespace HOMo.Actions.PeriodicSources
{
    [Export]
    class ManagementMonitor
        : PeriodicSource<ManagementMonitorElement, Dictionary<string, Dictionary<string, object>>>
    {
        private readonly List<ManagementObjectSearcher> searchers;

        private bool disposed;

        [ImportingConstructor]
        public ManagementMonitor([Import("HistorySpan")] TimeSpan historySpan, ManagementMonitorElement configuration)
            : base(historySpan, configuration)
        {
            this.searchers = new List<ManagementObjectSearcher>();
            foreach (var query in configuration.Queries)
            {
                try
                {
                    // Any failure here leaves out only this query.
                    this.searchers.Add(this.CreateSearcher(query.Scope, query.Query));
                }
                catch (Exception ex)
                {
                    this.exceptionHistory.Add(ex);
                }
            }
        }

        /// <summary>
        /// Connects the scope if needed, then binds the class named in the query's FROM clause
        /// through a cloned path, so a bad scope or class fails during construction rather than on
        /// each poll.
        /// </summary>
        private ManagementObjectSearcher CreateSearcher(string scopeString, string queryString)
        {
            var scope = new ManagementScope(scopeString);
            if (!scope.IsConnected)
            {
                scope.Connect();
            }

            var query = new SelectQuery(queryString);
            // Cloned so that setting ClassName does not change the scope's own path.
            var path = scope.Path.Clone();
            path.ClassName = query.ClassName;
            using (var cls = new ManagementClass(path))
            {
                cls.Get();
            }

            return new ManagementObjectSearcher(scope, query);
        }
        private static Dictionary<string, object> GetManagementObjectData(ManagementObject managementObject)
        {
            var ret = new Dictionary<string, object>();
            foreach (var p in managementObject.Properties)
            {
                ret[p.Name] = p.Value;
            }
            return ret;
        }

        /// <summary>
        /// Returns the same shape as ExecuteQueryAsync, but blocks while it enumerates. A second
        /// object with the same path replaces the first.
        /// </summary>
        private Dictionary<string, Dictionary<string, object>> ExecuteQuery(ManagementObjectSearcher searcher)
        {
            var results = new Dictionary<string, Dictionary<string, object>>();
            foreach (ManagementObject mo in searcher.Get())
            {
                using (mo)
                {
                    results[mo.Path.ToString()] = GetManagementObjectData(mo);
                }
            }
            return results;
        }

        /// <summary>
        /// Adapts the event-based WMI API to a Task. ObjectReady fills the dictionary for each
        /// object, and Completed completes the task source. A failed status is recorded as an
        /// exception, but whatever objects arrived before the failure are still returned.
        /// </summary>
        private async Task<Dictionary<string, Dictionary<string, object>>> ExecuteQueryAsync(ManagementObjectSearcher searcher)
        {
            var results = new Dictionary<string, Dictionary<string, object>>();

            var observer = new ManagementOperationObserver();

            var completedTCS = new TaskCompletionSource<CompletedEventArgs>();

            CompletedEventHandler onCompleted = (sender, e) =>
            {
                // SetResult throws if it is called twice, so this relies on Completed being raised
                // once per Get.
                completedTCS.SetResult(e);
            };
            ObjectReadyEventHandler onObjectReady = (sender, e) =>
            {
                using (e.NewObject)
                {
                    if (e.NewObject is ManagementObject mo)
                    {
                        results[mo.Path.ToString()] = GetManagementObjectData(mo);
                    }
                }
            };

            observer.Completed += onCompleted;
            observer.ObjectReady += onObjectReady;

            searcher.Get(observer);
            var args = await completedTCS.Task;

            // Unsubscribing after completion stops the handlers from holding on to this call's
            // results and task source.
            observer.Completed -= onCompleted;
            observer.ObjectReady -= onObjectReady;

            if (args.Status != ManagementStatus.NoError)
            {
                var so = args.StatusObject?.GetText(TextFormat.Mof);
                var ex = new ManagementException($"{nameof(CompletedEventArgs)}.{nameof(CompletedEventArgs.Status)} = {args.Status}, {nameof(CompletedEventArgs)}.{nameof(CompletedEventArgs.StatusObject)} = {so}");
                lock (this.exceptionHistory)
                {
                    this.exceptionHistory.Add(ex);
                }
            }

            return results;
        }

        /// <summary>
        /// If two searchers return the same object path, ToDictionary throws. The loop then records
        /// that exception, and no entry is added for this run.
        /// </summary>
        protected override async Task<Dictionary<string, Dictionary<string, object>>> GetData()
            => (await Task.WhenAll(this.searchers.Select(s => this.ExecuteQueryAsync(s))))
            .SelectMany(o => o)
            .ToDictionary(kv => kv.Key, kv => kv.Value);


        protected override void Dispose(bool disposing)
        {
            if (this.disposed)
            {
                return;
            }

            if (disposing)
            {
                // Only searchers created successfully are in the list, so each one is disposed
                // exactly once.
                this.searchers.ForEach(s => s.Dispose());
            }

            this.disposed = true;
            base.Dispose(disposing);
        }
    }
}
