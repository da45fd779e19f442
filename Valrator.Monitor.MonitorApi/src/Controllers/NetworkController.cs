/*
 * Serves an authorized HTTP API under api/network that reads adapter settings from the device
 * service and changes IPv4 addressing on a Windows adapter by running generated PowerShell. GET
 * turns each NIC's comma-separated address fields into a NetworkConfiguration and blanks IPv6 DNS
 * entries. PUT validates the body, returns 204 at once, and on a background task applies either a
 * static or a DHCP script before calling the reload action. The static path re-reads the current
 * settings so that IPv6 DNS values hidden by GET are carried back into the request.
 */
using Valrator.Libraries.Core.Services;
using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.Model;
using Valrator.Libraries.Monitoring.Services;
using Valrator.Libraries.Powershell;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;


namespace Valrator.Monitor.MonitorApi.Controllers
{

    [Authorize]
    [RoutePrefix("api/network")]
    public class NetworkController : MonitorApiController
	{
		/// <summary>
		/// Supplies the NIC list for both reading and the pre-write lookup; the constructor rejects
		/// null.
		/// </summary>
		private readonly IDeviceService _deviceService;

		public NetworkController(Logger logger, IAppStateService appStateService, IDeviceService deviceService, Action reload) : base(logger, appStateService, reload)
		{
			_deviceService = deviceService ?? throw new ArgumentNullException(nameof(deviceService));
		}

