/*
 * A configuration collection of HostElement entries, used for the ping hosts.
 */
using EA.Config.Collections;

namespace HOMo.Configuration
{
    public class HostCollection : EnumerableConfigurationElementCollection<HostElement>
    {
    }
}
