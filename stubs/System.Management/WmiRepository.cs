// Stand-in for Windows WMI (see System.Management.csproj): the unit's WMI data file and the WQL the project sends
// (SELECT props FROM class [WHERE conditions], ASSOCIATORS OF {path} [WHERE ResultClass/AssocClass = class]).
//
// Data file: { "<namespace>": { "<class>": { "keys": [key properties], "types": { property: CIM type },
//              "instances": [ { property: value } ] } } }
// A class without "keys" is a singleton (path Class=@). Types default to string, boolean, uint32 (uint64 when
// larger), real64 and arrays of these; "ref" marks an association's object path, e.g. Antecedent/Dependent.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace System.Management
{
    internal class WmiClass
    {
        public string Namespace;
        public string Name;
        public string[] Keys;
        public Dictionary<string, string> Types;
        public List<JObject> Instances;

        public List<string> PropertyNames()
        {
            return Instances.SelectMany(i => i.Properties().Select(p => p.Name)).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }

        public string CimType(string property)
        {
            return Types.TryGetValue(property, out var type) ? type : null;
        }
    }

    internal static class WmiRepository
    {
        public const string DataFileVariable = "WMI_DATA_FILE";
        public const string DefaultNamespace = @"root\cimv2";

        public static string DataFilePath()
        {
            var path = Environment.GetEnvironmentVariable(DataFileVariable);
            if (!string.IsNullOrEmpty(path)) { return path; }
            // CodeBase is the assembly's own folder even when a test runner shadow-copies it.
            var folder = Path.GetDirectoryName(new Uri(typeof(WmiRepository).Assembly.CodeBase).LocalPath);
            return Path.Combine(folder, "wmi-data.json");
        }

        /// <summary>Namespace paths like \\.\root\WMI, root\wmi or null (root\cimv2) become "root\wmi".</summary>
        public static string NormalizeNamespace(string scope)
        {
            if (string.IsNullOrEmpty(scope)) { return DefaultNamespace; }
            var path = scope.Replace('/', '\\');
            if (path.StartsWith(@"\\")) { path = path.Substring(path.IndexOf('\\', 2) + 1); }
            return path.TrimEnd(':').ToLowerInvariant();
        }

        private static List<WmiClass> Load()
        {
            var classes = new List<WmiClass>();
            var root = JObject.Parse(File.ReadAllText(DataFilePath()));
            foreach (var ns in root.Properties())
            {
                foreach (var cls in ((JObject)ns.Value).Properties())
                {
                    var body = (JObject)cls.Value;
                    classes.Add(new WmiClass
                    {
                        Namespace = NormalizeNamespace(ns.Name),
                        Name = cls.Name,
                        Keys = body["keys"]?.ToObject<string[]>() ?? new string[0],
                        Types = new Dictionary<string, string>(body["types"]?.ToObject<Dictionary<string, string>>() ?? new Dictionary<string, string>(), StringComparer.OrdinalIgnoreCase),
                        Instances = body["instances"]?.Children<JObject>().ToList() ?? new List<JObject>()
                    });
                }
            }
            return classes;
        }

        public static List<ManagementObject> Query(string scope, string query)
        {
            var ns = NormalizeNamespace(scope);
            var classes = Load();
            if (!classes.Any(c => c.Namespace == ns)) { throw new ManagementException("Invalid namespace"); }

            var associators = Regex.Match(query, @"^\s*ASSOCIATORS\s+OF\s+\{(.+)\}\s*(?:WHERE\s+(.*))?$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (associators.Success)
            {
                // Only ResultClass and AssocClass take effect. Other associator qualifiers WMI
                // applies, such as Role, ResultRole or ClassDefsOnly, are read but ignored.
                var conditions = Regex.Matches(associators.Groups[2].Value, @"(\w+)\s*=\s*(\w+)").Cast<Match>()
                    .ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value, StringComparer.OrdinalIgnoreCase);
                conditions.TryGetValue("ResultClass", out var resultClass);
                conditions.TryGetValue("AssocClass", out var assocClass);
                return Associators(classes, ns, associators.Groups[1].Value.Trim(), resultClass, assocClass);
            }

            // This SELECT form and ASSOCIATORS OF are the only queries understood. Other WQL that
            // WMI runs, such as REFERENCES OF, fails here with "Invalid query".
            var select = Regex.Match(query, @"^\s*SELECT\s+(.+?)\s+FROM\s+(\w+)(?:\s+WHERE\s+(.+?))?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!select.Success) { throw new ManagementException("Invalid query"); }

            var wmiClass = classes.FirstOrDefault(c => c.Namespace == ns && c.Name.Equals(select.Groups[2].Value, StringComparison.OrdinalIgnoreCase))
                           ?? throw new ManagementException("Invalid class");
            var classProperties = wmiClass.PropertyNames();
            var selected = select.Groups[1].Value.Trim() == "*"
                ? classProperties
                : select.Groups[1].Value.Split(',').Select(p => classProperties.FirstOrDefault(c => c.Equals(p.Trim(), StringComparison.OrdinalIgnoreCase))).ToList();
            if (selected.Contains(null)) { throw new ManagementException("Invalid query"); }

            var condition = select.Groups[3].Success ? new WqlCondition(select.Groups[3].Value) : null;
            return wmiClass.Instances
                .Where(i => condition == null || condition.Matches(new ManagementBaseObject(wmiClass, i, classProperties)))
                .Select(i => new ManagementObject(wmiClass, i, selected))
                .ToList();
        }

        private static List<ManagementObject> Associators(List<WmiClass> classes, string ns, string path, string resultClass, string assocClass)
        {
            var source = ParsePath(path);
            var found = new List<ManagementObject>();
            var associations = classes.Where(c => c.Namespace == ns && c.Types.Values.Contains("ref")
                                                  && (assocClass == null || c.Name.Equals(assocClass, StringComparison.OrdinalIgnoreCase)));
            foreach (var association in associations)
            {
                var refs = association.Types.Where(t => t.Value == "ref").Select(t => t.Key).ToList();
                foreach (var link in association.Instances)
                {
                    var ends = refs.Select(r => ParsePath((string)link.GetValue(r, StringComparison.OrdinalIgnoreCase))).ToList();
                    if (!ends.Any(e => e.Equals(source))) { continue; }
                    foreach (var end in ends.Where(e => !e.Equals(source)))
                    {
                        if (resultClass != null && !end.ClassName.Equals(resultClass, StringComparison.OrdinalIgnoreCase)) { continue; }
                        var target = classes.FirstOrDefault(c => c.Namespace == ns && c.Name.Equals(end.ClassName, StringComparison.OrdinalIgnoreCase));
                        var instance = target?.Instances.FirstOrDefault(i => ObjectPath.Of(target, i).Equals(end));
                        if (instance != null) { found.Add(new ManagementObject(target, instance, target.PropertyNames())); }
                    }
                }
            }
            return found;
        }

        public static ObjectPath ParsePath(string path)
        {
            var match = Regex.Match(path.Substring(ManagementPath.NamespaceLength(path) + 1), @"^\s*(\w+)\s*(?:=\s*@|\.(.*))?\s*$", RegexOptions.Singleline);
            if (!match.Success) { throw new ManagementException("Invalid object path"); }
            var keys = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var rest = match.Groups[2].Value;
            var position = 0;
            while (position < rest.Length)
            {
                var equals = rest.IndexOf('=', position);
                if (equals < 0) { throw new ManagementException("Invalid object path"); }
                var name = rest.Substring(position, equals - position).Trim().TrimStart(',').Trim();
                var value = new StringBuilder();
                position = equals + 1;
                var quote = rest[position];
                if (quote == '"' || quote == '\'')
                {
                    // Double quotes take backslash escapes; single quotes are taken as written.
                    for (position++; position < rest.Length && rest[position] != quote; position++)
                    {
                        if (quote == '"' && rest[position] == '\\' && position + 1 < rest.Length) { position++; }
                        value.Append(rest[position]);
                    }
                    position++;
                }
                else
                {
                    for (; position < rest.Length && rest[position] != ','; position++) { value.Append(rest[position]); }
                }
                keys[name] = value.ToString();
            }
            return new ObjectPath(match.Groups[1].Value, keys);
        }

        /// <summary>Turns a data file value into the CLR type WMI gives for its CIM type.</summary>
        public static object ToValue(JToken token, string cimType)
        {
            if (token == null || token.Type == JTokenType.Null) { return null; }
            if (cimType == null) { cimType = InferType(token); }
            if (cimType.EndsWith("[]"))
            {
                var elementType = cimType.Substring(0, cimType.Length - 2);
                var items = token.Children().Select(t => ToValue(t, elementType)).ToArray();
                var array = Array.CreateInstance(ClrType(elementType), items.Length);
                Array.Copy(items, array, items.Length);
                return array;
            }
            return Convert.ChangeType(((JValue)token).Value, ClrType(cimType), CultureInfo.InvariantCulture);
        }

        private static string InferType(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Boolean: return "boolean";
                case JTokenType.Float: return "real64";
                case JTokenType.Integer:
                    var number = token.Value<decimal>();
                    return number < 0 ? "sint64" : number <= uint.MaxValue ? "uint32" : "uint64";
                case JTokenType.Array: return (token.First == null ? "string" : InferType(token.First)) + "[]";
                default: return "string";
            }
        }

        private static Type ClrType(string cimType)
        {
            switch (cimType.ToLowerInvariant())
            {
                case "boolean": return typeof(bool);
                case "uint8": return typeof(byte);
                case "sint8": return typeof(sbyte);
                case "uint16": return typeof(ushort);
                case "sint16": return typeof(short);
                case "uint32": return typeof(uint);
                case "sint32": return typeof(int);
                case "uint64": return typeof(ulong);
                case "sint64": return typeof(long);
                case "real32": return typeof(float);
                case "real64": return typeof(double);
                default: return typeof(string);
            }
        }
    }

    /// <summary>An object path (class and key values), compared without regard to case.</summary>
    internal class ObjectPath
    {
        public string ClassName { get; }
        public Dictionary<string, string> Keys { get; }

        public ObjectPath(string className, Dictionary<string, string> keys)
        {
            ClassName = className;
            Keys = keys;
        }

        public static ObjectPath Of(WmiClass wmiClass, JObject instance)
        {
            var keys = wmiClass.Keys.ToDictionary(k => k, k => Convert.ToString(WmiRepository.ToValue(instance.GetValue(k, StringComparison.OrdinalIgnoreCase), wmiClass.CimType(k)), CultureInfo.InvariantCulture), StringComparer.OrdinalIgnoreCase);
            return new ObjectPath(wmiClass.Name, keys);
        }

        public override bool Equals(object obj)
        {
            return obj is ObjectPath other && ClassName.Equals(other.ClassName, StringComparison.OrdinalIgnoreCase)
                   && Keys.Count == other.Keys.Count
                   && Keys.All(k => other.Keys.TryGetValue(k.Key, out var value) && string.Equals(value, k.Value, StringComparison.OrdinalIgnoreCase));
        }

        public override int GetHashCode()
        {
            return ClassName.ToLowerInvariant().GetHashCode();
        }

        public override string ToString()
        {
            if (Keys.Count == 0) { return ClassName + "=@"; }
            return ClassName + "." + string.Join(",", Keys.Select(k => k.Key + "=\"" + k.Value.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\""));
        }
    }
}
