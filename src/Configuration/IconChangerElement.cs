using System;
using System.Configuration;
using System.ComponentModel.Composition;

namespace HOMo.Configuration
{
    [Export]
    public class IconChangerElement : PeriodicActionElement
    {
        public IconChangerElement()
        {
            // 默认建构式, 提供给其他程式码匯入
        }

        [ImportingConstructor]
        private IconChangerElement(ConfigurationSection configurationSection)
        {
            // 透过 MEF 提供, 建构式匯入
            this.Reset(configurationSection.GetElement<IconChangerElement>());
        }

        /// <summary>
        /// The window of status history that the icon reflects.
        /// </summary>
        [ConfigurationProperty("historySpan", IsRequired = true)]
        public TimeSpan HistorySpan
        {
            get => (TimeSpan)this["historySpan"];
            set => this["historySpan"] = value;
        }
    }
}
