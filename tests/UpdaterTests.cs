using System;
using System.CodeDom.Compiler;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using HOMo.Actions.PeriodicActions;
using HOMo.Configuration;
using Microsoft.CSharp;
using Xunit;

namespace HOMo.Tests
{
    public class UpdaterTests
    {
        /// <summary>
        /// Serves a folder laid out as the update server's, on loopback, for one updater; the
        /// update records the arguments it was started with beside itself.
        /// </summary>
        static (Updater updater, MainForm form, ConcurrentQueue<string> requests, string exe) Serve(
            System.ComponentModel.Composition.Hosting.CompositionContainer container, Func<Updater, Version> version)
        {
            var setup = new CSharpCodeProvider().CompileAssemblyFromSource(
                new CompilerParameters { GenerateExecutable = true, OutputAssembly = Path.GetTempFileName() + ".exe" },
                "class Setup { static void Main(string[] a) { System.IO.File.WriteAllText(System.Reflection.Assembly.GetEntryAssembly().Location + \".args\", string.Join(\" \", a)); } }");
            var listenerForPort = new TcpListener(IPAddress.Loopback, 0);
            listenerForPort.Start();
            int port = ((IPEndPoint)listenerForPort.LocalEndpoint).Port;
            listenerForPort.Stop();

            var element = container.GetExportedValue<UpdaterElement>();
            element.Link = new Uri($"http://127.0.0.1:{port}/homo");
            var updater = container.GetExportedValue<Updater>();
            var exe = Path.Combine(Path.GetTempPath(), element.Exe);
            File.Delete(exe);
            File.Delete(exe + ".args");

            var requests = new ConcurrentQueue<string>();
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/homo/");
            listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    var context = await listener.GetContextAsync();
                    var path = context.Request.Url.AbsolutePath;
                    requests.Enqueue(path);
                    if (path == "/homo/LATEST/VERSION")
                    {
                        context.Response.Close(System.Text.Encoding.ASCII.GetBytes(version(updater).ToString()), false);
                    }
                    else if (path == $"/homo/{version(updater)}/{element.Exe}")
                    {
                        context.Response.Close(File.ReadAllBytes(setup.PathToAssembly), false);
                    }
                    else
                    {
                        context.Response.StatusCode = 404;
                        context.Response.Close();
                    }
                }
            });
            return (updater, container.GetExportedValue<MainForm>(), requests, setup.PathToAssembly);
        }

        [Fact]
        public void NewerVersionIsDownloadedAndStartedQuietly()
        {
            using (var container = Composition.Compose())
            {
                var (updater, form, requests, setup) = Serve(container, u => new Version(u.CurrentVersion.Major + 1, 0));
                var exe = Path.Combine(Path.GetTempPath(), container.GetExportedValue<UpdaterElement>().Exe);
                updater.Start();
                Composition.WaitUntil(() => File.Exists(exe + ".args"));
                Composition.Stop(updater);

                Assert.Empty(updater.ExceptionHistory);
                Assert.Equal(File.ReadAllBytes(setup), File.ReadAllBytes(exe));
                Assert.Equal("/quiet", File.ReadAllText(exe + ".args"));
                Assert.False(form.notifyIcon.Visible);
            }
        }

        [Fact]
        public void SameVersionDownloadsNothing()
        {
            using (var container = Composition.Compose())
            {
                var (updater, form, requests, _) = Serve(container, u => u.CurrentVersion);
                updater.Start();
                Composition.WaitUntil(() => requests.Count >= 2);
                Composition.Stop(updater);

                Assert.Empty(updater.ExceptionHistory);
                Assert.All(requests, r => Assert.Equal("/homo/LATEST/VERSION", r));
                Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), container.GetExportedValue<UpdaterElement>().Exe)));
                Assert.True(form.notifyIcon.Visible);
            }
        }
    }
}
