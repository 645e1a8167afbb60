using EA.Config.Collections;

namespace HOMo.Configuration
{
    /// <summary>
    /// Enumerable WMI query list, read as the management monitor element's default collection.
    /// </summary>
    public class QueryCollection : EnumerableConfigurationElementCollection<QueryElement>
    {
    }
}
