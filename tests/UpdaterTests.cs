/*
 * Runs the updater against an HTTP server on loopback. Serve points the updater's element at that
 * server, chooses the version to advertise from the updater's current one, and records every
 * request path. The server answers the version query and the download of a small compiled program
 * that writes its command-line arguments to a file next to itself. One test advertises a newer
 * major version and expects the download, a /quiet launch and a hidden tray icon. The other
 * advertises the current version and expects only version queries and no downloaded file.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Concurrent;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using HOMo.Actions.PeriodicActions;
using HOMo.Configuration;
using Microsoft.CSharp;
using Xunit;

namespace HOMo.Tests
{
    public class UpdaterTests
    {
        // The update records the arguments it was started with beside itself.
        static readonly string Setup = new CSharpCodeProvider().CompileAssemblyFromSource(
            new CompilerParameters { GenerateExecutable = true, OutputAssembly = Path.GetTempFileName() + ".exe" },
            "class Setup { static void Main(string[] a) { System.IO.File.WriteAllText(System.Reflection.Assembly.GetEntryAssembly().Location + \".args\", string.Join(\" \", a)); } }")
            .PathToAssembly;

        /// <summary>
        /// Serves LATEST/VERSION and {version}/{exe} on loopback at the updater's link, and
        /// returns the paths asked for.
        /// </summary>
        static ConcurrentQueue<string> Serve(CompositionContainer container, Func<Version, Version> latest)
        {
            // Listening on port 0 lets the system pick a free port; the listener is stopped at
            // once so HttpListener can register that same port.
            var portFinder = new TcpListener(IPAddress.Loopback, 0);
            portFinder.Start();
            var link = $"http://127.0.0.1:{((IPEndPoint)portFinder.LocalEndpoint).Port}/homo/";
            portFinder.Stop();
            var element = container.GetExportedValue<UpdaterElement>();
            // The element keeps the link without its trailing slash, while the HttpListener prefix
            // must end with one.
            element.Link = new Uri(link.TrimEnd('/'));
            var version = latest(container.GetExportedValue<Updater>().CurrentVersion);
            // Deleting any earlier download lets the tests tell whether this run fetched the file.
            File.Delete(Path.Combine(Path.GetTempPath(), element.Exe));

            var requests = new ConcurrentQueue<string>();
            var listener = new HttpListener();
            listener.Prefixes.Add(link);
            listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    var context = await listener.GetContextAsync();
                    var path = context.Request.Url.AbsolutePath;
                    requests.Enqueue(path);
                    // Paths are matched by suffix, and any other path gets an empty body. For a
                    // current version of 2.x, the newer-version test answers "3.0" and serves the
                    // program at /homo/3.0/ followed by the element's Exe name.
                    context.Response.Close(
                        path.EndsWith("/LATEST/VERSION") ? Encoding.ASCII.GetBytes(version.ToString())
                        : path.EndsWith($"/{version}/{element.Exe}") ? File.ReadAllBytes(Setup)
                        : new byte[0],
                        false);
                }
            });
            return requests;
        }

        [Fact]
        public void NewerVersionIsDownloadedAndStartedQuietly()
        {
            using (var container = Composition.Compose())
            {
                Serve(container, current => new Version(current.Major + 1, 0));
                var form = container.GetExportedValue<MainForm>();
                Assert.NotEqual(IntPtr.Zero, form.Handle);
                var updater = container.GetExportedValue<Updater>();
                var exe = Path.Combine(Path.GetTempPath(), container.GetExportedValue<UpdaterElement>().Exe);
                File.Delete(exe + ".args");
                updater.Start();
                // The .args file appears only after the downloaded program has run, so waiting for
                // it covers both the download and the launch.
                Composition.WaitUntil(() => File.Exists(exe + ".args"));
                Composition.Stop(updater);

                Assert.Empty(updater.ExceptionHistory);
                Assert.Equal(File.ReadAllBytes(Setup), File.ReadAllBytes(exe));
                // The program joins its arguments with spaces, so this text shows it got exactly
                // one argument, /quiet.
                Assert.Equal("/quiet", File.ReadAllText(exe + ".args"));
                Assert.False(form.notifyIcon.Visible);
            }
        }

        [Fact]
        public void SameVersionDownloadsNothing()
        {
            using (var container = Composition.Compose())
            {
                var requests = Serve(container, current => current);
                var updater = container.GetExportedValue<Updater>();
                updater.Start();
                // Two requests show the updater asked at least twice, so it had already handled
                // one answer without downloading anything.
                Composition.WaitUntil(() => requests.Count >= 2);
                Composition.Stop(updater);

                Assert.Empty(updater.ExceptionHistory);
                Assert.All(requests, r => Assert.Equal("/homo/LATEST/VERSION", r));
                Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), container.GetExportedValue<UpdaterElement>().Exe)));
                Assert.True(container.GetExportedValue<MainForm>().notifyIcon.Visible);
            }
        }
    }
}
