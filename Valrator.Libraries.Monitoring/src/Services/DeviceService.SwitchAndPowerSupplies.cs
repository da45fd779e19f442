/*
 * Builds the unit's switch record and power-supply list from live hardware, choosing the source by
 * the unit type reported by _unitKeyService. For the two networked switch unit types,
 * GetSwitchAsync queries the switch through SwitchClient, turns on optional calls by firmware
 * version, maps the replies into a Switch with port and MAC tables, and re-registers the switch
 * with this host when its stored registration differs. If that query fails, it returns a clone of
 * the previous unit's switch marked Warning or Offline. GetPowerSupplies reads one 54V eFuse and
 * three 12V eFuses over SMBus. If the bus reset counter rises during those reads, it returns the
 * previous unit's supplies instead. The overloads without a previous unit pass null, so they have
 * no fallback data.
 */
using Valrator.Libraries.Core;
using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.Model;
using Valrator.Libraries.Monitoring.Switch;
using Valrator.Libraries.PeachSMBus;
using Valrator.Libraries.Switch.Model;
using Valrator.Libraries.Switch.SwitchApi;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Valrator.Libraries.Monitoring.Services
{
    public partial class DeviceService : UnitPipelineServiceBase, IDeviceService
    {
        /// <summary>
        /// Returns null when the unit type has no switch, or when the query fails and oldUnit has
        /// no switch to fall back on. Exceptions raised while querying or mapping the managed
        /// switch are caught below and become a Warning or Offline status on the previous record,
        /// so callers see a status rather than an exception.
        /// </summary>
        public async Task<Valrator.Libraries.Model.Switch> GetSwitchAsync(Unit oldUnit, CancellationToken cancelToken = default)
        {
            Valrator.Libraries.Model.Switch sw = null;
            // Both unit types use the switch API client. The media PC appliance branch further
            // down reads cached local info instead, and any other unit type leaves sw null.
            if (_unitKeyService.UnitType == UnitType.ServerSwitchIQ || _unitKeyService.UnitType == UnitType.MediaBlackBox)
            {
                // Each response starts null, so calls skipped by the firmware gates leave their
                // data absent. The mapping below uses ?. on admin, mw and lldpNeighborsContainer
                // to allow for that.
                Version firmware = null;
                Overview overview = null;
                Network network = null;
                Admin admin = null;
                CameraDefense cd = null;
                MediaWatcher mw = null;
                MacTableContainer macTableContainer = null;
                LldpNeighborsContainer lldpNeighborsContainer = null;
                try
                {
                    using (SwitchClient client = new SwitchClient())
                    {
                        // Overview and network are fetched first and always. The overview also
                        // supplies the firmware string that controls every later call.
                        overview = await client.GetOverviewAsync(cancelToken);
                        network = await client.GetNetworkAsync(cancelToken);
                        // Takes the first space-separated token and removes every "v"; for
                        // example, "v1.19.2 build" becomes "1.19.2". A string that does not parse
                        // makes Version.Parse throw, which lands in the general catch and marks
                        // the switch Offline.
                        firmware = Version.Parse(overview.System.Firmware.Split(' ')[0].Replace("v", ""));
                        // Version compares part by part, so 1.10 counts as newer than 1.5 and
                        // 1.19.2 passes every gate below. Failures of the admin and camera defense
                        // calls are not caught one by one, so they abort the whole query.
                        if (firmware >= new Version(1, 5))
                        {
                            admin = await client.GetAdminAsync(cancelToken);
                            cd = await client.GetCameraDefenseAsync(cancelToken);
                        }

                        // Media watcher, MAC table and LLDP are optional. A failure in any of them
                        // only logs a warning and leaves that field null, and the rest of the
                        // switch data is still built.
                        try
                        {
                            if (firmware >= new Version(1, 10))
                            {
                                mw = await client.GetMediaWatcherAsync(cancelToken);
                            }
                        }
                        catch (Exception)
                        {
                            _logger.Log(LogLevel.Warn, $"Unable to get switch media watcher.");
                        }

                        try
                        {
                            if (firmware >= new Version(1, 18))
                            {
                                macTableContainer = await client.GetMacTableAsync(cancelToken);
                            }
                        }
                        catch (Exception)
                        {
                            _logger.Log(LogLevel.Warn, $"Unable to get switch mac table.");
                        }

                        try
                        {
                            if (firmware >= new Version(1, 19))
                            {
                                lldpNeighborsContainer = await client.GetLldpNeighborsAsync(cancelToken);
                            }
                        }
                        catch (Exception)
                        {
                            _logger.Log(LogLevel.Warn, $"Unable to get switch lldp neighbors.");
                        }
                    }

                    // These null checks raise exceptions so that the outer catch supplies the
                    // fallback switch instead of a partly built record.
                    if (overview == null)
                    {
                        throw new InvalidOperationException("Unable to get the ServerSwitchIQ switch overview information.");
                    }

                    if (network == null)
                    {
                        throw new InvalidOperationException("Unable to get the ServerSwitchIQ switch network information.");
                    }

                    // Name falls back to the port count when the admin name is missing or empty;
                    // for example, 24 ports with no name gives "24 Port Switch". DnsServer joins
                    // both DNS entries and trims stray commas, so an empty second entry leaves
                    // just the first, and two empty entries leave an empty string.
                    sw = new Valrator.Libraries.Model.Switch
                    {
                        SwitchKey = "Switch",
                        Name = !(admin?.Settings.Name).IsNullOrEmpty() ? admin.Settings.Name : $"{overview.System.Ports} Port Switch",
                        Status = SwitchStatus.Online,
                        Manufacturer = overview.System.Manufacturer,
                        ModelName = overview.System.Model,
                        SerialNumber = overview.System.Serial,
                        Ports = overview.System.Ports,
                        Firmware = overview.System.Firmware,
                        MacAddress = IPUtility.CleanMac(overview.System.Mac) ?? "",
                        IPAddress = network.Configuration.IP,
                        SubnetMask = network.Configuration.Subnet,
                        Gateway = network.Configuration.Gateway,
                        DnsServer = string.Join(",", new[] { network.Configuration.Dns1, network.Configuration.Dns2 }).Trim(','),
                        ConnectionType = network.Configuration.Type,
                        MaximumPoEPower = overview.System.PoE,
                        PoeConsumptionPower = (uint)overview.Resources.PoE,
                        DhcpServerEnabled = network.Dhcp.Enabled,

                        CameraDefenseStatus = _endpointDefenderService.GetCameraDefenseStatus(cd),
                        CameraHealthEnabled = mw?.EnableMediaWatcher ?? false,
                        CameraHealthStatus = null,
                        Location = admin?.Settings.Location,
                        Type = (overview.System.Processor == "VSC7468" ? SwitchType.BlackBox : SwitchType.Managed),
                        LldpNeighborsTable = lldpNeighborsContainer?.LldpNeighbors.ToArray()
                    };

                    // Front ports keep the numbers the switch reports. Uplink and internal ports
                    // are numbered after the running count, so with 8 front ports a single uplink
                    // becomes 9 and the internal port becomes 10.
                    var ports = new List<BridgePortEntry>();
                    foreach (var port in overview.Ports)
                    {
                        var ifEntry = port.ToBridgePortEntry("Port", port.Number);
                        ports.Add(ifEntry);
                    }

                    // A single Uplink object takes precedence. The Uplinks collection is walked
                    // only when Uplink is absent, and each of its entries gets the next sequential
                    // number.
                    if (overview.Uplink != null)
                    {
                        var ifEntry = overview.Uplink.ToBridgePortEntry("Uplink", ports.Count + 1);
                        ports.Add(ifEntry);
                    }
                    else
                    {
                        foreach (var port in overview.Uplinks)
                        {
                            var ifEntry = port.ToBridgePortEntry("Uplink", ports.Count + 1);
                            ports.Add(ifEntry);
                        }
                    }

                    // The internal port, when present, is numbered after all front and uplink
                    // ports.
                    var internalPort = overview.Internal;
                    if (internalPort != null)
                    {
                        var ifEntry = internalPort.ToBridgePortEntry("Internal", ports.Count + 1);
                        ports.Add(ifEntry);
                    }
                    sw.PortTable = ports.ToArray();

                    // MacTable is left unset when the table was not fetched, and is set to a
                    // possibly empty array when it was.
                    if (macTableContainer != null)
                    {
                        var mtes = new List<BridgeMacTableEntry>();
                        foreach (var macEntry in macTableContainer.MacTable)
                        {
                            // Entries whose Ports field contains "-" or "," are skipped, so only
                            // addresses seen on exactly one port are kept. The remaining value
                            // must parse as an int, or int.Parse throws and the whole query falls
                            // to the Offline fallback.
                            if (!macEntry.Ports.Contains("-") && !macEntry.Ports.Contains(","))
                            {
                                var mte = new BridgeMacTableEntry();
                                mte.VlanId = macEntry.VlanId;
                                mte.FdbAddress = macEntry.Mac;
                                mte.Vendor = _ouiLookupService.GetVendor(macEntry.Mac);
                                mte.IfIndex = int.Parse(macEntry.Ports);
                                mte.FdbStatus = macEntry.Type == "Dynamic" ? 3 : 1;
                                mtes.Add(mte);
                            }
                        }
                        sw.MacTable = mtes.ToArray();
                    }

                    // Camera defense counts as enabled when any one of its four features is
                    // enabled.
                    sw.CameraDefenseEnabled = sw.CameraDefenseStatus.DeviceBinding.Enabled || sw.CameraDefenseStatus.Firewall.Enabled || sw.CameraDefenseStatus.Whitelist.Enabled || sw.CameraDefenseStatus.PasswordProtection.Enabled;

                    // License details are copied only when a license name exists. Each other field
                    // is copied only when it is set, so unset fields keep the model's defaults.
                    // Features are joined with commas; for example, features A and B become "A,B".
                    if (admin?.License != null && !string.IsNullOrEmpty(admin.License.Name))
                    {
                        if (!string.IsNullOrEmpty(admin.License.Name))
                        {
                            sw.FirmwareLicenseName = admin.License.Name;
                        }

                        if (!string.IsNullOrEmpty(admin.License.Customer))
                        {
                            sw.FirmwareLicenseCustomer = admin.License.Customer;
                        }

                        if (admin.License.Date != DateTime.MinValue)
                        {
                            sw.FirmwareLicenseDate = admin.License.Date;
                        }

                        if (admin.License.Expiration != null)
                        {
                            sw.FirmwareLicenseExpiration = admin.License.Expiration;
                        }

                        if (admin.License.Features != null && admin.License.Features.Any())
                        {
                            sw.FirmwareLicenseFeatures = string.Join(",", admin.License.Features);
                        }
                    }

                    // Registration needs firmware 1.7 or later and admin data. Any failure in this
                    // block, including the local IP or MAC lookup, is logged and swallowed, so the
                    // switch record built above is still returned Online.
                    if (firmware >= new Version(1, 7) && admin != null)
                    {
                        try
                        {
                            // Finds the local address used to reach the switch's IP and that
                            // address's MAC. These are compared with what the switch has stored.
                            var localIP = IPUtility.GetLocalIPAddress(IPAddress.Parse(sw.IPAddress));
                            var localMac = IPUtility.GetMacFromLocalIP(localIP);
                            // Re-registration runs when any stored field differs from the current
                            // serial, host name, local MAC or local IP. A missing registration
                            // always triggers it, because its null machine name differs from the
                            // string Dns.GetHostName returns.
                            if (admin.Register?.Id != sw.SerialNumber || admin.Register?.MachineName != Dns.GetHostName() || admin.Register?.MacAddress != localMac.ToString() || admin.Register?.IPAddress != localIP.ToString() || admin.Register?.SerialNumber != sw.SerialNumber)
                            {
                                // The order matters. Any existing "rma" user and any prior
                                // registration are removed first. The user is then recreated with
                                // a password from HashEngine.HashSha256 of the serial number, and
                                // the new registration is written.
                                using (SwitchClient client = new SwitchClient())
                                {
                                    if (admin.Security?.Users?.Contains("rma") == true)
                                    {
                                        await client.DeleteUserAsync(new DeleteUserDto { Username = "rma" }, cancelToken);
                                    }

                                    if (!string.IsNullOrEmpty(admin.Register?.Id))
                                    {
                                        await client.UnregisterAsync(new RegisterDto
                                        {
                                            Id = admin.Register.Id,
                                        }, cancelToken);
                                    }

                                    await client.AddUserAsync(new AddUserDto { Username = "rma", Password = HashEngine.HashSha256(sw.SerialNumber) }, cancelToken);
                                    await client.RegisterAsync(new RegisterDto
                                    {
                                        Id = sw.SerialNumber,
                                        MachineName = Dns.GetHostName(),
                                        MacAddress = localMac.ToString(),
                                        IPAddress = localIP.ToString(),
                                        SerialNumber = sw.SerialNumber
                                    }, cancelToken);
                                }

                                // This is logged only when every registration call above completed
                                // without throwing.
                                _logger.Log(LogLevel.Info, "Registered the ServerSwitchIQ switch with Valrator Monitor.");
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger.Log(LogLevel.Error, ex, "Unable to register the ServerSwitchIQ switch with Valrator Monitor.");
                        }
                    }
                }
                catch (TimeoutException tex)
                {
                    // On a timeout, the last known switch data is reported with Warning status and
                    // the timeout message. When oldUnit has no switch, null is returned.
                    _logger.Log(LogLevel.Error, tex, "Unable to communicate with the ServerSwitchIQ switch.");
                    sw = oldUnit?.Switch?.Clone();
                    if (sw != null)
                    {
                        sw.Status = SwitchStatus.Warning;
                        sw.StatusMessage = tex.Message;
                    }
                }
                catch (Exception ex)
                {
                    // Any other failure, such as a null overview or network, unparsable firmware
                    // or a non-numeric MAC port, is handled the same way but marks the switch
                    // Offline.
                    _logger.Log(LogLevel.Error, ex, "Error communicating with the ServerSwitchIQ switch.");
                    sw = oldUnit?.Switch?.Clone();
                    if (sw != null)
                    {
                        sw.Status = SwitchStatus.Offline;
                        sw.StatusMessage = ex.Message;
                    }
                }
            }
            else if (_unitKeyService.UnitType == UnitType.MediaPCAppliance)
            {
                // No network query is made here. The data comes from MPROSwitchInterface's cache,
                // and the switch is reported Online and Unmanaged with no port, MAC, PoE or camera
                // data.
                var sysInfo = MPROSwitchInterface.GetCachedSwitchInfo();
                sw = new Valrator.Libraries.Model.Switch
                {
                    SwitchKey = "Switch",
                    Name = $"{sysInfo.PortCount} Port Switch",
                    Status = SwitchStatus.Online,
                    Manufacturer = "Valrator Technologies, Inc.",
                    ModelName = sysInfo.ModelName,
                    SerialNumber = sysInfo.SerialNumber,
                    Ports = sysInfo.PortCount,
                    Firmware = sysInfo.FirmwareVersion,
                    MacAddress = IPUtility.CleanMac(sysInfo.MacAddress),
                    IPAddress = sysInfo.IPAddress,
                    SubnetMask = sysInfo.Subnet,
                    Gateway = sysInfo.Gateway,
                    Type = SwitchType.Unmanaged
                };
            }

            // This is null for unit types outside the three handled above, or when a failed query
            // had no previous switch.
            return sw;
        }

        /// <summary>
        /// Without a previous unit, a bus reset during the reads yields an empty list rather than
        /// old data.
        /// </summary>
        public IList<PowerSupply> GetPowerSupplies()
        {
            return GetPowerSupplies(null);
        }

        /// <summary>
        /// Only MediaBlackBox units report supplies; every other type gets an empty list. Entries
        /// are built from one 54V eFuse and three 12V eFuses. They are then given fixed catalog
        /// fields, the 12V totals are merged or listed as an aggregate, and the list is sorted by
        /// key.
        /// </summary>
        public IList<PowerSupply> GetPowerSupplies(Unit oldUnit)
        {
            if (_unitKeyService.UnitType == UnitType.MediaBlackBox)
            {
                // Units whose model name starts with either prefix report no supplies, and the bus
                // is never read for them.
                if (_unitKeyService.ModelName.StartsWith("SS32-") || _unitKeyService.ModelName.StartsWith("SS32X-"))
                {
                    return new List<PowerSupply>();
                }

                // for pog 25 supply, reset happens and there is concurrency to the I2C bus during reads
                // the code fails the reads and returns (due to exceptions) in the middle of reading from
                // the pog 25 supply, yet tells the caller that the supply read was OK. 
                // This starts it off with some reference to the current reset count, and then
                // in the big read we after concurrent i2c bus reads, we check for a change
                var cachedResetCount = _smbusService.SMBusBridge.ResetCount;

                try
                {
                    // psus collects the per-bay entries. psu is the 12V aggregate: its totals are
                    // summed from all three 12V eFuse reads, and it is added to the list only when
                    // two or three 12V supplies are present.
                    var psus = new List<PowerSupply>();

                    var psu = new PowerSupply();
                    psu.Name = "Total 12V Power";
                    psu.Bay = -1;
                    // The aggregate's key and bay -1 set it apart from per-bay entries. Its
                    // current, power and voltage start at zero and are summed below.
                    psu.PowerSupplyKey = "psu.12.aggregate";
                    psu.OutputWatts = 0;
                    psu.OutputCurrent = 0;
                    psu.OutputVoltage = 0;
                    psu.PowerConsumption = 0;
                    psu.Status = PowerSupplyStatus.Ok;

                    // Readings default to zero, so a failed 54V read leaves vaux at 0.0 and
                    // produces the Failed entry below. The same variables are reused by the 12V
                    // reads.
                    double vaux = 0.0;
                    double currentIn = 0.0;
                    double vOut = 0.0;
                    double watts = 0.0;
                    double temperature = 0.0;

                    // Only IOException is handled here. Any other exception from the bus escapes
                    // to the outer catch, and the method then returns an empty list.
                    try
                    {
                        var efuse = _smbusService.GetEFuse5066(0xa0);
                        vaux = efuse.GetVaux();
                        _logger.Log(LogLevel.Trace, "vaux from 5066 efuse: {0}", vaux);
                        currentIn = efuse.GetAverageInputCurrent();
                        _logger.Log(LogLevel.Trace, "in current from 5066 efuse: {0}", currentIn);
                        vOut = efuse.GetAverageOutputVoltage();
                        _logger.Log(LogLevel.Trace, "vout from 5066 efuse: {0}", vOut);
                        watts = efuse.GetAverageInputPower();
                        _logger.Log(LogLevel.Trace, "Power in from 5066 efuse: {0}", watts);
                        temperature = efuse.GetTemperature();
                        _logger.Log(LogLevel.Trace, "Temp from 5066 efuse: {0}", temperature);
                    }
                    catch (IOException)
                    {
                        _logger.Log(LogLevel.Error, "IOException reading from 54v eFuse.  Assuming all 54v supplies have failed.");
                    }

                    // vaux < 2.5 -> supply module parent fail (board missing)
                    // vaux < 1.789 > no inserted supply on port 1
                    // vaux < 1.076 > no inserted supply on port 1 and 2
                    if (vaux >= 2.5)
                    {
                        var usableSupply = new PowerSupply();
                        usableSupply.Name = "54V Supply";
                        usableSupply.Bay = 1;
                        usableSupply.PowerSupplyKey = "psu.54.1";
                        usableSupply.Status = PowerSupplyStatus.Ok;
                        // Current and voltage are scaled by 1000 and truncated, so 2.3456 becomes
                        // 2345. Watts and temperature are truncated to whole numbers.
                        usableSupply.OutputCurrent = (int)(currentIn * 1000);
                        usableSupply.OutputVoltage = (int)(vOut * 1000);
                        usableSupply.PowerConsumption = (int)watts;
                        usableSupply.Temperature = (int)(temperature);

                        psus.Add(usableSupply);
                    }
                    else if (vaux > 0.0)
                    {
                        // A reading between 0 and 2.5 is split into per-bay entries. For example,
                        // vaux 1.2 passes 0.714, which adds supply 2 and leaves 0.486; that passes
                        // 0.357 and adds supply 1. Vaux 0.5 adds only supply 1, and vaux 0.2 adds
                        // no 54V entry at all.
                        _logger.Log(LogLevel.Warn, "unexpected vaux value from 54v efuse: {0}", vaux);

                        if (vaux >= 0.714)
                        {
                            var usableSupply = new PowerSupply();
                            usableSupply.Name = "54V supply 2";
                            usableSupply.Bay = 2;
                            usableSupply.PowerSupplyKey = "psu.54.2";
                            usableSupply.Status = PowerSupplyStatus.Ok;
                            // Each bay gets half the measured current (scaled by 500 rather than
                            // 1000) and half the power. Voltage and the rounded temperature are
                            // shared by both bays.
                            usableSupply.OutputCurrent = (int)(currentIn * 500);
                            usableSupply.OutputVoltage = (int)(vOut * 1000);
                            usableSupply.PowerConsumption = (int)(watts / 2);
                            usableSupply.Temperature = (int)(Math.Round(temperature));

                            psus.Add(usableSupply);
                            // Subtracting bay 2's share lets the next test see only what remains
                            // for bay 1.
                            vaux -= 0.714;
                        }

                        if (vaux >= 0.357)
                        {
                            var usableSupply = new PowerSupply();
                            usableSupply.Name = "54V supply 1";
                            usableSupply.Bay = 1;
                            usableSupply.PowerSupplyKey = "psu.54.1";
                            usableSupply.Status = PowerSupplyStatus.Ok;
                            usableSupply.OutputCurrent = (int)(currentIn * 500);
                            usableSupply.OutputVoltage = (int)(vOut * 1000);
                            usableSupply.PowerConsumption = (int)(watts / 2);
                            usableSupply.Temperature = (int)(Math.Round(temperature));

                            psus.Add(usableSupply);
                        }
                    }
                    else
                    {
                        // A vaux of zero or below, which includes an IOException on the 54V read,
                        // reports bay 1 as Failed with zero readings.
                        var usableSupply = new PowerSupply();
                        usableSupply.Name = "54V Supply";
                        usableSupply.Bay = 1;
                        usableSupply.PowerSupplyKey = "psu.54.1";
                        usableSupply.Status = PowerSupplyStatus.Failed;
                        usableSupply.OutputCurrent = 0;
                        usableSupply.OutputVoltage = 0;
                        usableSupply.PowerConsumption = 0;

                        psus.Add(usableSupply);
                    }

                    // Counts the 12V eFuses whose vaux reaches 0.8. The count decides whether the
                    // aggregate is merged into a single entry or listed separately.
                    int active12Supplies = 0;
                    try
                    {
                        // Each 12V eFuse adds its current (scaled by 1000), whole watts and output
                        // voltage (scaled by 333) into the aggregate, whether or not its own vaux
                        // later passes the 0.8 test. For example, three voltage readings of 12.0
                        // add 3996 each, 11988 in total.
                        var efuse = _smbusService.GetEFuse25066(0x2a);
                        vaux = efuse.GetVaux();
                        _logger.Log(LogLevel.Trace, "vaux from 25066 efuse @2A: {0}", vaux);
                        currentIn = efuse.GetAverageInputCurrent();
                        psu.OutputCurrent += (int)(currentIn * 1000);
                        _logger.Log(LogLevel.Trace, "in current from 25066 efuse @2A: {0}", currentIn);
                        watts = efuse.GetAverageInputPower();
                        psu.PowerConsumption += (int)watts;
                        _logger.Log(LogLevel.Trace, "Power in from 25066 efuse @2A: {0}", watts);
                        vOut = efuse.GetAverageOutputVoltage();
                        psu.OutputVoltage += (int)(vOut * 333);
                        _logger.Log(LogLevel.Trace, "vout from 25066 efuse @2A: {0}", vOut);
                    }
                    catch (IOException)
                    {
                        _logger.Log(LogLevel.Error, "IOException reading from 12v eFuse @2a.");
                        // Resetting vaux stops an earlier eFuse's reading from marking this bay as
                        // present. Totals already added before the exception stay in psu.
                        vaux = 0.0;
                    }

                    // The 12V per-bay entries carry only identity and status; their readings are
                    // kept on the aggregate.
                    if (vaux >= 0.8)
                    {
                        var usableSupply = new PowerSupply();
                        usableSupply.Name = "12V Supply 1";
                        usableSupply.Bay = 3;
                        usableSupply.PowerSupplyKey = "psu.12.1";
                        usableSupply.Status = PowerSupplyStatus.Ok;

                        psus.Add(usableSupply);

                        active12Supplies++;
                    }

                    try
                    {
                        var efuse = _smbusService.GetEFuse25066(0x2c);
                        vaux = efuse.GetVaux();
                        _logger.Log(LogLevel.Trace, "vaux from 25066 efuse @2C: {0}", vaux);
                        currentIn = efuse.GetAverageInputCurrent();
                        psu.OutputCurrent += (int)(currentIn * 1000);
                        _logger.Log(LogLevel.Trace, "in current from 25066 efuse @2C: {0}", currentIn);
                        watts = efuse.GetAverageInputPower();
                        psu.PowerConsumption += (int)watts;
                        _logger.Log(LogLevel.Trace, "Power in from 25066 efuse @2C: {0}", watts);
                        vOut = efuse.GetAverageOutputVoltage();
                        psu.OutputVoltage += (int)(vOut * 333);
                        _logger.Log(LogLevel.Trace, "vout from 25066 efuse @2C: {0}", vOut);
                        // Only this eFuse's temperature is read, and it becomes the aggregate's
                        // temperature, rounded to a whole number.
                        temperature = efuse.GetTemperature();
                        _logger.Log(LogLevel.Trace, "Temp from 5066 efuse: {0}", temperature);
                        psu.Temperature = (int)(Math.Round(temperature));
                    }
                    catch (IOException)
                    {
                        _logger.Log(LogLevel.Error, "IOException reading from 12v eFuse @2c.");
                        vaux = 0.0;
                    }

                    if (vaux >= 0.8)
                    {
                        var usableSupply = new PowerSupply();
                        usableSupply.Name = "12V Supply 2";
                        usableSupply.Bay = 4;
                        usableSupply.PowerSupplyKey = "psu.12.2";
                        usableSupply.Status = PowerSupplyStatus.Ok;

                        psus.Add(usableSupply);

                        active12Supplies++;
                    }

                    try
                    {
                        var efuse = _smbusService.GetEFuse25066(0x2e);
                        vaux = efuse.GetVaux();
                        _logger.Log(LogLevel.Trace, "vaux from 25066 efuse @2E: {0}", vaux);
                        currentIn = efuse.GetAverageInputCurrent();
                        psu.OutputCurrent += (int)(currentIn * 1000);
                        _logger.Log(LogLevel.Trace, "in current from 25066 efuse @2E: {0}", currentIn);
                        watts = efuse.GetAverageInputPower();
                        psu.PowerConsumption += (int)watts;
                        _logger.Log(LogLevel.Trace, "Power in from 25066 efuse @2E: {0}", watts);
                        vOut = efuse.GetAverageOutputVoltage();
                        psu.OutputVoltage += (int)(vOut * 333);
                        _logger.Log(LogLevel.Trace, "vout from 25066 efuse @2E: {0}", vOut);
                    }
                    catch (IOException)
                    {
                        _logger.Log(LogLevel.Error, "IOException reading from 12v eFuse @2e.");
                        vaux = 0.0;
                    }

                    if (vaux >= 0.8)
                    {
                        var usableSupply = new PowerSupply();
                        usableSupply.Name = "12V Supply 3";
                        usableSupply.Bay = 5;
                        usableSupply.PowerSupplyKey = "psu.12.3";
                        usableSupply.Status = PowerSupplyStatus.Ok;

                        psus.Add(usableSupply);

                        active12Supplies++;
                    }

                    // If no 12V eFuse passed, a placeholder 12V entry marked Ok at bay 2 is added.
                    // The list therefore always has at least one 12V supply, and the count becomes
                    // 1.
                    if (active12Supplies == 0)
                    {
                        var usableSupply = new PowerSupply();
                        usableSupply.Name = "12V supply 1";
                        usableSupply.Bay = 2;
                        usableSupply.PowerSupplyKey = "psu.12.1";
                        usableSupply.Status = PowerSupplyStatus.Ok;

                        psus.Add(usableSupply);

                        active12Supplies++;
                    }

                    // Every entry gets a fixed 500 W rating and fixed maker, serial and part
                    // fields, including a Failed 54V entry and the placeholder. Each 12V entry
                    // adds 500 to the aggregate's rating, so three 12V supplies give 1500.
                    foreach (var supply in psus)
                    {
                        supply.OutputWatts = 500;
                        supply.Manufacturer = "Meanwell";
                        supply.SerialNumber = "N/A";
                        supply.PartNumber = "N/A";
                        if (supply.PowerSupplyKey.Contains("12"))
                        {
                            psu.OutputWatts += supply.OutputWatts;
                            supply.ModelName = "EPP-500-12";
                        }
                        else if (supply.PowerSupplyKey.Contains("54"))
                        {
                            supply.ModelName = "EPP-500-54";
                        }
                    }

                    // done processing psu's - post process
                    if (active12Supplies == 1)
                    {
                        // With exactly one 12V entry, the aggregate is not listed; its summed
                        // current, power and voltage are copied onto that entry. Single finds
                        // exactly one match here, because psu was never added and only 12V keys
                        // contain "12".
                        var usableSupply = psus.Single(ps => ps.PowerSupplyKey.Contains("12"));
                        usableSupply.Name = "12V Supply";
                        usableSupply.OutputCurrent = psu.OutputCurrent;
                        usableSupply.PowerConsumption = psu.PowerConsumption;
                        usableSupply.OutputVoltage = psu.OutputVoltage;
                    }
                    else
                    {
                        // With two or three 12V supplies, the aggregate joins the list with bay -1
                        // and the summed readings.
                        psus.Add(psu);
                    }


                    // Compares the bus reset counter with the value captured before any eFuse
                    // read. A rise means reads made during this pass may have returned zeros.
                    bool doing12triplereading = (_smbusService.SMBusBridge.ResetCount > cachedResetCount);
                    // Sorting by key gives the same order whichever branches added entries, with
                    // 12V keys ahead of 54V keys.
                    psus.Sort(delegate (PowerSupply x, PowerSupply y)
                    {
                        return string.Compare(x.PowerSupplyKey, y.PowerSupplyKey);
                    });

                    if (doing12triplereading)
                    {
                        // bus reset was detected during supply read. Pog 25 reads assume bus is fixed and pass back 0 for all values
                        _logger.Log(LogLevel.Error, "Bus reset detected during efuse reads of power supply gathering. Returning previous power supply list");
                        // The list just built is discarded and replaced by the previous unit's
                        // supplies. With a null oldUnit, or no previous supplies, the result is
                        // empty.
                        psus.Clear();
                        oldUnit?.PowerSupplies?.Do(ps => psus.Add(ps));
                    }

                    return psus;
                }
                catch (Exception ex)
                {
                    // Any failure not handled by the three IOException handlers returns an empty
                    // list rather than partial data.
                    _logger.Log(LogLevel.Error, ex, "There was an error while getting the unit power supplies: " + ex.Message);
                    return new List<PowerSupply>();
                }
            }

            return new List<PowerSupply>();
        }

        /// <summary>
        /// Passes null as the previous unit to the overload that takes a Unit.
        /// </summary>
        public IList<VmsService> GetVmsServices()
        {
            return GetVmsServices(null);
        }
    }
}
