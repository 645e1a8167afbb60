/*
 * Holds the management monitor's settings: the inherited periodic source settings plus its WMI
 * queries. MEF builds it through the private constructor, which copies the element that the
 * section gives.
 */
using System.Configuration;
using System.ComponentModel.Composition;

namespace HOMo.Configuration
{
    [Export]
    public class ManagementMonitorElement : PeriodicSourceElement
    {
        public ManagementMonitorElement()
        {
            // 默认建构式, 提供给其他程式码匯入
        }

        [ImportingConstructor]
        private ManagementMonitorElement(ConfigurationSection configurationSection)
        {
            // 透过 MEF 提供, 建构式匯入
            this.Reset(configurationSection.GetElement<ManagementMonitorElement>());
        }

        /// <summary>
        /// The empty name with IsDefaultCollection lets query entries sit directly in this element,
        /// with no wrapping tag.
        /// </summary>
        [ConfigurationProperty("", IsDefaultCollection = true)]
        [ConfigurationCollection(typeof(QueryCollection))]
        public QueryCollection Queries => (QueryCollection)base[""];
    }
}
