/*
 * Exposes HTTP endpoints under api/endpointDefender for listing, discovering, registering and
 * administering EndpointDefender devices and the unit's switch. The read endpoints merge service
 * state with the unit data model and put the switch, when present, first in the list. Register and
 * network configuration requests are handed to the EndpointDefender service. Credential and
 * password requests first resolve a device address, either the given IP or the management address
 * of the SSDP-discovered device with the given MAC, and then call that device's admin API over
 * HTTPS. Expected outcomes come back as HTTP 200 with a numbered ApiErrorDto where 0 means
 * success; unexpected exceptions are logged and turned into HTTP 500.
 */
using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.Core.Services;
using Valrator.Libraries.Model;
using Valrator.Libraries.Monitoring;
using Valrator.Libraries.Monitoring.Services;
using Valrator.Libraries.Switch.Ssdp;
using Valrator.Libraries.Switch.SwitchApi;
using Valrator.Libraries.WebApi.MonitorApi;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;

namespace Valrator.Monitor.MonitorApi.Controllers
{
	[Authorize]
	[RoutePrefix("api/endpointDefender")]
	public class EndpointDefenderController : MonitorApiController
	{
		/// <summary>
		/// Supplies this unit's serial number, which discovery compares against each device's
		/// RegisteredToId.
		/// </summary>
		private readonly IUnitKeyService _unitKeyService;
		/// <summary>
		/// Holds the Unit model: the optional switch and the list of EndpointDefenders, with their
		/// names, status, licensing and tables.
		/// </summary>
		private readonly IUnitDataService _unitDataService;
		private readonly IEndpointDefenderService _endpointDefenderService;
		/// <summary>
		/// Holds the SSDP-discovered EndpointDefenders, used both for listing and for mapping a MAC
		/// address to a management address.
		/// </summary>
		private readonly ISsdpDiscoveryService _ssdpDiscoveryService;

		public EndpointDefenderController(
			Logger logger, 
			IAppStateService appStateService,
			IUnitKeyService unitKeyService,
			IUnitDataService unitDataService,
			IEndpointDefenderService endpointDefenderService,
			ISsdpDiscoveryService ssdpDiscoveryService,
			Action reload
		) : base(logger, appStateService, reload)
		{
			// All four services are required, and a null throws at construction, so the members
			// use them without further checks.
			this._unitKeyService = unitKeyService ?? throw new ArgumentNullException(nameof(unitKeyService));
			this._unitDataService = unitDataService ?? throw new ArgumentNullException(nameof(unitDataService));
			this._endpointDefenderService = endpointDefenderService ?? throw new ArgumentNullException(nameof(endpointDefenderService));
			this._ssdpDiscoveryService = ssdpDiscoveryService ?? throw new ArgumentNullException(nameof(ssdpDiscoveryService));
		}

		#region Registered Devices

