/*
 * Holds one property read from a WMI object: its class, the object's relative path, and the
 * property's name and raw value. The value's runtime type is worked out when asked for.
 */
using System;


namespace Valrator.Libraries.CoreFramework.Helpers
{
    public class WmiProperty
    {
        public string WmiClass { get; set; }
        public string Path { get; set; }
        public string Name { get; set; }
        public Object Value { get; set; }

        /// <summary>
        /// Null when Value is null, because a null value has no runtime type.
        /// </summary>
        public Type ValueType
        {
            get
            {
                if (Value != null)
                    return Value.GetType();

                return null;
            }
        }
        public string ValueTypeString
        {
            get
            {
                if (ValueType != null)
                    return ValueType.Name;

                return null;
            }
        }

        public WmiProperty(string wmiClass, string path, string name, object value)
        {
            WmiClass = wmiClass;
            Path = path;
            Name = name;
            Value = value;
        }

        /// <summary>
        /// Shows the value itself, or an empty string for a null value.
        /// </summary>
        public override string ToString()
        {
            if (Value != null)
                return Value.ToString();

            return string.Empty;
        }
    }
}
