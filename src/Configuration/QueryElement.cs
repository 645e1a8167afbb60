using System.Configuration;

namespace HOMo.Configuration
{
    public class QueryElement : ConfigurationElement
    {
        /// <summary>
        /// The WMI namespace, such as root\cimv2.
        /// </summary>
        [ConfigurationProperty("scope", IsRequired = true)]
        public string Scope
        {
            get => (string)base["scope"];
            set => base["scope"] = value;
        }

        /// <summary>
        /// A WQL select query.
        /// </summary>
        [ConfigurationProperty("query", IsRequired = true)]
        public string Query
        {
            get => (string)base["query"];
            set => base["query"] = value;
        }
    }
}
