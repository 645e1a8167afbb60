/*
 * Checks that composing the container gives a main form with a visible tray icon, exactly the five
 * named periodic actions, and the history span of the EA/HOMo section, and that each action holds
 * that section's element of its own type.
 */
using System.Configuration;
using System.Linq;
using System.Reflection;
using HOMo.Actions;
using HOMo.Configuration;
using Xunit;

namespace HOMo.Tests
{
    public class StartTests
    {
        [Fact]
        public void CompositionGivesTheWindowAndEveryActionWithTheValuesOfItsElement()
        {
            var section = (Configuration.ConfigurationSection)ConfigurationManager.GetSection("EA/HOMo");
            using (var container = Composition.Compose())
            {
                Assert.True(container.GetExportedValue<MainForm>().notifyIcon.Visible);

                var actions = container.GetExportedValues<PeriodicAction>().ToList();
                // The names are sorted before comparing, so the order in which the container
                // returns the actions does not matter.
                Assert.Equal(
                    new[] { "IconChanger", "ManagementMonitor", "PerformanceMonitor", "Ping", "Updater" },
                    actions.Select(a => a.GetType().Name).OrderBy(n => n));
                foreach (var action in actions)
                {
                    // The private configuration field is read by reflection, so renaming it breaks
                    // this test; its runtime type picks the single matching element of the
                    // section.
                    var element = (PeriodicActionElement)action.GetType()
                        .GetField("configuration", BindingFlags.Instance | BindingFlags.NonPublic)
                        .GetValue(action);
                    Assert.Equal(section.GetElements<PeriodicActionElement>().Single(e => e.GetType() == element.GetType()), element);
                }
                Assert.Equal(section.HistorySpan, container.GetExportedValue<System.TimeSpan>("HistorySpan"));
            }
        }
    }
}
