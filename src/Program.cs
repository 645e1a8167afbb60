using System;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using HOMo.Actions;

namespace HOMo
{
    static class Program
    {
        /// <summary>
        /// Composes the assembly's parts, starts every periodic action, shows the main window, and
        /// stops the actions when it closes. The container disposes the parts it made.
        /// </summary>
        [STAThread]
        static void Main()
        {
            using (var container = new CompositionContainer(new AssemblyCatalog(typeof(Program).Assembly)))
            {
                var form = container.GetExportedValue<MainForm>();
                var actions = container.GetExportedValues<PeriodicAction>().ToList();
                actions.ForEach(a => a.Start());

                Application.Run(form);

                // Off the window's thread, so the awaits in StopAsync need no message loop.
                Task.Run(() => Task.WhenAll(actions.Select(a => a.StopAsync()))).Wait();
            }
        }
    }
}
