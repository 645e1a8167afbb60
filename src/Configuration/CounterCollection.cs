using EA.Config.Collections;

namespace HOMo.Configuration
{
    /// <summary>
    /// Enumerable counter list, read as the performance monitor element's default collection.
    /// </summary>
    public class CounterCollection : EnumerableConfigurationElementCollection<CounterElement>
    {
    }
}
