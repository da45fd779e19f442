using System;
using System.Collections.Generic;

namespace Valrator.Libraries.CoreFramework.Helpers
{
    /// <summary>
    /// Named values of a component's parameters. Names are compared without regard to case; the
    /// indexer's setter adds or replaces.
    /// </summary>
    public class NameObjectCollection : Dictionary<string, object>
    {
        public NameObjectCollection()
            : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        /// <summary>
        /// Copies every entry of the other collection, replacing entries of the same name.
        /// </summary>
        public void Add(NameObjectCollection other)
        {
            foreach (var entry in other)
            {
                this[entry.Key] = entry.Value;
            }
        }
    }
}
