/*
 * Marks the settings of periodic sources, and is the constraint on PeriodicSource's configuration
 * type.
 */
namespace HOMo.Configuration
{
    public abstract class PeriodicSourceElement : PeriodicActionElement
    {
    }
}
