using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.Model;
using Valrator.Libraries.Monitoring.Switch;
using Valrator.Libraries.Switch.Model;
using Valrator.Libraries.Switch.SwitchApi;
using Valrator.Libraries.WebApi.MonitorApi;

namespace Valrator.Libraries.Monitoring.Services
{
    /// <summary>
    /// Keeps the EndpointDefenders registered to this unit in EndpointDefenders.json and reads each
    /// one's switch API at https://{ip}:8443/ as user "rma", whose password is the SHA-256 of this
    /// unit's serial number; registering puts that user and this unit's registration on the device.
    /// </summary>
    public class EndpointDefenderService : UnitPipelineServiceModelBase, IEndpointDefenderService
    {
        public const int EndpointDefenderApiPort = 8443;
        private const string ApplianceUsername = "rma";

        private readonly IUnitKeyService _unitKeyService;
        private readonly ISettingsService _settingsService;
        private readonly ISsdpDiscoveryService _ssdpDiscoveryService;

        private IList<RegisteredEndpointDefender> _registeredEndpointDefenders;
        private bool _reloadRequested;

        public EndpointDefenderService(Logger logger, IUnitKeyService unitKeyService, ISettingsService settingsService, ISsdpDiscoveryService ssdpDiscoveryService)
            : base(logger)
        {
            _unitKeyService = unitKeyService ?? throw new ArgumentNullException(nameof(unitKeyService));
            _settingsService = settingsService ?? throw new ArgumentNullException(nameof(settingsService));
            _ssdpDiscoveryService = ssdpDiscoveryService ?? throw new ArgumentNullException(nameof(ssdpDiscoveryService));

            _registeredEndpointDefenders = LoadRegisteredEndpointDefendersFromFile() ?? new List<RegisteredEndpointDefender>();
        }

        public IList<RegisteredEndpointDefender> RegisteredEndpointDefenders
        {
            get { return _registeredEndpointDefenders; }
            private set { SetProperty(ref _registeredEndpointDefenders, value, nameof(RegisteredEndpointDefenders)); }
        }

        public bool ReloadRequested
        {
            get { return _reloadRequested; }
            private set { SetProperty(ref _reloadRequested, value, nameof(ReloadRequested)); }
        }

        /// <summary>
        /// Follows address changes that SSDP discovery reports for the registered devices.
        /// </summary>
        public override async Task<UnitPipelineData> ProcessPipelineStepAsync(UnitPipelineData unitPipelineData, CancellationToken cancelToken = default)
        {
            _logger.Log(LogLevel.Info, $"{nameof(ProcessPipelineStepAsync)}: {unitPipelineData}");
            ReloadRequested = false;

            return await RunPipelineStepAsync((upd, ct) =>
            {
                var changed = false;
                var discovered = _ssdpDiscoveryService.GetCachedDevices();
                foreach (var ed in _registeredEndpointDefenders)
                {
                    ct.ThrowIfCancellationRequested();
                    var sed = discovered.FirstOrDefault(d => d.MacAddress != null && d.ManagementAddress != null && d.MacAddress.ToString() == IPUtility.CleanMac(ed.MacAddress)?.ToUpper());
                    if (sed != null && ed.IPAddress != $"{sed.ManagementAddress}")
                    {
                        _logger.Log(LogLevel.Info, $"Updated EndpointDefender {ed.Model} ({ed.MacAddress}) IP address: {ed.IPAddress} -> {sed.ManagementAddress}");
                        ed.IPAddress = $"{sed.ManagementAddress}";
                        changed = true;
                    }
                }
                if (changed)
                {
                    SaveRegisteredEndpointDefendersFile(_registeredEndpointDefenders);
                }
                return Task.FromResult(upd);
            }, unitPipelineData, cancelToken).ConfigureAwait(false);
        }

        public void SetRegisteredEndpointDefenders(IList<RegisteredEndpointDefender> registeredEndpointDefenders)
        {
            _logger.Log(LogLevel.Debug, $"{nameof(SetRegisteredEndpointDefenders)}: {registeredEndpointDefenders}");
            SaveRegisteredEndpointDefendersFile(registeredEndpointDefenders);
            RegisteredEndpointDefenders = registeredEndpointDefenders?.ToList();
        }

