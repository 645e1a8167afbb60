/*
 * Describes one performance counter to sample: the required name, category and counter attributes
 * and an optional instance. Each property reads and writes the element's property bag under its
 * attribute name, so the string in the accessor must match the one in its attribute.
 */
using System.Configuration;

namespace HOMo.Configuration
{
    public class CounterElement : ConfigurationElement
    {
        /// <summary>
        /// A missing required attribute makes the configuration system reject the element when the
        /// file is loaded.
        /// </summary>
        [ConfigurationProperty("name", IsRequired = true)]
        public string Name
        {
            get => (string)base["name"];
            set => base["name"] = value;
        }

        [ConfigurationProperty("category", IsRequired = true)]
        public string Category
        {
            get => (string)base["category"];
            set => base["category"] = value;
        }

        [ConfigurationProperty("counter", IsRequired = true)]
        public string Counter
        {
            get => (string)base["counter"];
            set => base["counter"] = value;
        }

        /// <summary>
        /// Left out for a counter of a single instance category.
        /// </summary>
        [ConfigurationProperty("instance")]
        public string Instance
        {
            get => (string)base["instance"];
            set => base["instance"] = value;
        }
    }
}