		/// <summary>
		/// Builds one DTO per registration, in the service's order, and enriches it from the unit
		/// data entry with the same MAC. Example: with registrations A and B, only A in unit data,
		/// and a switch present, the result is [switch, A with firmware and status, B with
		/// registration fields only].
		/// </summary>
		[HttpGet]
		[Route("registered")]
		[ResponseType(typeof(List<RegisteredDeviceDto>))]
		public IHttpActionResult GetRegisteredDevices()
		{
			try
			{
				IList<RegisteredEndpointDefender> registeredDevices = this._endpointDefenderService.RegisteredEndpointDefenders;
				List<EndpointDefender> endpointDefenders = this._unitDataService.Unit.EndpointDefenders;
				List<RegisteredDeviceDto> registeredDeviceDtos = new List<RegisteredDeviceDto>();

				foreach (RegisteredEndpointDefender ed in registeredDevices)
				{
					// When nothing matches, the DTO keeps only the registration fields, so
					// FirmwareVersion, Status and the tables stay unset and IsLicensed stays
					// false.
					EndpointDefender endpointDefender = endpointDefenders
						.FirstOrDefault(m => m.MacAddress == ed.MacAddress);

					RegisteredDeviceDto rd = new RegisteredDeviceDto()
					{
						Model = ed.Model,
						Serial = ed.Serial,
						MacAddress = ed.MacAddress,
						IPAddress = ed.IPAddress,
						Name = ed.Name,
						Location = ed.Location,
						IsSwitch = false,
						RegisteredTimestamp = ed.RegisteredTimestamp
					};

					// Unit data wins for Name and Location and overwrites the values just copied
					// from the registration.
					if (endpointDefender != null)
					{
						rd.Name = endpointDefender.Name;
						rd.Location = endpointDefender.Location;
						rd.FirmwareVersion = endpointDefender.Firmware;
						// A null IsLicensed reads as false.
						rd.IsLicensed = endpointDefender.IsLicensed.GetValueOrDefault();
						rd.Status = endpointDefender.Status.ToString();
						rd.CameraDefenseStatus = endpointDefender.CameraDefenseStatus?.Clone();
						rd.MacTable = endpointDefender.MacTable;
						rd.PortTable = endpointDefender.PortTable;
						rd.LldpNeighborsTable = endpointDefender?.LldpNeighborsTable;
					}

					registeredDeviceDtos.Add(rd);
				}

				// The switch is not taken from the registrations, so it is added here at index 0
				// to appear first; it carries no MAC, port or LLDP tables.
				if (this._unitDataService.Unit.Switch != null)
				{
					Libraries.Model.Switch s = this._unitDataService.Unit.Switch;

					registeredDeviceDtos.Insert(0, new RegisteredDeviceDto()
					{
						Model = s.ModelName,
						Serial = s.SerialNumber,
						FirmwareVersion = s.Firmware,
						MacAddress = s.MacAddress,
						IPAddress = s.IPAddress,
						Name = s.Name,
						Location = s.Location,
						IsLicensed = s.IsLicensed.GetValueOrDefault(),
						IsSwitch = true,
						Status = s.Status.ToString(),
						CameraDefenseStatus = s.CameraDefenseStatus?.Clone()
					});
				}

				return Ok(registeredDeviceDtos);
			}
			catch (Exception ex)
			{
				// Any failure, including a null Unit, is logged and rethrown as HTTP 500 with the
				// exception message in the body.
				this._logger.Log(LogLevel.Error, ex, "Unable to get the registered EndpointDefenders.");
				throw new HttpResponseException(this.Request.CreateErrorResponse(HttpStatusCode.InternalServerError,
					"Unable to get the registered EndpointDefenders: " + ex.Message));
			}
		}

		#endregion

		#region Discovered Devices

