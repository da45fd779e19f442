/*
 * Web API endpoints under api/snmpDevice list discovered and registered SNMP devices and pass
 * register, unregister and credential-check requests to the SNMP device service. The discovered
 * list merges three sources. LLDP and SSDP discovery supply the devices, registrations supply the
 * owner fields, and SNMP query results supply details such as model, uptime and neighbors.
 * Registration fields are written onto each discovery device object before it is copied into a
 * DTO. Expected outcomes return HTTP 200 with an ApiErrorDto code, where 0 means success, and any
 * other exception is logged at Fatal and turned into a 500 response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;
using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.Core.Services;
using Valrator.Libraries.Model;
using Valrator.Libraries.Monitoring;
using Valrator.Libraries.Monitoring.Services;
using Valrator.Libraries.Switch.Discovery;
using Valrator.Libraries.Switch.Model;
using Valrator.Libraries.Switch.Snmp;
using Valrator.Libraries.WebApi.MonitorApi;

namespace Valrator.Monitor.MonitorApi.Controllers
{
    [RoutePrefix("api/snmpDevice")]
    public class SnmpDeviceController : MonitorApiController
    {
        /// <summary>
        /// All six services are required and kept for the controller's lifetime; the constructor
        /// rejects a null for each one.
        /// </summary>
        private readonly ILldpDiscoveryService _lldpDiscoveryService;
        private readonly ISsdpDiscoveryService _ssdpDiscoveryService;
        private readonly IUnitDataService _unitDataService;
        private readonly IUnitKeyService _unitKeyService;
        private readonly ISnmpDeviceService _snmpDeviceService;
        private readonly ISnmpQueryService _snmpQueryService;

        /// <summary>
        /// The logger, app state service and reload callback go to MonitorApiController, which also
        /// supplies _logger. Every other argument is null-checked here and throws
        /// ArgumentNullException if missing.
        /// </summary>
        public SnmpDeviceController(Logger logger, IAppStateService appStateService, IUnitDataService unitDataService, IUnitKeyService unitKeyService, ILldpDiscoveryService lldpDiscoveryService, ISsdpDiscoveryService ssdpDiscoveryService, ISnmpDeviceService snmpDeviceService, ISnmpQueryService snmpQueryService, Action reload)
            : base(logger, appStateService, reload)
        {
            _lldpDiscoveryService = lldpDiscoveryService ?? throw new ArgumentNullException(nameof(lldpDiscoveryService));
            _ssdpDiscoveryService = ssdpDiscoveryService ?? throw new ArgumentNullException(nameof(ssdpDiscoveryService));
            _unitDataService = unitDataService ?? throw new ArgumentNullException(nameof(unitDataService));
            _unitKeyService = unitKeyService ?? throw new ArgumentNullException(nameof(unitKeyService));
            _snmpDeviceService = snmpDeviceService ?? throw new ArgumentNullException(nameof(snmpDeviceService));
            _snmpQueryService = snmpQueryService ?? throw new ArgumentNullException(nameof(snmpQueryService));
        }

        /// <summary>
        /// GET api/snmpDevice/discovered builds one list. LLDP devices not also seen by SSDP come
        /// first, then the qualifying SSDP devices.
        /// </summary>
        [HttpGet]
        [Route("discovered")]
        [ResponseType(typeof(List<DiscoveredDeviceDto>))]
        public IHttpActionResult GetDiscoveredDevices()
        {
            try
            {
                // Each source is read once per request, so both loops work against the same
                // snapshot.
                var lldpDevices = _lldpDiscoveryService.GetDiscoveredDevices();
                var ssdpDevices = _ssdpDiscoveryService.DiscoveredDevices;
                var snmpDevices = _snmpQueryService.GetQueriedDevices();
                var registeredDevices = _snmpDeviceService.RegisteredSnmpDevices;

                var devices = new List<DiscoveredSnmpDeviceDto>();

                foreach (var device in lldpDevices)
                {
                    // skip devices that were also discovered via SSDP:
                    if (ssdpDevices.Any(s => s.MacAddress != null && s.MacAddress.Equals(device.MacAddress)))
                        continue;

                    // A device is listed only if it has at least one management address, IPv4 or
                    // IPv6, and its operating mode is neither Open nor Unknown.
                    if ((device.ManagementAddress == null && device.ManagementAddressV6 == null) ||
                        device.OperatingMode == OperatingMode.Open ||
                        device.OperatingMode == OperatingMode.Unknown)
                        continue;

                    // Registration records hold the MAC as a string, so the device MAC is
                    // converted with ToString before comparing. A match needs both sides in the
                    // same text format.
                    var registeredDevice = registeredDevices.FirstOrDefault(s => s.MacAddress.Equals(device.MacAddress.ToString()));

                    if (registeredDevice != null && registeredDevice.IPAddress != null)
                    {
                        // The stored IP is parsed and passed to IPUtility.GetLocalIPAddress, whose
                        // result becomes RegisteredToIp. A stored value that is not a valid IP
                        // makes Parse throw, and the outer catch then fails the whole request with
                        // a 500.
                        var address = System.Net.IPAddress.Parse(registeredDevice.IPAddress);
                        var localAddress = IPUtility.GetLocalIPAddress(address);

                        // Only this unit's serial number and machine name are ever written here.
                        // Registration by some other unit cannot appear through this path.
                        device.RegisteredToId = _unitKeyService.SerialNumber;
                        device.RegisteredToIp = localAddress.ToString();
                        device.RegisteredToName = _unitKeyService.MachineName;

                        _logger.Log(LogLevel.Info, $"Updated cached device registration info for SNMP device ({registeredDevice.MacAddress}) to {_unitKeyService.MachineName}");
                    }
                    else
                    {
                        // The fields are reset on the device object itself, so nothing assigned to
                        // it earlier carries into the DTO.
                        device.RegisteredToId = null;
                        device.RegisteredToIp = null;
                        device.RegisteredToName = null;
                    }

                    var item = new DiscoveredSnmpDeviceDto
                    {
                        Name = device.SystemName,
                        IPAddress = device.ManagementAddress?.ToString(),
                        IPV6Address = device.ManagementAddressV6?.ToString(),
                        MacAddress = device.MacAddress?.ToString(),
                        Registered = !device.RegisteredToId.IsNullOrEmpty(),
                        RegisteredTo = !device.RegisteredToId.IsNullOrEmpty() ? $"{device.RegisteredToName} ({device.RegisteredToIp})" : "",
                        RegisteredToMe = device.RegisteredToId == _unitKeyService.SerialNumber,
                        RefreshTimestamp = device.LastRefresh,
                        DiscoveredAt = device.DiscoveredAt
                    };

                    // SNMP query results are matched by MAC. On a match, Location and Model are
                    // overwritten, and the root OID, uptime and neighbor keys as strings are
                    // added. Without a match those properties keep their defaults.
                    var snmpDevice = snmpDevices.FirstOrDefault(s => s.MacAddress.Equals(device.MacAddress));
                    if (snmpDevice != null)
                    {
                        item.Location = snmpDevice.Location;
                        item.Model = snmpDevice.Model;
                        // A null neighbor collection stays null instead of becoming an empty
                        // array.
                        item.Neighbors = snmpDevice.Neighbors?.Select(z => z.Key.ToString()).ToArray();
                        item.RootOid = snmpDevice.RootOid;
                        item.Uptime = snmpDevice.Uptime;
                    }

                    devices.Add(item);
                }

                #region SNMP Devices

                // SSDP devices need both an IPv4 management address and a MAC. Unlike the LLDP
                // loop, there is no IPv6 fallback.
                foreach (var device in ssdpDevices)
                {
                    if (device.ManagementAddress == null || device.MacAddress == null)
                        continue;

                    if (device.OperatingMode == OperatingMode.Open || device.OperatingMode == OperatingMode.Unknown)
                        continue;

                    var registeredDevice = registeredDevices.FirstOrDefault(s => s.MacAddress.Equals(device.MacAddress.ToString()));

                    // As in the LLDP loop, a registration with no stored IP is treated as not
                    // registered here, because the IP cannot be parsed.
                    if (registeredDevice != null && registeredDevice.IPAddress != null)
                    {
                        var address = System.Net.IPAddress.Parse(registeredDevice.IPAddress);
                        var localAddress = IPUtility.GetLocalIPAddress(address);

                        device.RegisteredToId = _unitKeyService.SerialNumber;
                        device.RegisteredToIp = localAddress.ToString();
                        device.RegisteredToName = _unitKeyService.MachineName;

                        _logger.Log(LogLevel.Info, $"Updated cached device registration info for SNMP device ({registeredDevice.MacAddress}) to {_unitKeyService.MachineName}");
                    }
                    else
                    {
                        device.RegisteredToId = null;
                        device.RegisteredToIp = null;
                        device.RegisteredToName = null;
                    }

                    // Name comes from the SSDP friendly name. Location and Model start from the
                    // SSDP data and are replaced below when SNMP query data exists for the same
                    // MAC.
                    var item = new DiscoveredSnmpDeviceDto
                    {
                        Name = device.FriendlyName,
                        IPAddress = device.ManagementAddress?.ToString(),
                        MacAddress = device.MacAddress?.ToString(),
                        Registered = !device.RegisteredToId.IsNullOrEmpty(),
                        RegisteredTo = !device.RegisteredToId.IsNullOrEmpty() ? $"{device.RegisteredToName} ({device.RegisteredToIp})" : "",
                        RegisteredToMe = device.RegisteredToId == _unitKeyService.SerialNumber,
                        RefreshTimestamp = device.LastRefresh,
                        DiscoveredAt = device.DiscoveredAt,
                        Location = device.Location,
                        Model = device.Model
                    };

                    var snmpDevice = snmpDevices.FirstOrDefault(s => s.MacAddress.Equals(device.MacAddress));
                    if (snmpDevice != null)
                    {
                        item.Location = snmpDevice.Location;
                        item.Model = snmpDevice.Model;
                        item.Neighbors = snmpDevice.Neighbors?.Select(z => z.Key.ToString()).ToArray();
                        item.RootOid = snmpDevice.RootOid;
                        item.Uptime = snmpDevice.Uptime;
                    }

                    devices.Add(item);
                }

                #endregion

                // The list is not de-duplicated within either source; only LLDP entries whose MAC
                // appears among SSDP devices are dropped.
                return Ok(devices);
            }
            catch (Exception ex)
            {
                // Any exception in either loop discards the partial list. It is logged at Fatal
                // and returned as a 500 carrying the exception message.
                _logger.Log(LogLevel.Fatal, ex, "Unable to get the discovered Snmp Devices.");
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, "Unable to get the discovered EndpointDefenders: " + ex.Message));
            }
        }

        /// <summary>
        /// GET api/snmpDevice/registered lists the runtime registrations and enriches each one with
        /// tables from the unit's stored SNMP device configuration.
        /// </summary>
        [HttpGet]
        [Route("registered")]
        [ResponseType(typeof(List<RegisteredDeviceDto>))]
        public IHttpActionResult GetRegisteredDevices()
        {
            try
            {
                var registeredDevices = _snmpDeviceService.RegisteredSnmpDevices;
                var deviceRegistrations = _unitDataService.Unit.SnmpDevices;

                var devices = new List<RegisteredDeviceDto>();

                foreach (var sd in registeredDevices)
                {
                    // The join uses string == on MAC addresses, so it is ordinal and
                    // case-sensitive. A registration with no matching config entry is still
                    // returned.
                    var configDevice = deviceRegistrations.FirstOrDefault(m => m.MacAddress == sd.MacAddress);

                    // IsSwitch is always false for entries built here. The runtime registration
                    // supplies the identity fields and RegisteredTimestamp.
                    var item = new RegisteredDeviceDto
                    {
                        Model = sd.Model,
                        MacAddress = sd.MacAddress,
                        IPAddress = sd.IPAddress,
                        Name = sd.Name,
                        Location = sd.Location,
                        IsSwitch = false,
                        RegisteredTimestamp = sd.RegisteredTimestamp
                    };

                    // get the extended properties from the config data:
                    if (configDevice != null)
                    {
                        // Status is sent as the enum's name text. Without a config match, Status
                        // and the three tables stay unset.
                        item.Status = configDevice.Status.ToString();
                        item.MacTable = configDevice.MacTable;
                        item.PortTable = configDevice.PortTable;
                        item.LldpNeighborsTable = configDevice.LldpNeighborsTable;
                    }

                    devices.Add(item);
                }

                return Ok(devices);
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Fatal, ex, "Unable to get the registered Snmp Devices.");
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, "Unable to get the registered EndpointDefenders: " + ex.Message));
            }
        }

        /// <summary>
        /// POST api/snmpDevice/register uses the Register flag to choose between registering and
        /// unregistering the device described by the same DTO.
        /// </summary>
        [HttpPost]
        [Route("register")]
        [ResponseType(typeof(RegisteredDeviceDto))]
        public async Task<IHttpActionResult> RegisterDevice(SnmpRegisterDeviceDto registerDto)
        {
            try
            {
                // At least one identifier is required. If both are empty, code 1 is returned with
                // HTTP 200 and the service is not called.
                if (registerDto.MacAddress.IsNullOrEmpty() && registerDto.IPAddress.IsNullOrEmpty())
                {
                    return ApiError(1, "MISSING", "Either MAC address or IP address must be provided.");
                }

                if (registerDto.Register)
                {
                    await _snmpDeviceService.RegisterSnmpDeviceAsync(registerDto);
                }
                else
                {
                    await _snmpDeviceService.UnregisterSnmpDeviceAsync(registerDto);
                }

                // Code 0 signals success. The service call completed without throwing.
                return ApiError(0);
            }
            catch (Exception ex)
            {
                // The log names the action actually attempted, taken from the Register flag.
                var action = registerDto.Register ? "register" : "unregister";
                _logger.Log(LogLevel.Fatal, ex, $"Unable to {action} the Snmp Device.");
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, "Unable to register the Snmp device: " + ex.Message));
            }
        }

        /// <summary>
        /// PUT api/snmpDevice/verifyCredentials resolves the device's IP address, then asks the
        /// SNMP device service to test the supplied credentials.
        /// </summary>
        [HttpPut]
        [Route("verifyCredentials")]
        [ResponseType(typeof(void))]
        public async Task<IHttpActionResult> VerifyCredentials(SnmpVerifyCredentialsDto verifyCredentialsDto)
        {
            try
            {
                System.Net.IPAddress ipAddress = null;

                // A supplied IP takes precedence and is parsed directly; a malformed value throws
                // into the general catch. Only when the IP is empty is the MAC used.
                if (!verifyCredentialsDto.IPAddress.IsNullOrEmpty())
                {
                    ipAddress = System.Net.IPAddress.Parse(verifyCredentialsDto.IPAddress);
                }
                else
                {
                    var mac = IPUtility.StringToMac(verifyCredentialsDto.MacAddress);
                    // The lookup checks LLDP devices first and falls back to the SSDP cache,
                    // taking the first device whose MAC equals the parsed value.
                    BaseDiscoveredDevice discoveredDevice = _lldpDiscoveryService.GetDiscoveredDevices().FirstOrDefault(d => d.MacAddress.Equals(mac));
                    if (discoveredDevice == null)
                    {
                        // maybe it was discovered via SSDP?
                        discoveredDevice = _ssdpDiscoveryService.GetCachedDevices().FirstOrDefault(d => d.MacAddress.Equals(mac));
                    }

                    if (discoveredDevice == null)
                    {
                        // Code 3 with HTTP 200 means neither discovery source knows the MAC, and
                        // no credential check is attempted.
                        return ApiError(3, "NOT FOUND", "Cannot find device with MAC address: " + verifyCredentialsDto.MacAddress);
                    }

                    // The resolved address is written back into the DTO, so the service always
                    // receives an IP string. If the device has no IPv4 management address, the
                    // interpolation yields an empty string.
                    ipAddress = discoveredDevice.ManagementAddress;
                    verifyCredentialsDto.IPAddress = $"{ipAddress}";
                }

                await _snmpDeviceService.VerifySnmpCredentialsAsync(verifyCredentialsDto);

                return ApiError(0);
            }
            catch (TaskCanceledException)
            {
                // A cancelled or timed-out task is reported as code 4 without logging.
                return ApiError(4, "TIMEOUT", "Timed out while trying to connect to the Snmp device.");
            }
            catch (HttpRequestException ex)
            {
                // This exact inner-exception text is also reported as code 4. Any other HTTP
                // failure is logged and becomes a 500.
                if (ex.InnerException?.Message == "Unable to connect to the remote server")
                {
                    return ApiError(4, "TIMEOUT", "Timed out while trying to connect to the  Snmp device.");
                }
                _logger.Log(LogLevel.Fatal, ex, "Unable to verify the authentication credentials for the  Snmp device.");
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, "Unable to verify the authentication credentials for the  Snmp device: " + ex.Message));
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Fatal, ex, "Unable to verify the authentication credentials for the  Snmp device.");
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, "Unable to verify the authentication credentials for the  Snmp device: " + ex.Message));
            }
        }

        /// <summary>
        /// Wraps a code, message and detail in an ApiErrorDto sent with HTTP 200, so callers tell
        /// outcomes apart by code. This controller uses 0 for success, 1 for missing identifiers, 3
        /// for device not found and 4 for timeout.
        /// </summary>
        private IHttpActionResult ApiError(int errorCode, string message = null, string detail = null)
        {
            return Content(HttpStatusCode.OK, new ApiErrorDto(errorCode, message, detail));
        }
    }
}
