using System;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using HOMo.Actions;
using Xunit;

// The tests share the temp folder and the machine's loopback, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HOMo.Tests
{
    static class Composition
    {
        /// <summary>
        /// The parts of the program's assembly, composed as Program composes them.
        /// </summary>
        public static CompositionContainer Compose() => new CompositionContainer(new AssemblyCatalog(typeof(MainForm).Assembly));

        /// <summary>
        /// Waits for the condition, handling the window messages of this thread meanwhile.
        /// </summary>
        public static void WaitUntil(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(20), "timed out");
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Stops off this thread, as Program does.
        /// </summary>
        public static void Stop(PeriodicAction action) => Task.Run(() => action.StopAsync()).Wait();
    }
}