		/// <summary>
		/// A device counts as registered when its RegisteredToId is non-empty, and RegisteredTo
		/// then reads "RegisteredToName (RegisteredToIp)". A device counts as registered to this
		/// unit when that id equals this unit's serial number.
		/// </summary>
		[HttpGet]
		[Route("discovered")]
		[ResponseType(typeof(List<DiscoveredDeviceDto>))]
		public IHttpActionResult GetDiscoveredDevices()
		{
			try
			{
				IList<SsdpDiscoveredDevice> discoveredDevices = this._ssdpDiscoveryService.DiscoveredEndpointDefenders;
				IList<DiscoveredDeviceDto> discoveredDeviceDtos = new List<DiscoveredDeviceDto>();

				foreach (SsdpDiscoveredDevice device in discoveredDevices)
				{
					discoveredDeviceDtos.Add(new DiscoveredDeviceDto()
					{
						Name = device.FriendlyName,
						Location = device.Location,
						Model = device.Model,
						Serial = device.Serial,
						FirmwareVersion = device.FirmwareVersion,
						IPAddress = device.ManagementAddress.ToString(),
						MacAddress = device.MacAddress.ToString(),
						Registered = !device.RegisteredToId.IsNullOrEmpty(),
						RegisteredTo = !device.RegisteredToId.IsNullOrEmpty()
							? $"{device.RegisteredToName} ({device.RegisteredToIp})"
							: "",
						RegisteredToMe = device.RegisteredToId == this._unitKeyService.SerialNumber
					});
				}

				if (this._unitDataService.Unit.Switch != null)
				{
					Libraries.Model.Switch s = this._unitDataService.Unit.Switch;
					
					discoveredDeviceDtos.Insert(0, new DiscoveredDeviceDto()
					{
						Name = s.Name,
						Location = s.Location,
						Model = s.ModelName,
						Serial = s.SerialNumber,
						FirmwareVersion = s.Firmware,
						IPAddress = s.IPAddress.ToString(),
						MacAddress = s.MacAddress.ToString(),
						Registered = true,
						RegisteredTo = $"{this._unitDataService.Unit.MachineName} ({this.Request.RequestUri.Host})",
						RegisteredToMe = true
					});
				}

				return Ok(discoveredDeviceDtos);
			}
			catch (Exception ex)
			{
				this._logger.Log(LogLevel.Error, ex, "Unable to get the discovered EndpointDefenders.");
				throw new HttpResponseException(this.Request.CreateErrorResponse(HttpStatusCode.InternalServerError,
					"Unable to get the discovered EndpointDefenders: " + ex.Message));
			}
		}

		#endregion

		#region Register

		/// <summary>
		/// Registers or unregisters according to the Register flag. When both MAC and IP are empty,
		/// it returns code 1 without calling the service; success is code 0.
		/// </summary>
		[HttpPost]
		[Route("register")]
		[ResponseType(typeof(RegisteredDeviceDto))]
		public async Task<IHttpActionResult> RegisterDevice(RegisterDeviceDto registerDto)
		{
			try
			{
				if (registerDto.MacAddress.IsNullOrEmpty() && registerDto.IPAddress.IsNullOrEmpty())
				{
					return ApiError(1, "MISSING", "Either MAC address or IP address must be provided.");
				}

				if (registerDto.Register)
				{
					await this._endpointDefenderService.RegisterEndpointDefenderAsync(registerDto);
				}
				else
				{
					await this._endpointDefenderService.UnregisterEndpointDefenderAsync(registerDto);
				}
				
				return ApiError(0);
			}
			catch (Exception ex)
			{
				// The logged and returned message names the action that was attempted, so a failed
				// unregister reads "Unable to unregister the EndpointDefender".
				string action = registerDto.Register ? "register" : "unregister";
				this._logger.Log(LogLevel.Error, ex, $"Unable to {action} the EndpointDefender.");
				throw new HttpResponseException(this.Request.CreateErrorResponse(HttpStatusCode.InternalServerError,
					$"Unable to {action} the EndpointDefender: " + ex.Message));
			}
		}

		#endregion

		#region Network Configuration

		/// <summary>
		/// Returns code 0 on success and code 2 when the service reports false. A
		/// TaskCanceledException, the form an HttpClient timeout takes, becomes code 4; any other
		/// failure becomes HTTP 500.
		/// </summary>
		[HttpPut]
		[Route("networkConfig")]
		[ResponseType(typeof(void))]
		public async Task<IHttpActionResult> NetworkConfig(NetworkConfigurationDto networkConfigDto)
		{
			try
			{
				// The device is the registered EndpointDefender with that MAC, signed in to with the user the
				// registration added; an unknown MAC gives code 2.
				if (!await this._endpointDefenderService.SetNetworkConfigurationAsync(networkConfigDto))
				{
					return ApiError(2, "NOT FOUND", $"Cannot find a registered device with MAC address: {networkConfigDto.MacAddress}");
				}

				return ApiError(0);
			}
			catch (TaskCanceledException)
			{
				return ApiError(4, "TIMEOUT", "Timed out while trying to connect to the EndpointDefender.");
			}
			catch (Exception ex)
			{
				this._logger.Log(LogLevel.Error, ex, "Unable to configure the network settings of the EndpointDefender.");
				throw new HttpResponseException(this.Request.CreateErrorResponse(HttpStatusCode.InternalServerError,
					"Unable to configure the network settings of the EndpointDefender: " + ex.Message));
			}
		}

