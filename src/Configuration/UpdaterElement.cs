/*
 * Holds the updater's run interval, a required link, and the executable name. Under MEF, the
 * importing constructor copies these from the section's updater element through Reset.
 */
using EA.Config;
using System;
using System.Configuration;
using System.ComponentModel.Composition;

namespace HOMo.Configuration
{
    [Export]
    public class UpdaterElement : PeriodicActionElement
    {
        public UpdaterElement()
        {
            // 默认建构式, 提供给其他程式码匯入
        }

        [ImportingConstructor]
        private UpdaterElement(ConfigurationSection configurationSection)
        {
            // 透过 MEF 提供, 建构式匯入
            this.Reset(configurationSection.GetElement<UpdaterElement>());
        }

        [ConfigurationProperty("link", IsRequired = true)]
        public Uri Link
        {
            get => (Uri)this["link"];
            set => this["link"] = value;
        }

        [ConfigurationProperty("exe", IsRequired = true)]
        public string Exe
        {
            get => (string)this["exe"];
            set => this["exe"] = value;
        }
    }
}