		/// <summary>
		/// Gets all the network configurations.
		/// </summary>
		/// <returns>A list of NetworkConfiguration.</returns>
		[HttpGet]
        [Route("")]
        [ResponseType(typeof(List<NetworkConfiguration>))]
        public async Task<IHttpActionResult> GetNetworkSettings()
		{
			try
			{
				// Any exception from here on, including from the readiness check, is logged and
				// becomes a 500 with a fixed message.
				await EnsureMonitorAgentIsReadyAsync();

				IList<NetworkConfiguration> networkConfigurations = GetNetworkConfigurations();

				foreach (NetworkConfiguration networkConfiguration in networkConfigurations)
				{
					// IPv6 DNS servers are replaced with an empty string so callers see only IPv4
					// values, e.g. DNS1 "fe80::1" becomes "". Values that don't parse, including
					// null, are left as they are.
					if (IPAddress.TryParse(networkConfiguration.DNS1, out IPAddress dns1) && dns1.AddressFamily == AddressFamily.InterNetworkV6)
					{
						networkConfiguration.DNS1 = string.Empty;
					}

					if (IPAddress.TryParse(networkConfiguration.DNS2, out IPAddress dns2) && dns2.AddressFamily == AddressFamily.InterNetworkV6)
					{
						networkConfiguration.DNS2 = string.Empty;
					}
				}

				return Ok(networkConfigurations);
			}
			catch (Exception e)
			{
				_logger.Log(LogLevel.Critical, e, "Unable to get the network configurations.");
				throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, "Unable to get the network configurations."));
			}
		}

		/// <summary>
		/// Sets the network settings.
		/// </summary>
		/// <param name="networkConfiguration">The network configuration.</param>
		/// <returns>The response.</returns>
		[HttpPut]
		[Route("")]
		[ResponseType(typeof(void))]
		public async Task<IHttpActionResult> SetNetworkSettings(NetworkConfiguration networkConfiguration)
		{
			// An invalid body returns 400 before the agent check or any logging.
			if (!ModelState.IsValid)
			{
				return BadRequest(ModelState);
			}

			try
			{
				await EnsureMonitorAgentIsReadyAsync();

				_logger.Log(LogLevel.Information, $"Setting network configuration: {networkConfiguration.AdapterName} :: {networkConfiguration.IPType} :: IP: {networkConfiguration.IPAddress}");

				// The task is not awaited, so the 204 below is returned before the change is
				// applied and errors inside are only logged. The 200 ms delay means the adapter is
				// normally not touched until after the response has gone out.
				Task.Run(async () =>
				{
					try
					{
						await Task.Delay(TimeSpan.FromMilliseconds(200));
						SetNetworkConfiguration(networkConfiguration);
					}
					catch (Exception ex)
					{
						_logger.Log(LogLevel.Critical, ex, $"Unable to set the network configuration: {networkConfiguration.AdapterName} :: {networkConfiguration.IPType} :: IP: {networkConfiguration.IPAddress}");
					}

					// Delay
					await Task.Delay(TimeSpan.FromMilliseconds(1000));
					// Runs 1 s after the attempt, whether or not it succeeded, because it sits
					// outside the try; an exception thrown here is not caught.
					_reload();
				});

				// Return response immediately
				return StatusCode(HttpStatusCode.NoContent);
			}
			catch (Exception e)
			{
				// Only failures before the task is queued land here, such as the readiness check
				// throwing.
				_logger.Log(LogLevel.Critical, e, $"Unable to set the network configuration: {networkConfiguration.AdapterName} :: {networkConfiguration.IPType} :: IP: {networkConfiguration.IPAddress}");
				
				throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, "Unable to set the network configuration."));
			}
		}

		private IList<NetworkConfiguration> GetNetworkConfigurations()
		{
			List<NetworkConfiguration> results = _deviceService.GetAllNics()
				.Select(nic =>
				{
					var ips = nic.IPAddress?.Split(',')
						.Zip(nic.SubnetMask?.Split(',') ?? new string[nic.IPAddress.Split(',').Length], (ip, sub) => new { IP = ip, Subnet = sub });

					// The first pair whose IP does not start with "192.0.2." supplies both address
					// and mask, so they stay matched. Gateway is the first listed entry, DNS1 and
					// DNS2 the first two DnsServer entries, and a null type becomes the enum
					// default.
					var result = new NetworkConfiguration
					{
						Name = nic.Name,
						Enabled = nic.Connected,
						AdapterName = nic.AdapterName,
						IPType = nic.NetworkConfigurationType.GetValueOrDefault(),
						IPAddress = ips?.Where(o => !o.IP.StartsWith("192.0.2."))?.FirstOrDefault()?.IP,
						SubnetMask = ips?.Where(o => !o.IP.StartsWith("192.0.2."))?.FirstOrDefault()?.Subnet,
						Gateway = nic.Gateway?.Split(',')?.FirstOrDefault(),
						DNS1 = nic.DnsServer?.Split(',')?.FirstOrDefault(),
						DNS2 = nic.DnsServer?.Split(',')?.Skip(1)?.FirstOrDefault(),
					};

					return result;
				})
				.ToList();

			return results;
		}

		/// <summary>
		/// Any IPType other than Static takes the DHCP branch.
		/// </summary>
		private void SetNetworkConfiguration(NetworkConfiguration networkConfiguration)
		{
			_logger.Log(LogLevel.Warning, $"Setting network configuration for '{networkConfiguration.AdapterName}' :: {networkConfiguration.IPType} :: IP: {networkConfiguration.IPAddress}");

			if (networkConfiguration.IPType == NetworkConfigurationType.Static)
			{
				// get current network configuration to preserve IPv6 addresses if not set in the request
				var current = GetNetworkConfigurations()
					.FirstOrDefault(n => n.AdapterName == networkConfiguration.AdapterName);

				// An IPv6 DNS value is restored only when the adapter is already static and the
				// request left that slot empty. This undoes the blanking done by GET: a current
				// DNS2 of "fe80::1" and a request DNS2 of "" keep "fe80::1".
				if (current != null && current.IPType == NetworkConfigurationType.Static)
				{
					if (String.IsNullOrEmpty(networkConfiguration.DNS1) && 
						  IPAddress.TryParse(current.DNS1, out IPAddress currentDns1) &&
						  currentDns1.AddressFamily == AddressFamily.InterNetworkV6)
					{
						networkConfiguration.DNS1 = current.DNS1;
					}

					if (String.IsNullOrEmpty(networkConfiguration.DNS2) &&
						IPAddress.TryParse(current.DNS2, out IPAddress currentDns2) &&
						currentDns2.AddressFamily == AddressFamily.InterNetworkV6)
					{
						networkConfiguration.DNS2 = current.DNS2;
					}
				}

				string script = GetStaticIPScript(networkConfiguration);
				// A null Result counts as success, since the error check falls back to false.
				var result = PSUtility.Invoke(script);

				if (result.Result?.Error ?? false)
				{
					_logger.Log(LogLevel.Error, "Powershell error setting static IP for '" + networkConfiguration.AdapterName + "' :: " + result.Result.ConcatExceptionMessages());
				}
				else
				{
					_logger.Log(LogLevel.Warning, "Finished setting static IP for '" + networkConfiguration.AdapterName + "' :: " + $"IP/Subnet: {networkConfiguration.IPAddress} / {networkConfiguration.SubnetMask} - Gateway: {networkConfiguration.Gateway} - DNS: {string.Join(", ", networkConfiguration.DNS1, networkConfiguration.DNS2).Trim().TrimEnd(',')}");
				}
			}
			else
			{
				string script = GetDhcpScript(networkConfiguration);
				var result = PSUtility.Invoke(script);

				if (result.Result?.Error ?? false)
				{
					_logger.Log(LogLevel.Error, "Powershell error setting DHCP for '" + networkConfiguration.AdapterName + "'. :: " + result.Result.ConcatExceptionMessages());
				}
				else
				{
					_logger.Log(LogLevel.Warning, "Finished setting DHCP for '" + networkConfiguration.AdapterName + "'");
				}
			}
		}

		/// <summary>
		/// PowerShell treats the straight and typographic single quotes as delimiters of a
		/// single-quoted string, and a doubled one as a literal, so each is doubled. Null stays
		/// null and interpolates as empty.
		/// </summary>
		private static string EscapeScriptValue(string value)
		{
			return value?.Replace("'", "''")
				.Replace("\u2018", "\u2018\u2018")
				.Replace("\u2019", "\u2019\u2019")
				.Replace("\u201A", "\u201A\u201A")
				.Replace("\u201B", "\u201B\u201B");
		}

		private string GetStaticIPScript(NetworkConfiguration networkConfiguration)
		{
			// IPAddress.Parse throws on a null or malformed mask, which the background task only
			// logs. The mask's converted value is inserted unquoted. DNS entries are added only
			// when non-empty, because an empty string is false in a PowerShell if.
			string script = $@"
$description = '{EscapeScriptValue(networkConfiguration.AdapterName)}'
$ip = '{EscapeScriptValue(networkConfiguration.IPAddress)}'
$cidr = {IPUtility.SubnetToCidr(IPAddress.Parse(networkConfiguration.SubnetMask))}
$gateway = '{EscapeScriptValue(networkConfiguration.Gateway)}'
$dns = @()
if ('{EscapeScriptValue(networkConfiguration.DNS1)}') {{ $dns += '{EscapeScriptValue(networkConfiguration.DNS1)}' }}
if ('{EscapeScriptValue(networkConfiguration.DNS2)}') {{ $dns += '{EscapeScriptValue(networkConfiguration.DNS2)}' }}";

			// The adapter is matched by InterfaceDescription equal to AdapterName, and only the
			// first match is used; with no match the script does nothing and reports no error.
			// Existing IPv4 addresses and routes are removed before the new address is added, and
			// an empty DNS list resets to automatic servers.
			script += @"

$adapters = (Get-NetAdapter | ? {$_.InterfaceDescription -eq $description})
if ($adapters) {
	$adapter = $adapters[0]
	
	# remove IP addresses and gateways
	if (($adapter | Get-NetIPConfiguration).IPv4Address.IPAddress) {
		$adapter | Remove-NetIPAddress -AddressFamily IPv4 -Confirm:$false
	}
	if (($adapter | Get-NetIPConfiguration).IPv4DefaultGateway) {
		$adapter | Remove-NetRoute -AddressFamily IPv4 -Confirm:$false
	}
	
	# add IP address and gateway (if defined)
	if ($gateway) {
		$adapter | New-NetIPAddress -AddressFamily IPv4 -IPAddress $ip -PrefixLength $cidr -DefaultGateway $gateway
	} else {
		$adapter | New-NetIPAddress -AddressFamily IPv4 -IPAddress $ip -PrefixLength $cidr
	}
	
	# set DNS servers
	if ($dns) {
		$adapter | Set-DnsClientServerAddress -ServerAddresses $dns
	} else {
		$adapter | Set-DnsClientServerAddress -ResetServerAddresses
	}
}";

			return script;
		}

		private string GetDhcpScript(NetworkConfiguration networkConfiguration)
		{
			// Acts only when IPv4 DHCP is currently disabled, so an adapter already on DHCP keeps
			// any manual DNS servers. Otherwise it removes the interface's routes, enables DHCP
			// and resets DNS.
			string script = @"
$description = '" + EscapeScriptValue(networkConfiguration.AdapterName) + @"'

$adapters = (Get-NetAdapter | ? {$_.InterfaceDescription -eq $description})
if ($adapters) {
	$adapter = $adapters[0]
	$interface = $adapter | Get-NetIPInterface -AddressFamily IPv4
	
	if ($interface.Dhcp -eq 'Disabled') {
		# remove existing gateway
		if (($interface | Get-NetIPConfiguration).IPv4DefaultGateway) {
			$interface | Remove-NetRoute -Confirm:$false
		}
		
		# enable DHCP
		$interface | Set-NetIPInterface -DHCP Enabled
		
		# configure DNS servers automatically
		$interface | Set-DnsClientServerAddress -ResetServerAddresses
	}
}";

			return script;
		}
    }
}