        /// <summary>
        /// Signs in with the credentials given, adds the appliance user and registers this unit on
        /// the device, then keeps it in the registered list. Without an IP the address SSDP found
        /// for the MAC is used.
        /// </summary>
        public async Task RegisterEndpointDefenderAsync(RegisterDeviceDto registerDto, CancellationToken cancelToken = default)
        {
            if (registerDto == null)
            {
                throw new ArgumentNullException(nameof(registerDto));
            }
            var ipAddress = GetIPAddress(registerDto);

            Overview overview;
            Admin admin;
            using (var client = new SwitchClient(GetApiUri(ipAddress), registerDto.Username, registerDto.Password))
            {
                overview = await client.GetOverviewAsync(cancelToken);
                admin = await client.GetAdminAsync(cancelToken);
                await client.AddUserAsync(new AddUserDto { Username = ApplianceUsername, Password = GetAppliancePassword() }, cancelToken);
                await client.RegisterAsync(new RegisterDto
                {
                    Id = _unitKeyService.SerialNumber,
                    MachineName = Environment.MachineName,
                    IPAddress = IPUtility.GetLocalIPAddress(IPAddress.Parse(ipAddress))?.ToString(),
                    SerialNumber = _unitKeyService.SerialNumber
                }, cancelToken);
            }

            var registered = new RegisteredEndpointDefender
            {
                Name = admin?.Settings?.Name,
                Location = admin?.Settings?.Location,
                Model = overview.System.Model,
                Serial = overview.System.Serial,
                MacAddress = IPUtility.CleanMac(overview.System.Mac)?.ToUpper(),
                IPAddress = ipAddress,
                RegisteredTimestamp = DateTime.UtcNow
            };
            var updated = _registeredEndpointDefenders.Where(ed => ed.MacAddress != registered.MacAddress).ToList();
            updated.Add(registered);
            SetRegisteredEndpointDefenders(updated);
            ReloadRequested = true;

            _logger.Log(LogLevel.Info, $"Registered EndpointDefender with Valrator Monitor: {registered.Model} - {ipAddress} - {registered.MacAddress}");
        }

        /// <summary>
        /// Removes this unit's registration and the appliance user from the device, then drops it
        /// from the registered list; an unreachable device is dropped all the same.
        /// </summary>
        public async Task UnregisterEndpointDefenderAsync(RegisterDeviceDto registerDto, CancellationToken cancelToken = default)
        {
            if (registerDto == null)
            {
                throw new ArgumentNullException(nameof(registerDto));
            }
            var mac = IPUtility.CleanMac(registerDto.MacAddress)?.ToUpper();
            var registered = _registeredEndpointDefenders.FirstOrDefault(ed => (!mac.IsNullOrEmpty() && ed.MacAddress == mac) || (mac.IsNullOrEmpty() && ed.IPAddress == registerDto.IPAddress));
            if (registered == null)
            {
                throw new ArgumentException("The EndpointDefender is not registered.");
            }

            try
            {
                using (var client = new SwitchClient(GetApiUri(registered.IPAddress), ApplianceUsername, GetAppliancePassword()))
                {
                    await client.UnregisterAsync(new RegisterDto { Id = _unitKeyService.SerialNumber }, cancelToken);
                    await client.DeleteUserAsync(new DeleteUserDto { Username = ApplianceUsername }, cancelToken);
                }
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Warning, ex, $"Unable to remove the registration from EndpointDefender {registered.IPAddress} - {registered.MacAddress}.");
            }

            SetRegisteredEndpointDefenders(_registeredEndpointDefenders.Where(ed => ed != registered).ToList());
            ReloadRequested = true;

            _logger.Log(LogLevel.Info, $"Unregistered EndpointDefender from Valrator Monitor: {registered.IPAddress} - {registered.MacAddress}");
        }