		#endregion

		#region Verify Credentials

		/// <summary>
		/// Checks a username and password against the device's admin API. The codes are: 0 when the
		/// credentials work and the password has been changed, 1 when the default password is still
		/// set, 2 on 401, 3 when the MAC is not among the discovered devices, and 4 when the device
		/// cannot be reached.
		/// </summary>
		[HttpPut]
		[Route("verifyCredentials")]
		[ResponseType(typeof(void))]
		public async Task<IHttpActionResult> VerifyCredentials(VerifyCredentialsDto verifyCredentialsDto)
		{
			try
			{
				System.Net.IPAddress ipAddress = null;

				// An explicit IP takes precedence over the MAC. IPAddress.Parse throws
				// FormatException on a malformed string, which ends in HTTP 500.
				if (!verifyCredentialsDto.IPAddress.IsNullOrEmpty())
				{
					ipAddress = System.Net.IPAddress.Parse(verifyCredentialsDto.IPAddress);
				}
				else
				{
					System.Net.NetworkInformation.PhysicalAddress macAddress = IPUtility
						.StringToMac(verifyCredentialsDto.MacAddress);

					// Only devices currently in the SSDP list can be found by MAC, so a device
					// missing from discovery gives code 3 even if it is registered.
					SsdpDiscoveredDevice discovered = this._ssdpDiscoveryService
						.DiscoveredEndpointDefenders.FirstOrDefault(d => d.MacAddress.Equals(macAddress));

					if (discovered == null)
					{
						return ApiError(3, "NOT FOUND", $"Cannot find device with MAC address: {verifyCredentialsDto.MacAddress}");
					}

					ipAddress = discovered.ManagementAddress;
				}

				Uri authUri = new Uri(
					$"https://{ipAddress}:{EndpointDefenderService.EndpointDefenderApiPort}/");

				using (AdminApiClient client = new AdminApiClient(
					authUri,
					verifyCredentialsDto.Username,
					verifyCredentialsDto.Password))
				{
					// This bounds the admin call to 5 seconds. When it elapses, HttpClient throws
					// TaskCanceledException, which the first catch maps to code 4.
					client.HttpClient.Timeout = TimeSpan.FromSeconds(5);

					HttpResponseMessage response = await client.GetAdminAsync();

					// The 401 check runs before EnsureSuccessStatusCode, so bad credentials give
					// code 2 instead of an HttpRequestException and HTTP 500.
					if (response.StatusCode == HttpStatusCode.Unauthorized)
					{
						return ApiError(2, "FAILED", "The EndpointDefender credentials are invalid.");
					}

					response.EnsureSuccessStatusCode();

					Libraries.Switch.Model.Admin admin = await response.Content.ReadAsAsync<Libraries.Switch.Model.Admin>();

					if (admin.System.DefaultPassword)
					{
						return ApiError(1, "DEFAULT", "The account is still using the default password.");
					}

					return ApiError(0);
				}
			}
			catch (TaskCanceledException)
			{
				return ApiError(4, "TIMEOUT", "Timed out while trying to connect to the EndpointDefender.");
			}
			catch (HttpRequestException hre)
			{
				// A refused or unreachable connection is recognised by this exact inner message
				// and reported like a timeout. Any other HttpRequestException, such as a
				// non-success status raised by EnsureSuccessStatusCode, becomes HTTP 500.
				if (hre.InnerException?.Message == "Unable to connect to the remote server")
				{
					return ApiError(4, "TIMEOUT", "Timed out while trying to connect to the EndpointDefender.");
				}

				this._logger.Log(LogLevel.Error, hre, "Unable to verify the authentication credentials for the EndpointDefender.");
				throw new HttpResponseException(this.Request.CreateErrorResponse(
					HttpStatusCode.InternalServerError,
					$"Unable to verify the authentication credentials for the EndpointDefender: {hre.Message}"));
			}
			catch (Exception ex)
			{
				this._logger.Log(LogLevel.Error, ex, "Unable to verify the authentication credentials for the EndpointDefender.");
				throw new HttpResponseException(this.Request.CreateErrorResponse(HttpStatusCode.InternalServerError,
					"Unable to verify the authentication credentials for the EndpointDefender: " + ex.Message));
			}
		}

