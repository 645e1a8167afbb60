/*
 * Holds the required upload address and username key. Under MEF, the importing constructor copies
 * them from the loaded section's protocol element.
 */
using EA.Config;
using System;
using System.Configuration;
using System.ComponentModel.Composition;

namespace HOMo.Configuration
{
    [Export]
    public class ProtocolElement : ConfigurationElement
    {
        public ProtocolElement()
        {
            // 默认建构式, 提供给其他程式码匯入
        }

        /// <summary>
        /// Fails if the section has more than one ProtocolElement property, because GetElement uses
        /// Single.
        /// </summary>
        [ImportingConstructor]
        private ProtocolElement(ConfigurationSection configurationSection)
        {
            // 透过 MEF 提供, 建构式匯入
            this.Reset(configurationSection.GetElement<ProtocolElement>());
        }

        [ConfigurationProperty("upload", IsRequired = true)]
        public Uri Upload
        {
            get => (Uri)this["upload"];
            set => this["upload"] = value;
        }

        [ConfigurationProperty("usernameKey", IsRequired = true)]
        public string UsernameKey
        {
            get => (string)this["usernameKey"];
            set => this["usernameKey"] = value;
        }
    }
}