        /// <summary>
        /// Reads every registered device; one that does not answer keeps its last known entry (or
        /// one built from its registration) marked Attention.
        /// </summary>
        public async Task<IList<EndpointDefender>> GetEndpointDefendersAsync(Unit oldUnit, string serialNumber, CancellationToken cancelToken = default)
        {
            var endpointDefenders = new List<EndpointDefender>();
            var password = HashEngine.HashSha256(serialNumber);
            foreach (var registered in _registeredEndpointDefenders.ToList())
            {
                try
                {
                    using (var client = new SwitchClient(GetApiUri(registered.IPAddress), ApplianceUsername, password))
                    {
                        var overview = await client.GetOverviewAsync(cancelToken);
                        var admin = await client.GetAdminAsync(cancelToken);
                        var network = await client.GetNetworkAsync(cancelToken);
                        var cameraDefense = await client.GetCameraDefenseAsync(cancelToken);
                        var macTable = await client.GetMacTableAsync(cancelToken);
                        var lldpNeighbors = await client.GetLldpNeighborsAsync(cancelToken);

                        var ed = new EndpointDefender
                        {
                            Name = !(admin?.Settings?.Name).IsNullOrEmpty() ? admin.Settings.Name : $"{overview.System.Ports} Port EndpointDefender",
                            Status = EndpointDefenderStatus.Unknown,
                            ModelName = overview.System.Model,
                            SerialNumber = overview.System.Serial,
                            Firmware = overview.System.Firmware,
                            Ports = overview.System.Ports,
                            MacAddress = IPUtility.CleanMac(overview.System.Mac)?.ToUpper() ?? "",
                            IPAddress = registered.IPAddress,
                            SubnetMask = network?.Configuration?.Subnet,
                            Location = admin?.Settings?.Location,
                            MaximumPoEPower = overview.System.PoE,
                            FirmwareLicenseFeatures = admin?.License?.Features != null ? string.Join(",", admin.License.Features) : null,
                            CameraDefenseStatus = GetCameraDefenseStatus(cameraDefense),
                            PortTable = overview.Ports?.Select(p => p.ToBridgePortEntry("Port", p.Number)).ToArray(),
                            MacTable = macTable?.MacTable?.Where(m => !m.Ports.Contains("-") && !m.Ports.Contains(",")).Select(m => new BridgeMacTableEntry
                            {
                                VlanId = m.VlanId,
                                FdbAddress = m.Mac,
                                IfIndex = int.Parse(m.Ports),
                                FdbStatus = m.Type == "Dynamic" ? 3 : 1
                            }).ToArray(),
                            LldpNeighborsTable = lldpNeighbors?.LldpNeighbors?.ToArray()
                        };
                        var status = ed.CameraDefenseStatus;
                        ed.CameraDefenseEnabled = status.DeviceBinding.Enabled || status.Firewall.Enabled || status.Whitelist.Enabled || status.PasswordProtection.Enabled;
                        endpointDefenders.Add(ed);
                    }
                }
                catch (Exception ex)
                {
                    _logger.Log(LogLevel.Error, ex, $"Error communicating with the EndpointDefender ({registered.IPAddress} - {registered.MacAddress}).");
                    var old = oldUnit?.EndpointDefenders?.FirstOrDefault(e => e.MacAddress == registered.MacAddress);
                    var ed = old != null ? JObject.FromObject(old).ToObject<EndpointDefender>() : new EndpointDefender
                    {
                        Name = registered.Name ?? $"{registered.Model} ({registered.MacAddress})",
                        ModelName = registered.Model,
                        SerialNumber = registered.Serial,
                        MacAddress = registered.MacAddress,
                        IPAddress = registered.IPAddress,
                        Location = registered.Location,
                        Firmware = "",
                        CameraDefenseStatus = new CameraDefenseStatus()
                    };
                    ed.Status = EndpointDefenderStatus.Attention;
                    endpointDefenders.Add(ed);
                }
            }
            return endpointDefenders;
        }

