/*
 * Builds network adapter records and power readings for a unit. GetSfp1 and GetSfp2 choose an
 * adapter by unit type and hardware platform: they match description substrings and sort by
 * description, so the first match becomes SFP1 and the second SFP2. GetGenericNics takes every
 * qualifying Ethernet adapter instead. All three pass the chosen NetworkInterface to
 * GetNicFromInterface, which reads its IP properties and maps its operational status through
 * GetNicStatus. GetPowerUsage reads two config groups through RacadmWrapper and writes parsed
 * figures onto the unit, while MapPowerSupplyStatus turns a pair of status strings into a
 * PowerSupplyStatus and logs combinations it does not recognise.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System.Net;
using System.Net.NetworkInformation;

using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.Model;
using System.Dynamic;
using System.Linq.Expressions;


namespace Valrator.Libraries.Monitoring.Services {
    public partial class DeviceService : UnitPipelineServiceBase, IDeviceService {

        /// <summary>
        /// Returns null when the unit type has no SFP1 rule or no adapter description matches;
        /// otherwise wraps the first match in description order. The key is always SFP1, while the
        /// display name varies by branch.
        /// </summary>
        public Nic? GetSfp1(UnitType unitType) {
            var key = "SFP1";

            if (unitType == UnitType.MilestoneNAS) {
                // Either of two description substrings qualifies. Sorting by description makes the
                // choice repeatable when several ports match, and only this branch puts the
                // adapter description into the display name.
                var ni = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.Description.Contains("Intel(R) Ethernet Controller X710 for 10GbE SFP+") || n.Description.Contains("Intel(R) Ethernet Converged Network Adapter X710"))
                    .OrderBy(n => n.Description)
                    .FirstOrDefault();

                if (ni == null) {
                    return null;
                }

                return GetNicFromInterface(key, "CPU SFP (" + ni.Description + ")", ni);
            }

            if (unitType == UnitType.MilestoneRSM) {

                // On this platform a different adapter description is searched, and the fallback
                // search below is not reached.
                if (UnitUtility.GetDellPlatform() == DellPlatform.R650xs) {
                    var ni = NetworkInterface.GetAllNetworkInterfaces()
                        .Where(n => n.Description.Contains("Intel(R) Ethernet 10G 4P X710/I350 rNDC"))
                        .OrderBy(n => n.Description).FirstOrDefault();

                    if(ni == null) {
                        return null;
                    } 

                    return GetNicFromInterface(key, "SFP 1", ni);
                }

                var n = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.Description.Contains("Broadcom NetExtreme E-Series Dual-port 10Gb SFP+ Ethernet PCIe Adapter"))
                    .OrderBy(n => n.Description).FirstOrDefault();

                // Falls back to the second description only when no adapter matches the first, so
                // a matching first adapter always takes precedence.
                if (n == null) {
                    n = NetworkInterface.GetAllNetworkInterfaces()
                        .Where(n => n.Description.Contains("Broadcom NetExtreme E-Series Advanced Dual-port 10Gb SFP+ Ethernet LOM"))
                        .OrderBy(n => n.Description).FirstOrDefault();
                }


                if(n == null) {
                    return null;
                }

                return GetNicFromInterface(key, "SFP 1", n);
            }

            if (unitType == UnitType.MilestoneAD) {
                var ni = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.Description.Contains("Intel(R) Ethernet Controller X710 for 10GbE SFP+") || n.Description.Contains("Intel(R) Ethernet Converged Network Adapter X710"))
                    .OrderBy(n => n.Description)
                    .FirstOrDefault();

                if (ni == null) {
                    return null;
                }

                return GetNicFromInterface(key, "SFP 1", ni);

            }

            if (unitType == UnitType.MilestoneTower) {

                var dp = UnitUtility.GetDellPlatform();
                // Other platforms of this unit type get no SFP1, even if a matching adapter
                // exists.
                if (dp == DellPlatform.T350 || dp == DellPlatform.T550) {

                    var ni4 = NetworkInterface.GetAllNetworkInterfaces()
                        .Where(n => n.Description.Contains("Intel(R) Ethernet 10G 2P X550-t Adapter"))
                        .OrderBy(n => n.Description).FirstOrDefault();

                    if (ni4 == null) {
                        return null;
                    }

                    return GetNicFromInterface(key, "SFP 1", ni4);
                } else {
                    return null;
                }
            }


            // Unit types not handled above have no SFP1.
            return null;
        }

        /// <summary>
        /// Mirrors GetSfp1, but Skip(1) takes the second match in description order, so a unit with
        /// only one matching port returns null. The NAS unit type has no branch here and always
        /// gets null.
        /// </summary>
        public Nic? GetSfp2(UnitType unitType) {
            var key = "SFP2";

            if (unitType == UnitType.MilestoneRSM) {

                if (UnitUtility.GetDellPlatform() == DellPlatform.R650xs) {
                    var ni = NetworkInterface.GetAllNetworkInterfaces()
                        .Where(n => n.Description.Contains("Intel(R) Ethernet 10G X710 rNDC"))
                        .OrderBy(n => n.Description).FirstOrDefault();

                    if(ni == null) {
                        return null;
                    }

                    return GetNicFromInterface(key, "SFP 2", ni);
                }

                var n = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.Description.Contains("Broadcom NetExtreme E-Series Dual-port 10Gb SFP+ Ethernet PCIe Adapter"))
                    .OrderBy(n => n.Description).Skip(1).FirstOrDefault();

                // The fallback runs whenever the first description has fewer than two matches,
                // including exactly one. In that case SFP2 comes from the second description's
                // adapters while SFP1 came from the first.
                if (n == null) {
                    n = NetworkInterface.GetAllNetworkInterfaces()
                        .Where(n => n.Description.Contains("Broadcom NetExtreme E-Series Advanced Dual-port 10Gb SFP+ Ethernet LOM"))
                        .OrderBy(n => n.Description).Skip(1).FirstOrDefault();
                }

                if(n == null) {
                    return null;
                }

                return GetNicFromInterface(key, "SFP 2", n);
            }

            if (unitType == UnitType.MilestoneAD) {
                var ni = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.Description.Contains("Intel(R) Ethernet Controller X710 for 10GbE SFP+") || n.Description.Contains("Intel(R) Ethernet Converged Network Adapter X710"))
                    .OrderBy(n => n.Description)
                    .Skip(1).FirstOrDefault();

                if (ni == null) {
                    return null;
                }

                return GetNicFromInterface(key, "SFP 2", ni);

            }

            if (unitType == UnitType.MilestoneTower) {

                var dp = UnitUtility.GetDellPlatform();
                if (dp == DellPlatform.T350 || dp == DellPlatform.T550) {

                    var ni4 = NetworkInterface.GetAllNetworkInterfaces()
                        .Where(n => n.Description.Contains("Intel(R) Ethernet 10G 2P X550-t Adapter"))
                        .OrderBy(n => n.Description).Skip(1).FirstOrDefault();

                    if (ni4 == null) {
                        return null;
                    }

                    return GetNicFromInterface(key, "SFP 2", ni4);
                } else {
                    return null;
                }
            }

            return null;
        }

        /// <summary>
        /// Lists every Ethernet-type adapter whose description lacks TAP, Bluetooth or Virtual,
        /// sorted by connection name. The key strips spaces and hyphens from the name, e.g.
        /// "Ethernet 2" becomes "Ethernet2", so two names differing only in those characters give
        /// the same key.
        /// </summary>
        public IList<Nic> GetGenericNics() {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                .Where(n => !n.Description.Contains("TAP"))
                .Where(n => !n.Description.Contains("Bluetooth"))
                .Where(n => !n.Description.Contains("Virtual"))
                .OrderBy(n => n.Name)
                .Select(n => GetNicFromInterface(n.Name.Replace(" ","").Replace("-",""), n.Name, n))
                .ToList();
        }

        /// <summary>
        /// Captures one adapter's state in a new Nic; the key may be null. The IPv4 properties are
        /// read up front because NetworkConfigurationType depends on their DHCP flag.
        /// </summary>
        private Nic GetNicFromInterface(string? key, string name, NetworkInterface ni) {
            IPInterfaceProperties props = ni.GetIPProperties();
            IPv4InterfaceProperties v4Props = props.GetIPv4Properties();

            // StatusMessage carries the raw status text only when it maps to Disconnected, e.g.
            // Dormant; Up and Down leave it null. Speed is clamped so a negative reading becomes
            // 0. IPAddress and SubnetMask drop IPv6 link-local addresses with the same filter, so
            // their comma-separated entries line up by position.
            return new Nic() {
                NicKey = key,
                Name = name,
                Status = GetNicStatus(ni.OperationalStatus),
                StatusMessage = GetNicStatus(ni.OperationalStatus) == NicStatus.Disconnected ? ni.OperationalStatus.ToString() : null,
                Connected = ni.OperationalStatus == OperationalStatus.Up,
                AdapterName = ni.Description,
                ConnectionName = ni.Name,
                Speed = Math.Max(ni.Speed, 0),
                MacAddress = ni.GetPhysicalAddress().ToString(),

                IPAddress = String.Join(",", props.UnicastAddresses.Where(i => !i.Address.IsIPv6LinkLocal).Select(i => i.Address.ToString())),
                SubnetMask = String.Join(",", props.UnicastAddresses.Where(i => !i.Address.IsIPv6LinkLocal).Select(i => i.IPv4Mask.ToString())),
                Gateway = String.Join(",", props.GatewayAddresses.Select(i => i.Address.ToString())),
                DnsServer = String.Join(",", props.DnsAddresses.Select(i => i.ToString())),
                NetworkConfigurationType = (v4Props.IsDhcpEnabled ? NetworkConfigurationType.DHCP : NetworkConfigurationType.Static)
            };

        }

        /// <summary>
        /// Builds a placeholder Nic with only the key, names and a disconnected state; addresses,
        /// speed and MAC address keep their defaults.
        /// </summary>
        private Nic GetDisabledNic(string? key, string name, string? adapterName) {
            return new Nic() {
                NicKey = key,
                Name = name,
                Status = NicStatus.Disconnected,
                Connected = false,
                AdapterName = adapterName
            };
        }


        /// <summary>
        /// Up maps to Connected and Down to Unavailable; every other state, such as Testing,
        /// Dormant, NotPresent or LowerLayerDown, maps to Disconnected.
        /// </summary>
        private NicStatus GetNicStatus(OperationalStatus opStatus) {
            switch (opStatus) {
                case OperationalStatus.Up:
                    return NicStatus.Connected;
                case OperationalStatus.Down:
                    return NicStatus.Unavailable;
                default:
                    return NicStatus.Disconnected;
            }
        }

        /// <summary>
        /// Fills the unit's power fields in place and returns nothing. The unit is left untouched
        /// when the platform check fails or the wrapper reports itself unavailable.
        /// </summary>
        private void GetPowerUsage(Unit unit) {
            if (!UnitUtility.IsDellPlatform() || !RacadmWrapper.IsAvailable) {
                return;
            }

            try {
                var power = RacadmWrapper.GetConfig("system.power");
                var pwrmon = RacadmWrapper.GetConfig("system.serverpwrmon");

                // A missing key falls back to the given default, so an absent reading becomes "0"
                // instead of throwing.
                string getProp(Dictionary<string, string> props, string name, string defaultValue) {
                    if (!props.ContainsKey(name)) {
                        return defaultValue;
                    }

                    return props[name];
                }

                // Each value keeps only the text before its first space, e.g. a reading of "1.2 A"
                // gives "1.2".
                string ampsString = getProp(power, "Realtime.Amps", "0").Split(' ').First();
                string powerString = getProp(power, "Realtime.Power", "0").Split(' ').First();
                string maxpowerString = getProp(power, "Max.Power", "0").Split(' ').First();
                string averagepowerString = getProp(power, "Avg.LastWeek", "0").Split(' ').First();

                var accumulativePower = getProp(pwrmon, "AccumulativePower", "0");

                // Current is stored in thousandths, so "1.2" becomes 1200. The amps value is
                // parsed with the invariant culture, while the integer fields use int.Parse, which
                // throws on a value such as "350.5". Fields are assigned in order, so a parse
                // failure partway through leaves the earlier ones updated.
                unit.TotalInputCurrent = (int)(1000 * Double.Parse(ampsString, System.Globalization.CultureInfo.InvariantCulture));
                unit.TotalPowerConsumption = int.Parse(powerString);
                unit.LifetimePowerConsumption = int.Parse(accumulativePower);
                // The total is divided by 1000 with integer division before formatting, so 123456
                // shows as "123 kWh"; n0 adds group separators to larger values.
                unit.PowerUsageSummary = $"{powerString} W (7d Avg: {averagepowerString} W | Max: {maxpowerString} W | Total: {unit.LifetimePowerConsumption/1000:n0} kWh)";

            } catch (Exception e) {
                // Any failure in the wrapper calls or the parsing is logged and swallowed, so
                // callers never see an exception from here.
                _logger.Log(LogLevel.Error, e, "There was an error while getting the unit power usage: " + e.Message);
            }
        }

        /// <summary>
        /// The only recognised combinations are OK, Error with the presence-detected and input-lost
        /// detail, and Unknown with Absent; anything else is logged as a warning. An unrecognised
        /// error detail still maps to Offline, while an unrecognised detail or primary status
        /// defaults to Ok.
        /// </summary>
        private PowerSupplyStatus MapPowerSupplyStatus(string primaryStatus, string detailedState) {
            void logUnknown(string type) {
                _logger.Log(LogLevel.Warning, "Unknown power supply " + type + " status :: PrimaryStatus: " + primaryStatus + " / DetailedState: " + detailedState);
            }

            switch (primaryStatus) {
                case "OK": return PowerSupplyStatus.Ok;
                case "Error":
                    if (detailedState == "Presence Detected|Input lost (AC)") {
                        return PowerSupplyStatus.Offline;
                    } else {
                        logUnknown("error");
                        return PowerSupplyStatus.Offline;
                    }
                case "Unknown":
                    // Unknown with Absent maps to PowerLost rather than Offline.
                    if (detailedState == "Absent") {
                        return PowerSupplyStatus.PowerLost;
                    } else {
                        logUnknown("detailed");
                        return PowerSupplyStatus.Ok;
                    }
                default: {
                        logUnknown("primary");
                        return PowerSupplyStatus.Ok;
                    }
            }
        }

    }
}
