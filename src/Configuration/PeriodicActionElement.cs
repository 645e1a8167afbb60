using System;
using System.Configuration;

namespace HOMo.Configuration
{
    /// <summary>
    /// Base for the settings of periodic actions: the required "interval" is the delay between
    /// runs.
    /// </summary>
    public abstract class PeriodicActionElement : ConfigurationElement
    {
        [ConfigurationProperty("interval", IsRequired = true)]
        public TimeSpan Interval
        {
            get => (TimeSpan)base["interval"];
            set => base["interval"] = value;
        }
    }
}