        /// <summary>
        /// Maps the switch's camera-defense rules onto the model. Switches below firmware 1.5 have
        /// no camera defense and give null: that maps to a status with every rule off.
        /// </summary>
        public CameraDefenseStatus GetCameraDefenseStatus(CameraDefense cd)
        {
            var status = new CameraDefenseStatus();
            var rules = cd?.Rules;
            if (rules == null)
            {
                return status;
            }
            status.DeviceBinding = GetCameraDefenseRuleStatus(rules.DeviceBinding);
            status.DeviceGroups = GetCameraDefenseRuleStatus(rules.DeviceGroups);
            status.Firewall = GetCameraDefenseRuleStatus(rules.Firewall);
            status.Whitelist = GetCameraDefenseRuleStatus(rules.Whitelist);
            status.PasswordProtection = GetCameraDefenseRuleStatus(rules.PasswordProtection);
            return status;
        }

        private static CameraDefenseRuleStatus GetCameraDefenseRuleStatus(CameraDefenseRule rule)
        {
            return new CameraDefenseRuleStatus { Enabled = rule?.Enabled ?? false, Warning = rule?.Warning ?? false, Alerts = rule?.HasAlerts ?? false };
        }

        private string GetIPAddress(RegisterDeviceDto registerDto)
        {
            if (!registerDto.IPAddress.IsNullOrEmpty())
            {
                return registerDto.IPAddress;
            }
            var mac = IPUtility.CleanMac(registerDto.MacAddress)?.ToUpper();
            var discovered = mac.IsNullOrEmpty() ? null : _ssdpDiscoveryService.GetCachedDevices().FirstOrDefault(d => d.MacAddress != null && d.ManagementAddress != null && d.MacAddress.ToString() == mac);
            if (discovered == null)
            {
                throw new ArgumentException("Either the IP address or the MAC address of a discovered EndpointDefender must be provided.");
            }
            return discovered.ManagementAddress.ToString();
        }

        /// <summary>
        /// Signs in to the registered device with the appliance user, sets its static configuration and keeps its new
        /// address in the registered list.
        /// </summary>
        public async Task<bool> SetNetworkConfigurationAsync(NetworkConfigurationDto networkConfigDto, CancellationToken cancelToken = default)
        {
            var mac = IPUtility.CleanMac(networkConfigDto.MacAddress)?.ToUpper();
            var registered = _registeredEndpointDefenders.FirstOrDefault(ed => ed.MacAddress == mac);
            if (registered == null)
            {
                return false;
            }

            using (var client = new SwitchClient(GetApiUri(registered.IPAddress), ApplianceUsername, GetAppliancePassword()))
            {
                await client.SetNetworkAsync(new Configuration
                {
                    Type = "static",
                    IP = networkConfigDto.IPAddress,
                    Subnet = networkConfigDto.SubnetMask,
                    Gateway = networkConfigDto.Gateway,
                    Dns1 = networkConfigDto.Dns1,
                    Dns2 = networkConfigDto.Dns2
                }, cancelToken);
            }

            registered.IPAddress = networkConfigDto.IPAddress;
            SetRegisteredEndpointDefenders(_registeredEndpointDefenders);
            _logger.Log(LogLevel.Info, $"Configured the network of EndpointDefender {registered.MacAddress}: {registered.IPAddress}");
            return true;
        }

        private static Uri GetApiUri(string ipAddress)
        {
            return new Uri($"https://{ipAddress}:{EndpointDefenderApiPort}/");
        }

        private string GetAppliancePassword()
        {
            return HashEngine.HashSha256(_unitKeyService.SerialNumber);
        }

        private IList<RegisteredEndpointDefender> LoadRegisteredEndpointDefendersFromFile()
        {
            try
            {
                return _settingsService.Load<IList<RegisteredEndpointDefender>>(SettingsService.EndpointDefendersFile);
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Warning, ex, $"Unable to load the registered EndpointDefenders from file: {ex.Message}");
                return null;
            }
        }

        private void SaveRegisteredEndpointDefendersFile(IList<RegisteredEndpointDefender> registeredEndpointDefenders)
        {
            try
            {
                // An empty list is saved as null, like the SNMP device list.
                _settingsService.Save<IList<RegisteredEndpointDefender>>(registeredEndpointDefenders != null && registeredEndpointDefenders.Any() ? registeredEndpointDefenders : null, SettingsService.EndpointDefendersFile);
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Warning, ex, $"Unable to save the registered EndpointDefenders to file: {ex.Message}");
            }
        }
    }
}
