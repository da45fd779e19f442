/*
 * Stores name/value pairs in insertion order and exposes them for enumeration and lookup by name;
 * both enumerators walk the same private list.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
namespace Valrator.Libraries.Switch.Lldp
{
    public class LldpDeviceProperty
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class LldpDevicePropertiesCollection : IEnumerable<LldpDeviceProperty>
    {
        #region Internal Variables
        private readonly List<LldpDeviceProperty> _collection = new List<LldpDeviceProperty>();
        #endregion

        #region IEnumerable Implementation

        public IEnumerator<LldpDeviceProperty> GetEnumerator()
        {
            return _collection.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _collection.GetEnumerator();
        }

        #endregion

        public LldpDeviceProperty this[string fullName]
        {
            get
            {
                // Uses ordinal, case-sensitive equality; with duplicate names the first one added
                // wins, and no match returns null.
                return _collection.FirstOrDefault(p => p.Name == fullName);
            }
        }

        public void Add(LldpDeviceProperty LldpDeviceProperty)
        {
            // Appends without checking for null or an existing name.
            _collection.Add(LldpDeviceProperty);
        }
    }
}
