/*
 * Checks a server for a version newer than the running assembly. If one exists, it downloads that
 * version's installer to the temp folder, hides the tray icon and starts the installer quietly.
 * The version file and the installer both come from paths appended to the configured link. The
 * HttpClient it owns is released once, on disposal.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace HOMo.Actions.PeriodicActions
{
	[Export]
	internal class Updater : PeriodicAction<Configuration.UpdaterElement>
	{
		MainForm form;
		System.Windows.Forms.NotifyIcon notifyIcon;
		HttpClient httpClient;

		public Version CurrentVersion { get; }

		bool disposed;

		[ImportingConstructor]
		public Updater([Import("HistorySpan")]TimeSpan historySpan, Configuration.UpdaterElement configuration, MainForm form)
			: base(historySpan, configuration)
		{
			this.form = form;
			notifyIcon = form.notifyIcon;
			// Proxy requests use the current user's credentials, and passing true makes the client
			// dispose the handler.
			httpClient = new HttpClient(new HttpClientHandler { DefaultProxyCredentials = CredentialCache.DefaultCredentials }, true);
			CurrentVersion = typeof(Updater).Assembly.GetName().Version;
		}

		Uri GetUpdaterUri(string suffix)
		{
			UriBuilder builder = new UriBuilder(configuration.Link);
			// Appends to the link's own path: a path of /app with suffix /LATEST/VERSION gives
			// /app/LATEST/VERSION.
			builder.Path += suffix;
			return builder.Uri;
		}

		protected override async Task RunSingleAsync()
		{
			Uri checkUrl = GetUpdaterUri("/LATEST/VERSION");
			string versionText = await httpClient.GetStringAsync(checkUrl);
			// Text that is not a valid version throws here, so the run ends before any download.
			Version latestVersion = Version.Parse(versionText);

			// An equal or older version ends the run and downloads nothing.
			if (latestVersion <= CurrentVersion)
			{
				return;
			}

			string exeFilePath = Path.Combine(Path.GetTempPath(), configuration.Exe);
			// An old download is removed first, because OpenWrite alone would not truncate a
			// longer existing file.
			if (File.Exists(exeFilePath))
			{
				File.Delete(exeFilePath);
			}
			Uri downloadUrl = GetUpdaterUri($"/{latestVersion}/{configuration.Exe}");
			using (var httpStream = await httpClient.GetStreamAsync(downloadUrl))
			using (var fileStream = File.OpenWrite(exeFilePath))
			{
				await httpStream.CopyToAsync(fileStream);
			}

			// The tray icon belongs to the window's thread, which Mono's NotifyIcon needs.
			form.Invoke((Action)(() => notifyIcon.Visible = false));

			// The Process handle is released at once, and the installer keeps running by itself.
			using (Process.Start(exeFilePath, "/quiet"))
			{ }
		}

		protected override void Dispose(bool disposing)
		{
			// The flag makes a second call return without disposing the client again.
			if (disposed)
			{
				return;
			}
			if (disposing)
			{
				httpClient.Dispose();
			}
			disposed = true;

			base.Dispose(disposing);
		}
	}
}
