/*
 * On each period, asks every imported status reporter about the configured history span, takes the
 * worst level and joins the non-blank texts. It then posts an icon and tooltip update to the
 * form's thread. Both values are worked out on the calling thread. BeginInvoke does not wait for
 * the update, so the run ends before the icon changes.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using HOMo.Configuration;
using HOMo.Properties;

namespace HOMo.Actions.PeriodicActions
{
	[Export]
	internal class IconChanger : PeriodicAction<IconChangerElement>
	{
		readonly MainForm form;
		readonly System.Windows.Forms.NotifyIcon notifyIcon;
		readonly IEnumerable<IStatusReporter> statusReporters;

		[ImportingConstructor]
		public IconChanger([Import("HistorySpan")] System.TimeSpan historySpan, IconChangerElement configuration, MainForm form, [ImportMany]IEnumerable<IStatusReporter> statusReporters)
			: base(historySpan, configuration)
		{
			this.form = form;
			this.notifyIcon = form.notifyIcon;
			this.statusReporters = statusReporters;
		}

		protected override async Task RunSingleAsync()
		{
			// The sequence is lazy, so each reporter's GetStatus runs once for Max and again for
			// the texts.
			IEnumerable<IStatusReporter.Status> statii = statusReporters.Select(r => r.GetStatus(this.configuration.HistorySpan));

			// Max picks the worst level because the enum order is Green, Yellow, Red, so one Red
			// reporter turns the icon red.
			IStatusReporter.Level level = statii.Max(s => s.level);
			// ToList fixes the texts now, before the lambda runs later on the UI thread.
			IEnumerable<string> texts = statii.Select(s => s.text).Where(t => !string.IsNullOrWhiteSpace(t)).ToList();

			// The tray icon belongs to the window's thread, which Mono's NotifyIcon needs.
			form.BeginInvoke((System.Action)(() =>
			{
				switch (level)
				{
					case IStatusReporter.Level.Green:
						notifyIcon.Icon = Resources.greenIcon;
						break;
					case IStatusReporter.Level.Yellow:
						notifyIcon.Icon = Resources.yellowIcon;
						break;
					case IStatusReporter.Level.Red:
						notifyIcon.Icon = Resources.redIcon;
						break;
				}

				// The tray's text holds at most 63 characters; a longer one throws.
				string text = string.Join("; ", texts);
				// For example, four 20-character texts join to 86 characters (three separators of
				// two), which are cut to the first 63.
				notifyIcon.Text = text.Length > 63 ? text.Substring(0, 63) : text;
			}));
		}
	}
}
