// Stand-in for Windows WMI (see System.Management.csproj): the System.Management types and members the project
// calls. Queries are answered by WmiRepository from the unit's WMI data file.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace System.Management
{
    public class ManagementException : SystemException
    {
        public ManagementException(string message) : base(message) { }
    }

    public class ManagementScope
    {
        public ManagementScope(string path) { Path = new ManagementPath(path); }

        public ManagementPath Path { get; set; }
    }

    public class ObjectQuery
    {
        public ObjectQuery(string query) { QueryString = query; }

        public virtual string QueryString { get; set; }
    }

    public class WqlObjectQuery : ObjectQuery
    {
        public WqlObjectQuery(string query) : base(query) { }
    }

    public class ManagementPath
    {
        public ManagementPath(string path) { Path = path; }

        /// <summary>Full path, e.g. \\UNIT\root\cimv2:Win32_DiskDrive.DeviceID="\\\\.\\PHYSICALDRIVE0".</summary>
        public string Path { get; set; }

        public string RelativePath => NamespaceLength(Path) > 0 ? Path.Substring(NamespaceLength(Path) + 1) : Path ?? string.Empty;

        /// <summary>Length of the namespace part before ':' (a colon inside key values, as in "C:", is not one).</summary>
        internal static int NamespaceLength(string path)
        {
            var colon = path?.IndexOf(':') ?? -1;
            return colon > 0 && path.Substring(0, colon).IndexOfAny(new[] { '.', '=', '"', '\'' }) < 0 ? colon : -1;
        }

        public string ClassName => RelativePath.Split('.', '=')[0];

        public override string ToString() { return Path; }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        public ManagementObjectSearcher(string query) : this((string)null, query) { }

        public ManagementObjectSearcher(string scope, string query) : this(new ManagementScope(scope), new ObjectQuery(query)) { }

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
        {
            Scope = scope;
            Query = query;
        }

        public ManagementScope Scope { get; set; }

        public ObjectQuery Query { get; set; }

        public ManagementObjectCollection Get()
        {
            return new ManagementObjectCollection(WmiRepository.Query(Scope?.Path?.Path, Query.QueryString));
        }

        public void Dispose() { }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects) { this.objects = objects; }

        public int Count => objects.Count;

        public IEnumerator GetEnumerator() { return objects.GetEnumerator(); }

        public void Dispose() { }
    }

    public class ManagementBaseObject : IDisposable
    {
        internal readonly WmiClass WmiClass;

        internal ManagementBaseObject(WmiClass wmiClass, JObject instance, IEnumerable<string> properties)
        {
            WmiClass = wmiClass;
            Properties = new PropertyDataCollection(properties.Select(name => new PropertyData(name,
                WmiRepository.ToValue(instance.GetValue(name, StringComparison.OrdinalIgnoreCase), wmiClass.CimType(name)))).ToList());
        }

        public PropertyDataCollection Properties { get; }

        public object this[string propertyName] => GetPropertyValue(propertyName);

        /// <summary>
        /// WMI also answers system properties such as __PATH or __CLASS through this call; here
        /// only the data file's properties exist, and any other name throws "Not found".
        /// </summary>
        public object GetPropertyValue(string propertyName) { return Properties[propertyName].Value; }

        public void Dispose() { }
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(WmiClass wmiClass, JObject instance, IEnumerable<string> properties) : base(wmiClass, instance, properties)
        {
            Path = new ManagementPath(@"\\" + Environment.MachineName + @"\" + wmiClass.Namespace + ":" + ObjectPath.Of(wmiClass, instance));
        }

        public ManagementPath Path { get; }
    }

    public class PropertyDataCollection : IEnumerable
    {
        private readonly List<PropertyData> properties;

        internal PropertyDataCollection(List<PropertyData> properties) { this.properties = properties; }

        public int Count => properties.Count;

        public PropertyData this[string propertyName] =>
            properties.FirstOrDefault(p => p.Name.Equals(propertyName, StringComparison.OrdinalIgnoreCase)) ?? throw new ManagementException("Not found");

        public IEnumerator GetEnumerator() { return properties.GetEnumerator(); }
    }

    public class PropertyData
    {
        internal PropertyData(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public object Value { get; set; }
    }

    public static class ManagementDateTimeConverter
    {
        /// <summary>DMTF date-time yyyyMMddHHmmss.ffffff+UUU (UUU = minutes from UTC) to local time.</summary>
        public static DateTime ToDateTime(string dmtfDate)
        {
            // DMTF lets fields be written as asterisks when unknown, and System.Management accepts
            // them; here ParseExact throws a FormatException for such a field.
            if (dmtfDate == null || dmtfDate.Length != 25 || (dmtfDate[21] != '+' && dmtfDate[21] != '-')) { throw new ArgumentOutOfRangeException(nameof(dmtfDate)); }
            var local = DateTime.ParseExact(dmtfDate.Substring(0, 21), "yyyyMMddHHmmss.ffffff", CultureInfo.InvariantCulture);
            var offset = TimeSpan.FromMinutes(int.Parse(dmtfDate.Substring(22), CultureInfo.InvariantCulture) * (dmtfDate[21] == '-' ? -1 : 1));
            return new DateTimeOffset(local, offset).LocalDateTime;
        }
    }
}
