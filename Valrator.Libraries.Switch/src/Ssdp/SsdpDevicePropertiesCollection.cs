/*
 * Keeps SSDP device properties in insertion order and lets callers look one up by name, as
 * SsdpQueriedDevice does through CustomProperties.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Valrator.Libraries.Switch.Ssdp
{
    public class SsdpDevicePropertiesCollection : IEnumerable<SsdpDeviceProperty>
    {
        private readonly List<SsdpDeviceProperty> _collection = new List<SsdpDeviceProperty>();

        public IEnumerator<SsdpDeviceProperty> GetEnumerator()
        {
            return _collection.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _collection.GetEnumerator();
        }

        /// <summary>
        /// Runs a linear search using case-sensitive ordinal string equality. Returns null when no
        /// name matches, and the first one added when Add has stored duplicates.
        /// </summary>
        public SsdpDeviceProperty this[string fullName]
        {
            get { return _collection.FirstOrDefault(p => p.Name == fullName); }
        }

        /// <summary>
        /// Does not check for an existing name or a null item, and nothing here locks the list.
        /// </summary>
        public void Add(SsdpDeviceProperty ssdpDeviceProperty)
        {
            _collection.Add(ssdpDeviceProperty);

        }
    }
}
