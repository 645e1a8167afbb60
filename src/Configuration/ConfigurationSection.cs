/*
 * Gives typed access to the "EA/HOMo" configuration section and makes it available through MEF.
 * The importing constructor copies the section that ConfigurationManager loaded into the new
 * instance, and element classes call GetElement on that instance to fill themselves. Each property
 * reads or writes one attribute or child element through the base indexer.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.ComponentModel.Composition;

namespace HOMo.Configuration
{
    [Export]
    public class ConfigurationSection : System.Configuration.ConfigurationSection
    {
        public ConfigurationSection()
        {
            // 默认建构式, 提供给其他程式码匯入
        }

        /// <summary>
        /// The Lazy parameter is not read. Reset copies every value of the loaded section into this
        /// instance.
        /// </summary>
        [ImportingConstructor]
        private ConfigurationSection(Lazy<ConfigurationSection> section)
        {
            // 透过 MEF 提供, 建构式匯入
            this.Reset(Instance);
        }

        /// <summary>
        /// The cast gives null if the section is missing from the configuration file.
        /// </summary>
        private static ConfigurationSection Instance => (ConfigurationSection)ConfigurationManager.GetSection("EA/HOMo");

        /// <summary>
        /// Exported under the contract name "HistorySpan", which the monitors import for their
        /// history window.
        /// </summary>
        [Export("HistorySpan"), ConfigurationProperty("historySpan")]
        public TimeSpan HistorySpan
        {
            get => (TimeSpan)base["historySpan"];
            set => base["historySpan"] = value;
        }

        [ConfigurationProperty("ping")]
        public PingElement Ping
        {
            get => (PingElement)base["ping"];
            set => base["ping"] = value;
        }

        [ConfigurationProperty("performanceMonitor")]
        public PerformanceMonitorElement PerformanceMonitor
        {
            get => (PerformanceMonitorElement)base["performanceMonitor"];
            set => base["performanceMonitor"] = value;
        }

        [ConfigurationProperty("managementMonitor")]
        public ManagementMonitorElement ManagementMonitor
        {
            get => (ManagementMonitorElement)base["managementMonitor"];
            set => base["managementMonitor"] = value;
        }

        [ConfigurationProperty("iconChanger")]
        public IconChangerElement IconChanger
        {
            get => (IconChangerElement)base["iconChanger"];
            set => base["iconChanger"] = value;
        }

        [ConfigurationProperty("updater")]
        public UpdaterElement Updater
        {
            get => (UpdaterElement)base["updater"];
            set => base["updater"] = value;
        }

        [ConfigurationProperty("protocol")]
        public ProtocolElement Protocol
        {
            get => (ProtocolElement)base["protocol"];
            set => base["protocol"] = value;
        }

        /// <summary>
        /// Uses reflection: it picks the public properties marked ConfigurationProperty whose type
        /// is assignable to the requested type. HistorySpan is a TimeSpan, so it never matches.
        /// </summary>
        public IEnumerable<TConfigurationElement> GetElements<TConfigurationElement>()
            where TConfigurationElement : ConfigurationElement
        {
            return typeof(ConfigurationSection).GetProperties()
                                               .Where(p => p.CustomAttributes.Any(attr => attr.AttributeType == typeof(ConfigurationPropertyAttribute)))
                                               .Where(p => typeof(TConfigurationElement).IsAssignableFrom(p.PropertyType))
                                               .Select(p => (TConfigurationElement)p.GetValue(this));
        }

        /// <summary>
        /// Single throws unless exactly one property matches. GetElement&lt;PingElement&gt;()
        /// returns Ping. GetElement&lt;PeriodicActionElement&gt;() would throw, because Ping and
        /// Updater both match.
        /// </summary>
        public TConfigurationElement GetElement<TConfigurationElement>()
            where TConfigurationElement : ConfigurationElement
        {
            return GetElements<TConfigurationElement>().Single();
        }
    }
}
