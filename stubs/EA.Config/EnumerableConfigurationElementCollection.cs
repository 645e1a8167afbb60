// Stand-in for the maker's EA.Config library, which is not to be had here: only what the
// program's configuration collections use.
using System.Collections.Generic;
using System.Configuration;

namespace EA.Config.Collections
{
    /// <summary>
    /// A configuration element collection that creates a TElement for each entry and enumerates
    /// the entries as TElement, in file order.
    /// </summary>
    public class EnumerableConfigurationElementCollection<TElement>
        : ConfigurationElementCollection, IEnumerable<TElement>
        where TElement : ConfigurationElement, new()
    {
        protected override ConfigurationElement CreateNewElement() => new TElement();

        // Every entry is its own key, so entries with the same values are all kept.
        protected override object GetElementKey(ConfigurationElement element) => element;

        public new IEnumerator<TElement> GetEnumerator()
        {
            for (int i = 0; i < this.Count; i++)
            {
                yield return (TElement)this.BaseGet(i);
            }
        }
    }
}
