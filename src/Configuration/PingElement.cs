/*
 * Holds the ping settings: a timeout, the hosts to ping, and the required thresholds used to rate
 * results by median and by error count. Through MEF, the importing constructor fills a new
 * instance from the matching child of the loaded configuration section. The default constructor is
 * left for the configuration system itself.
 */
using EA.Config;
using System;
using System.Configuration;
using System.ComponentModel.Composition;

namespace HOMo.Configuration
{
    [Export]
    public class PingElement : PeriodicSourceElement
    {
        public PingElement()
        {
            // 默认建构式, 提供给其他程式码匯入
        }

        /// <summary>
        /// Reset copies the values of the section's Ping element into this instance.
        /// </summary>
        [ImportingConstructor]
        private PingElement(ConfigurationSection configurationSection)
        {
            // 透过 MEF 提供, 建构式匯入
            this.Reset(configurationSection.GetElement<PingElement>());
        }

        [ConfigurationProperty("timeout", IsRequired = true)]
        public TimeSpan Timeout
        {
            get => (TimeSpan)this["timeout"];
            set => this["timeout"] = value;
        }

        /// <summary>
        /// The empty name makes this the default collection, so host entries sit directly inside
        /// the ping element with no wrapper element.
        /// </summary>
        [ConfigurationProperty("", IsDefaultCollection = true)]
        [ConfigurationCollection(typeof(HostCollection))]
        public HostCollection Hosts => (HostCollection)base[""];

        [ConfigurationProperty("statusMaxGreenMedian", IsRequired = true)]
        public int StatusMaxGreenMedian
        {
            get => (int)base["statusMaxGreenMedian"];
            set => base["statusMaxGreenMedian"] = value;
        }

        [ConfigurationProperty("statusMaxYellowMedian", IsRequired = true)]
        public int StatusMaxYellowMedian
        {
            get => (int)base["statusMaxYellowMedian"];
            set => base["statusMaxYellowMedian"] = value;
        }

        [ConfigurationProperty("statusIgnoreSingleErrors", IsRequired = true)]
        public bool StatusIgnoreSingleErrors
        {
            get => (bool)base["statusIgnoreSingleErrors"];
            set => base["statusIgnoreSingleErrors"] = value;
        }

        [ConfigurationProperty("statusMaxGreenErrors", IsRequired = true)]
        public int StatusMaxGreenErrors
        {
            get => (int)base["statusMaxGreenErrors"];
            set => base["statusMaxGreenErrors"] = value;
        }

        [ConfigurationProperty("statusMaxYellowErrors", IsRequired = true)]
        public int StatusMaxYellowErrors
        {
            get => (int)base["statusMaxYellowErrors"];
            set => base["statusMaxYellowErrors"] = value;
        }
    }
}
