/*
 * Holds the performance monitor's settings: the inherited periodic source settings, the counters
 * to sample and the two median thresholds that set its status level. MEF builds it through the
 * private constructor, which copies the element that the section gives.
 */
using System.Configuration;
using System.ComponentModel.Composition;

namespace HOMo.Configuration
{
    [Export]
    public class PerformanceMonitorElement : PeriodicSourceElement
    {
        public PerformanceMonitorElement()
        {
            // 默认建构式, 提供给其他程式码匯入
        }

        [ImportingConstructor]
        private PerformanceMonitorElement(ConfigurationSection configurationSection)
        {
            // 透过 MEF 提供, 建构式匯入
            this.Reset(configurationSection.GetElement<PerformanceMonitorElement>());
        }

        /// <summary>
        /// As the default collection, counter entries sit directly in this element, with no
        /// wrapping tag.
        /// </summary>
        [ConfigurationProperty("", IsDefaultCollection = true)]
        [ConfigurationCollection(typeof(CounterCollection))]
        public CounterCollection Counters => (CounterCollection)base[""];

        /// <summary>
        /// A fraction of 1: a counter at 100 is 1.0.
        /// </summary>
        [ConfigurationProperty("statusMaxGreenMedian", IsRequired = true)]
        public double StatusMaxGreenMedian
        {
            get => (double)base["statusMaxGreenMedian"];
            set => base["statusMaxGreenMedian"] = value;
        }

        /// <summary>
        /// Same fraction-of-1 scale. In the tests, a median above StatusMaxGreenMedian gives
        /// yellow, and a median above this value as well gives red.
        /// </summary>
        [ConfigurationProperty("statusMaxYellowMedian", IsRequired = true)]
        public double StatusMaxYellowMedian
        {
            get => (double)base["statusMaxYellowMedian"];
            set => base["statusMaxYellowMedian"] = value;
        }
    }
}
