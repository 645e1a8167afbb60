/*
 * Checks the management monitor against the repository file. Composing it records one setup error
 * for a class that does not exist. One run then gives a snapshot keyed by each object's full path.
 * A query that selects a missing property is logged as an error, while the other queries still
 * deliver their data.
 */
using System;
using System.Linq;
using System.Management;
using HOMo.Actions.PeriodicSources;
using Xunit;

namespace HOMo.Tests
{
    public class ManagementMonitorTests
    {
        [Fact]
        public void QueriesMergeByObjectPathWhileFailingQueriesAreRecorded()
        {
            using (var container = Composition.Compose())
            {
                var monitor = container.GetExportedValue<ManagementMonitor>();
                var setupError = Assert.Single(monitor.ExceptionHistory).Data;
                Assert.IsType<ManagementException>(setupError);
                Assert.Contains("Win32_NoSuchClass", setupError.Message);

                monitor.Start();
                Composition.WaitUntil(() => monitor.History.Count > 0);
                Composition.Stop(monitor);

                var root = $@"\\{Environment.MachineName}\root\cimv2:";
                var data = monitor.History[0].Data;
                Assert.Equal(
                    new[] { "Win32_LogicalDisk.DeviceID=\"/\"", "Win32_LogicalDisk.DeviceID=\"/tmp\"", "Win32_OperatingSystem.Name=\"Debian GNU/Linux\"" },
                    data.Keys.Select(k => k.Replace(root, "")).OrderBy(k => k, StringComparer.Ordinal));
                // Only the properties that the queries select are kept, in this order.
                Assert.Equal(new[] { "DeviceID", "FileSystem" }, data[root + "Win32_LogicalDisk.DeviceID=\"/tmp\""].Keys);
                Assert.Equal("tmpfs", data[root + "Win32_LogicalDisk.DeviceID=\"/tmp\""]["FileSystem"]);
                Assert.Contains(monitor.ExceptionHistory, e => e.Data is ManagementException && e.Data.Message.Contains("InvalidQuery"));
            }
        }
    }
}
