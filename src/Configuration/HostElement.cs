using System.Configuration;

namespace HOMo.Configuration
{
    /// <summary>
    /// One host entry, read from its required "host" attribute.
    /// </summary>
    public class HostElement : ConfigurationElement
    {
        [ConfigurationProperty("host", IsRequired = true)]
        public string Host
        {
            get => (string)base["host"];
            set => base["host"] = value;
        }
    }
}