		#endregion

		#region Change Password

		/// <summary>
		/// Resolves the device the same way as VerifyCredentials, then authenticates with the old
		/// password and sends the change in one request. The codes are 0 on success, 1 on 401, and
		/// 2 when the MAC is not discovered. Timeouts and connection failures have no catch of
		/// their own here and end in HTTP 500.
		/// </summary>
		[HttpPut]
		[Route("changePassword")]
		[ResponseType(typeof(void))]
		public async Task<IHttpActionResult> ChangePassword(ChangePasswordDto changePasswordDto)
		{
			try
			{
				System.Net.IPAddress ipAddress = null;

				if (!changePasswordDto.IPAddress.IsNullOrEmpty())
				{
					ipAddress = System.Net.IPAddress.Parse(changePasswordDto.IPAddress);
				}
				else
				{
					System.Net.NetworkInformation.PhysicalAddress macAddress = IPUtility
						.StringToMac(changePasswordDto.MacAddress);

					SsdpDiscoveredDevice discovered = this._ssdpDiscoveryService
						.DiscoveredEndpointDefenders.FirstOrDefault(d => d.MacAddress.Equals(macAddress));

					if (discovered == null)
					{
						return ApiError(2, "NOT FOUND", $"Cannot find device with MAC address: {changePasswordDto.MacAddress}");
					}

					ipAddress = discovered.ManagementAddress;
				}

				Uri authUri = new Uri(
					$"https://{ipAddress}:{EndpointDefenderService.EndpointDefenderApiPort}/");

				using (AdminApiClient client = new AdminApiClient(
					authUri,
					changePasswordDto.Username,
					changePasswordDto.OldPassword))
				{
					// The body repeats the username and old password next to the new one, in
					// addition to the credentials the client was built with.
					ChangeSwitchPasswordDto changeSwitchPasswordDto = new ChangeSwitchPasswordDto()
					{
						Username = changePasswordDto.Username,
						Password = changePasswordDto.OldPassword,
						NewPassword = changePasswordDto.NewPassword
					};

					HttpResponseMessage response = await client.ChangePasswordAsync(changeSwitchPasswordDto);

					if (response.StatusCode == HttpStatusCode.Unauthorized)
					{
						return ApiError(1, "FAILED", "The EndpointDefender credentials are invalid.");
					}

					response.EnsureSuccessStatusCode();

					return ApiError(0);
				}
			}
			catch (Exception ex)
			{
				this._logger.Log(LogLevel.Error, ex, "Unable to change the password for the admin account on the EndpointDefender.");
				throw new HttpResponseException(this.Request.CreateErrorResponse(HttpStatusCode.InternalServerError,
					"Unable to change the password for the admin account on the EndpointDefender: " + ex.Message));
			}
		}

		#endregion

		#region Helper Methods

		/// <summary>
		/// Wraps an outcome code, with optional message and detail, in an HTTP 200 response, so
		/// callers tell success from failure by the code rather than by the status.
		/// </summary>
		private IHttpActionResult ApiError(int errorCode, string message = null, string detail = null)
		{
			return Content(HttpStatusCode.OK, new ApiErrorDto(errorCode, message, detail));
		}

		#endregion
	}
}
