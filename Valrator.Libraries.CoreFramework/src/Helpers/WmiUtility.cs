/*
 * Runs WQL SELECT queries against a WMI scope and wraps each property of the results as a
 * WmiProperty. The shorter overloads pass null for any argument they lack, so a null scope goes
 * straight to ManagementObjectSearcher. A WHERE clause is added only when both the filter name and
 * the filter value are non-empty. Results come back as one property, as a flat list of all
 * properties of all matching objects, or as a dictionary that groups each object's properties
 * under its relative path.
 */
using System;
using System.Linq;
using System.Management;
using System.Collections.Generic;


namespace Valrator.Libraries.CoreFramework.Helpers
{
    public static class WmiUtility
    {
        public static WmiProperty GetWmiProperty(string wmiClass, string propertyName)
        {
            return GetWmiProperty(wmiClass, propertyName, null, null);
        }
        
        public static WmiProperty GetWmiProperty(string wmiClass, string propertyName, string filterPropertyName, string filterPropertyValue)
        {
            return GetWmiProperty(null, wmiClass, propertyName, filterPropertyName, filterPropertyValue);
        }

        public static WmiProperty GetWmiProperty(string scope, string wmiClass, string propertyName, string filterPropertyName, string filterPropertyValue)
        {
            // Only the filter value is escaped before it is quoted; the class and property names
            // go in as given. For example, class "Win32_Service", filter "Name" and value "a'b"
            // give SELECT * FROM Win32_Service WHERE Name = 'a\'b'.
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, "SELECT * FROM " + wmiClass + (!string.IsNullOrEmpty(filterPropertyName) && !string.IsNullOrEmpty(filterPropertyValue) ? string.Format(" WHERE {0} = '{1}'", filterPropertyName, EscapeWqlValue(filterPropertyValue)): "")))
            {
                using (ManagementObjectCollection collection = searcher.Get())
                {
                    // Returns from inside the loop, so only the first matching object is read; the
                    // using blocks still dispose the collection and the searcher.
                    foreach (var item in collection.Cast<ManagementObject>())
                    {
                        var prop = item.Properties[propertyName];
                        return new WmiProperty(wmiClass, item.Path.RelativePath, prop.Name, prop.Value);
                    }
                }
            }

            // Reached only when the query returned no objects at all.
            throw new KeyNotFoundException(string.Format("The WMI property '{0}' could not be found in class '{1}'.", propertyName, wmiClass));
        }

        public static List<WmiProperty> GetWmiProperties(string wmiClass)
        {
            return GetWmiProperties(null, wmiClass);
        }

        public static List<WmiProperty> GetWmiProperties(string scope, string wmiClass)
        {
            return GetWmiProperties(scope, wmiClass, null, null);
        }

        public static List<WmiProperty> GetWmiProperties(string scope, string wmiClass, string filterPropertyName, string filterPropertyValue)
        {
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, "SELECT * FROM " + wmiClass + (!string.IsNullOrEmpty(filterPropertyName) && !string.IsNullOrEmpty(filterPropertyValue) ? string.Format(" WHERE {0} = '{1}'", filterPropertyName, EscapeWqlValue(filterPropertyValue)) : "")))
            {
                using (ManagementObjectCollection collection = searcher.Get())
                {
                    // ToList runs inside the using blocks, so results are enumerated before the
                    // collection is disposed. No matching objects gives an empty list.
                    return collection.Cast<ManagementObject>().SelectMany(
                        m => m.Properties.Cast<PropertyData>()
                            .Select(p => new WmiProperty(wmiClass, m.Path.RelativePath, p.Name, p.Value))).ToList();
                }
            }
        }

        public static Dictionary<string, List<WmiProperty>> GetWmiPropertyDict(string wmiClass)
        {
            return GetWmiPropertyDict(null, wmiClass);
        }

        public static Dictionary<string, List<WmiProperty>> GetWmiPropertyDict(string scope, string wmiClass)
        {
            return GetWmiPropertyDict(scope, wmiClass, null, null);
        }

        public static Dictionary<string, List<WmiProperty>> GetWmiPropertyDict(string scope, string wmiClass, string objectQuery)
        {
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, "SELECT * FROM " + wmiClass))
            {
                // This replaces the query built from wmiClass, so objectQuery alone decides what
                // is selected. It is the text after SELECT * FROM, e.g. "Win32_Process WHERE
                // ProcessId = 4". wmiClass serves only as the label on each WmiProperty.
                searcher.Query = new ObjectQuery("SELECT * FROM " + objectQuery);

                using (ManagementObjectCollection collection = searcher.Get())
                {
                    // Each object's property list is keyed by the path of its first property,
                    // which is the object's relative path. Two objects with the same path make
                    // ToDictionary throw, and an object with no properties makes First throw.
                    return collection.Cast<ManagementObject>().Select(
                        m => m.Properties.Cast<PropertyData>()
                            .Select(p => new WmiProperty(wmiClass, m.Path.RelativePath, p.Name, p.Value)).ToList()).ToDictionary(m => m.First().Path);
                }
            }
        }

        public static Dictionary<string, List<WmiProperty>> GetWmiPropertyDict(string scope, string wmiClass, string filterPropertyName, string filterPropertyValue)
        {
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, "SELECT * FROM " + wmiClass + (!string.IsNullOrEmpty(filterPropertyName) && !string.IsNullOrEmpty(filterPropertyValue) ? string.Format(" WHERE {0} = '{1}'", filterPropertyName, EscapeWqlValue(filterPropertyValue)) : "")))
            {
                using (ManagementObjectCollection collection = searcher.Get())
                {
                    // Groups the results the same way as the objectQuery overload, so the same
                    // duplicate-path and empty-object cases throw here.
                    return collection.Cast<ManagementObject>().Select(
                        m => m.Properties.Cast<PropertyData>()
                            .Select(p => new WmiProperty(wmiClass, m.Path.RelativePath, p.Name, p.Value)).ToList()).ToDictionary(m => m.First().Path);
                }
            }
        }

        /// <summary>
        /// Doubles backslashes before escaping quotes, so the backslash added before a quote is not
        /// doubled again; a\b'c becomes a\\b\'c.
        /// </summary>
        private static string EscapeWqlValue(string value)
        {
            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }
    }
}
