// Stand-in for System.Management.Automation (see System.Management.Automation.csproj): carries out the commands and
// scripts the project sends over the state file. It is no PowerShell language: a script is recognised by the cmdlets
// it calls and its literal variables ($name = 'value'), and done in the steps the script gives. A script calling a
// cmdlet the stand-in does not know gets the "not recognized" ErrorRecord; an unknown command name (AddCommand) is a
// terminating CommandNotFoundException, as in PowerShell.
//
// State file: { "host": { "Version" }, "services": [ { "Name", "DisplayName", "Status" } ],
//   "mpComputerStatus": { Get-MpComputerStatus properties },
//   "netAdapters": [ { "Name", "InterfaceDescription", "InterfaceIndex", "MacAddress", "Status", "Dhcp": "Enabled|Disabled",
//                      "IPv4Address": [ { "IPAddress", "PrefixLength" } ], "IPv4DefaultGateway", "DnsServers": [ ] } ] }
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace System.Management.Automation
{
    internal class ShellHost
    {
        public const string StateFileVariable = "POWERSHELL_STATE_FILE";

        private static readonly object StateLock = new object();
        private static readonly string[] Cmdlets =
        {
            "Get-Host", "Get-Service", "Restart-Service", "Get-MpComputerStatus", "Get-WmiObject", "Get-NetAdapter", "Get-NetIPConfiguration",
            "Get-NetIPInterface", "Set-NetIPInterface", "New-NetIPAddress", "Remove-NetIPAddress", "Remove-NetRoute", "Set-DnsClientServerAddress"
        };

        private readonly PSDataCollection<ErrorRecord> errors;
        private JObject state;

        public ShellHost(PSDataCollection<ErrorRecord> errors) { this.errors = errors; }

        private static string StatePath()
        {
            var path = Environment.GetEnvironmentVariable(StateFileVariable);
            if (!string.IsNullOrEmpty(path)) { return path; }
            var folder = Path.GetDirectoryName(new Uri(typeof(ShellHost).Assembly.CodeBase).LocalPath);
            return Path.Combine(folder, "powershell-state.json");
        }

        private static CommandNotFoundException NotRecognized(string name)
        {
            return new CommandNotFoundException($"The term '{name}' is not recognized as the name of a cmdlet, function, script file, or operable program.");
        }

        public List<object> RunCommand(string name, List<object> arguments, Dictionary<string, object> parameters)
        {
            if (!Cmdlets.Contains(name, StringComparer.OrdinalIgnoreCase)) { throw NotRecognized(name); }
            string Parameter(string key) => parameters.TryGetValue(key, out var value) ? value?.ToString() : null;
            return RunLock(() =>
            {
                switch (name.ToLowerInvariant())
                {
                    case "get-host": return new List<object> { Host() };
                    // With no name this finds no service and writes an error, whereas PowerShell's
                    // Get-Service lists every service.
                    case "get-service": return Service(Parameter("Name") ?? arguments.FirstOrDefault()?.ToString()) is JObject service ? new List<object> { ToObject(service) } : new List<object>();
                    // Only the Status in the state file changes to Running; no service is stopped
                    // or started, unlike PowerShell.
                    case "restart-service":
                        if (Service(Parameter("Name") ?? arguments.FirstOrDefault()?.ToString()) is JObject restarted)
                        {
                            restarted["Status"] = "Running";
                            File.WriteAllText(StatePath(), state.ToString());
                        }
                        return new List<object>();
                    case "get-mpcomputerstatus": return new List<object> { ToObject(state["mpComputerStatus"]) };
                    case "get-wmiobject": return Wmi(Parameter("Namespace"), Parameter("Class") ?? arguments.FirstOrDefault()?.ToString(), Parameter("Filter"), false);
                    // Any -Name is ignored and every adapter comes back, whereas PowerShell's
                    // Get-NetAdapter filters by name.
                    case "get-netadapter": return Adapters().Select(ToObject).ToList();
                    case "get-netipconfiguration": return Adapters().Select(IPConfiguration).ToList<object>();
                    // Set-NetIPInterface, New-NetIPAddress and the other adapter cmdlets sent
                    // through AddCommand always get this error; PowerShell also binds them by
                    // -InterfaceAlias or -InterfaceIndex.
                    default:
                        errors.Add(new ErrorRecord(new ArgumentException($"{name} needs an adapter piped from Get-NetAdapter."), "InputObjectNotBound", ErrorCategory.InvalidArgument, name));
                        return new List<object>();
                }
            });
        }

        /// <summary>
        /// Every cmdlet name is checked before any step runs, so one unknown cmdlet means nothing
        /// runs; PowerShell would run the statements before it and report the error only when it is
        /// reached.
        /// </summary>
        public List<object> RunScript(string script)
        {
            // Only Get, Set, New and Remove verbs are found, so cmdlets with other verbs are never
            // checked against the known list.
            var called = Regex.Matches(script, @"(?<![\w$-])(?:Get|Set|New|Remove)-\w+").Cast<Match>().Select(m => m.Value).Distinct().ToList();
            var unknown = called.FirstOrDefault(c => !Cmdlets.Contains(c, StringComparer.OrdinalIgnoreCase));
            if (unknown != null)
            {
                errors.Add(new ErrorRecord(NotRecognized(unknown), "CommandNotFoundException", ErrorCategory.ObjectNotFound, unknown));
                return new List<object>();
            }

            var single = Regex.Match(script, @"^\s*([A-Za-z]+-\w+)((?:\s+(?:'[^']*'|[^\s|;{}()$]+))*)\s*$");
            if (single.Success) { return RunLine(single.Groups[1].Value, single.Groups[2].Value); }
            if (Regex.IsMatch(script, @"^\s*\(Get-Host\)\.Version\s*\|\s*%\{\s*""\$_""\s*\}\s*$")) { return new List<object> { RunLock(() => Host().Properties["Version"].Value.ToString()) }; }
            if (called.Contains("Get-MpComputerStatus")) { return RunLock(() => DefenderStatus(script)); }
            if (script.Contains("AntiVirusProduct")) { return AntivirusProducts(); }
            if (called.Contains("Get-NetAdapter") && (called.Contains("New-NetIPAddress") || called.Contains("Set-NetIPInterface")))
            {
                return RunLock(() => ConfigureAdapter(script, called.Contains("New-NetIPAddress")));
            }

            // Any other script does nothing here apart from writing this error.
            errors.Add(new ErrorRecord(new NotSupportedException("The PowerShell stand-in does not carry out this script."), "ScriptNotSupported", ErrorCategory.NotSpecified, script));
            return new List<object>();
        }

        private T RunLock<T>(Func<T> work)
        {
            lock (StateLock)
            {
                state = JObject.Parse(File.ReadAllText(StatePath()));
                return work();
            }
        }

        /// <summary>One command line: Cmdlet [positional] [-Name value]...</summary>
        private List<object> RunLine(string name, string rest)
        {
            var arguments = new List<object>();
            var parameters = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            var tokens = Regex.Matches(rest, @"'[^']*'|\S+").Cast<Match>().Select(m => m.Value.Trim('\'')).ToList();
            for (var i = 0; i < tokens.Count; i++)
            {
                if (tokens[i].StartsWith("-") && i + 1 < tokens.Count) { parameters[tokens[i].Substring(1)] = tokens[++i]; }
                else { arguments.Add(tokens[i]); }
            }
            return RunCommand(name, arguments, parameters);
        }

        private PSObject Host()
        {
            return Custom(("Name", "ConsoleHost"), ("Version", Version.Parse((string)state["host"]["Version"])));
        }

        private JObject Service(string name)
        {
            var service = state["services"]?.Children<JObject>().FirstOrDefault(s => string.Equals((string)s["Name"], name, StringComparison.OrdinalIgnoreCase));
            if (service == null)
            {
                errors.Add(new ErrorRecord(new InvalidOperationException($"Cannot find any service with service name '{name}'."), "NoServiceFoundForGivenName", ErrorCategory.ObjectNotFound, name));
            }
            return service;
        }

        /// <summary>The Windows Defender script: service check, then its [PSCustomObject] of Get-MpComputerStatus values.</summary>
        private List<object> DefenderStatus(string script)
        {
            var response = Custom(("success", false), ("message", null), ("data", null));
            var status = (string)Service("windefend")?["Status"];
            if (status != "Running")
            {
                response.Properties["message"].Value = $"Service is {status}";
                return new List<object> { response };
            }

            var options = (JObject)state["mpComputerStatus"];
            // Each "Name = $defenderOptions.Property" line of the script names one value of the data object.
            var data = new PSObject();
            foreach (Match line in Regex.Matches(script, @"(\w+)\s*=\s*\$defenderOptions\.(\w+)"))
            {
                data.Properties.Add(new PSNoteProperty(line.Groups[1].Value, ToObject(options?.GetValue(line.Groups[2].Value, StringComparison.OrdinalIgnoreCase))));
            }
            response.Properties["success"].Value = true;
            response.Properties["data"].Value = data;
            return new List<object> { response };
        }

        /// <summary>The SecurityCenter(2) script: AntiVirusProduct from WMI, with protection and definition bytes of productState.</summary>
        private List<object> AntivirusProducts()
        {
            var securityCenter = Wmi("root", "__NAMESPACE", "name='SecurityCenter'", false).Any();
            var securityCenter2 = Wmi("root", "__NAMESPACE", "name='SecurityCenter2'", false).Any();
            if (!securityCenter && !securityCenter2) { return new List<object> { null }; }

            var products = Wmi(securityCenter2 ? @"root\SecurityCenter2" : @"root\SecurityCenter", "AntiVirusProduct", null, true).Cast<PSObject>().ToList();
            if (!products.Any()) { return new List<object> { null }; }

            return products.Select(product =>
            {
                object Value(string name) => product.Properties[name]?.Value;
                var hex = Convert.ToString(Convert.ToInt32(Value("productState")), 16).PadLeft(6, '0');
                return (object)Custom(("Id", Value("Id")), ("DisplayName", Value("DisplayName")), ("InstanceGuid", Value("InstanceGuid")),
                    ("ProductState", Value("ProductState")), ("Timestamp", Value("Timestamp")),
                    ("ProtectionStatus", hex.Substring(2, 2)), ("DefinitionStatus", hex.Substring(4, 2)));
            }).ToList();
        }

        /// <summary>Get-WmiObject through WMI; with -ErrorAction Stop (stop) a WMI error ends the script.</summary>
        private List<object> Wmi(string wmiNamespace, string wmiClass, string filter, bool stop)
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher(wmiNamespace, $"SELECT * FROM {wmiClass}" + (string.IsNullOrEmpty(filter) ? "" : $" WHERE {filter}")))
                {
                    return searcher.Get().Cast<ManagementObject>()
                        .Select(m => (object)Custom(m.Properties.Cast<PropertyData>().Select(p => (p.Name, p.Value)).ToArray())).ToList();
                }
            }
            catch (ManagementException e) when (!stop)
            {
                errors.Add(new ErrorRecord(e, "GetWMIManagementException", ErrorCategory.InvalidArgument, wmiClass));
                return new List<object>();
            }
        }

        private IEnumerable<JObject> Adapters()
        {
            return state["netAdapters"]?.Children<JObject>() ?? Enumerable.Empty<JObject>();
        }

        private PSObject IPConfiguration(JObject adapter)
        {
            var gateway = (string)adapter["IPv4DefaultGateway"];
            return Custom(("InterfaceAlias", (string)adapter["Name"]), ("InterfaceIndex", ToObject(adapter["InterfaceIndex"])),
                ("InterfaceDescription", (string)adapter["InterfaceDescription"]), ("IPv4Address", ToObject(adapter["IPv4Address"])),
                ("IPv4DefaultGateway", gateway == null ? null : Custom(("NextHop", gateway))), ("DNSServer", ToObject(adapter["DnsServers"])));
        }

        /// <summary>
        /// The static-address and DHCP scripts of the network settings: the first adapter whose InterfaceDescription is
        /// $description gets $ip/$cidr, $gateway and the $dns servers (static), or goes back to DHCP when DHCP is off.
        /// </summary>
        private List<object> ConfigureAdapter(string script, bool isStatic)
        {
            string Literal(string value) => value.Replace("''", "'");
            var variables = Regex.Matches(script, @"^\s*\$(\w+)\s*=\s*(?:'((?:[^']|'')*)'|(-?\d+))\s*$", RegexOptions.Multiline).Cast<Match>()
                .ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Success ? Literal(m.Groups[2].Value) : m.Groups[3].Value);
            // "if ('value') { $dns += 'value' }": an empty literal is false, so only set servers are added.
            var dns = Regex.Matches(script, @"if\s*\('((?:[^']|'')*)'\)\s*\{\s*\$dns\s*\+=\s*'((?:[^']|'')*)'\s*\}").Cast<Match>()
                .Where(m => m.Groups[1].Value.Length > 0).Select(m => Literal(m.Groups[2].Value)).ToArray();

            variables.TryGetValue("description", out var description);
            var adapter = Adapters().FirstOrDefault(a => string.Equals((string)a["InterfaceDescription"], description, StringComparison.OrdinalIgnoreCase));
            if (adapter == null) { return new List<object>(); }

            if (isStatic)
            {
                adapter["IPv4Address"] = new JArray(new JObject { ["IPAddress"] = variables["ip"], ["PrefixLength"] = int.Parse(variables["cidr"]) });
                adapter["IPv4DefaultGateway"] = string.IsNullOrEmpty(variables["gateway"]) ? null : variables["gateway"];
                adapter["Dhcp"] = "Disabled";
                adapter["DnsServers"] = new JArray(dns);
            }
            else if ((string)adapter["Dhcp"] == "Disabled")
            {
                // Without a DHCP server on this machine the adapter is left without an IPv4 lease.
                adapter["IPv4Address"] = new JArray();
                adapter["IPv4DefaultGateway"] = null;
                adapter["Dhcp"] = "Enabled";
                adapter["DnsServers"] = new JArray();
            }
            File.WriteAllText(StatePath(), state.ToString());
            return new List<object>();
        }

        private static PSObject Custom(params (string Name, object Value)[] properties)
        {
            var result = new PSObject();
            foreach (var property in properties) { result.Properties.Add(new PSNoteProperty(property.Name, property.Value)); }
            return result;
        }

        private static object ToObject(JToken token)
        {
            switch (token)
            {
                case null: return null;
                case JObject obj: return Custom(obj.Properties().Select(p => (p.Name, ToObject(p.Value))).ToArray());
                case JArray array: return array.Select(ToObject).ToArray();
                default: return ((JValue)token).Value;
            }
        }
    }
}
