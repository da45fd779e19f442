/*
 * Exposes authorized api/switch endpoints that read and change the switch's network settings,
 * reboot it, or reset it to factory default. Each public action hands off to a private helper. The
 * helper opens a new SwitchClient, makes one or two calls, and disposes the client. It also
 * translates between the API's NetworkConfiguration and the switch's Configuration model. Reading
 * and writing settings first await EnsureMonitorAgentIsReadyAsync, while reboot and reset call the
 * switch directly. Applying settings reboots the switch and then starts the reload action in the
 * background without waiting for it. Any exception in an action is logged and returned as a 500
 * with a fixed message.
 */
namespace Valrator.Monitor.MonitorApi.Controllers
{
    using System;
    using System.Net;
    using System.Net.Http;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Web.Http;
    using System.Web.Http.Description;
    using Valrator.Libraries.CoreFramework;
    using Valrator.Libraries.Core.Services;
    using Valrator.Libraries.Model;
    using Valrator.Libraries.Monitoring.Switch;
    using Valrator.Libraries.Switch.Model;

    [Authorize]
    [RoutePrefix("api/switch")]
    public class SwitchController : MonitorApiController
    {
        /// <summary>
        /// Takes no license service, so none of these actions checks a license.
        /// </summary>
        public SwitchController(Logger logger, IAppStateService appStateService, Action reload)
            : base(logger, appStateService, reload)
        {
        }

        [HttpGet]
        [Route("")]
        [ResponseType(typeof(NetworkConfiguration))]
        public async Task<IHttpActionResult> GetSwitchSettings()
        {
            try
            {
                await EnsureMonitorAgentIsReadyAsync();

                // The result can be null when the switch reports no configuration, and that null
                // is passed to Ok as is.
                var networkConfiguration = await GetSwitchNetworkConfigurationAsync();

                return Ok(networkConfiguration);
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Error, ex, "Unable to get the network settings.");
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, "Unable to get the network settings."));
            }
        }

        [HttpPut]
        [Route("")]
        [ResponseType(typeof(void))]
        public async Task<IHttpActionResult> SetSwitchSettings(NetworkConfiguration networkConfiguration)
        {
            // Validate RequestDto.
            if (!ModelState.IsValid) return BadRequest(ModelState);
            // Checked before the try, so a missing body gets a 400 without contacting the switch.
            if (networkConfiguration == null) return BadRequest("Network configuration must be specified.");

            try
            {
                await EnsureMonitorAgentIsReadyAsync();

                if (networkConfiguration != null)
                {
                    _logger.Log(LogLevel.Informational, string.Format("Setting switch network configuration: {0}", networkConfiguration));
                    // Both the settings write and the switch reboot are awaited before continuing.
                    // A failure in either one skips the reload and produces a 500.
                    await SetSwitchNetworkConfigurationAsync(networkConfiguration);
                }

                // _reload runs about 100 ms later on a thread-pool thread and is not awaited, so
                // the 204 is not held up; exceptions from the reload do not reach the catch below.
                Task.Run(async () =>
                {
                    await Task.Delay(TimeSpan.FromMilliseconds(100)).ConfigureAwait(false);
                    _reload();
                }); // Don't await, just fire and forget.

                return StatusCode(HttpStatusCode.NoContent);
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Error, ex, "Unable to set the switch network configuration.");
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, "Unable to set the switch network configuration."));
            }
        }

        /// <summary>
        /// Uses GET and does not call EnsureMonitorAgentIsReadyAsync; 200 is returned only after
        /// the reboot call completes.
        /// </summary>
        [HttpGet]
        [Route("reboot")]
        public async Task<IHttpActionResult> RebootSwitch()
        {
            try
            {
                await RebootSwitchAsync();

                return Ok();
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Error, ex, "Unable to reboot the switch.");
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, "Unable to reboot the switch."));
            }
        }

        /// <summary>
        /// Follows the same pattern as RebootSwitch: 200 is returned only after
        /// ResetToFactoryDefaultAsync completes, and no reload is started.
        /// </summary>
        [HttpGet]
        [Route("reset")]
        public async Task<IHttpActionResult> ResetSwitch()
        {
            try
            {
                await ResetSwitchAsync();

                return Ok();
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Error, ex, "Unable to reset the switch to factory default.");
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, "Unable to reset the switch to factory default."));
            }
        }

        #region Private Methods

        /// <summary>
        /// The token defaults to none and the actions pass none, so the switch calls are not
        /// cancelled along with the request.
        /// </summary>
        private async Task<NetworkConfiguration> GetSwitchNetworkConfigurationAsync(CancellationToken cancelToken = default(CancellationToken))
        {
            Network monitorNetwork = null;

            // The client is disposed as soon as the read finishes; the mapping below uses only the
            // returned Network.
            using (var client = new SwitchClient())
            {
                monitorNetwork = await client.GetNetworkAsync(cancelToken).ConfigureAwait(false);
            }

            // Returns null when either the network or its Configuration is missing. Type is
            // compared after ToLower, so Static or STATIC map to Static, and every other value,
            // e.g. dhcp, maps to DHCP. Enabled is always true in the result.
            return (monitorNetwork?.Configuration != null) ? new NetworkConfiguration()
            {
                Enabled = true,
                IPType = monitorNetwork.Configuration.Type.ToLower() == "static" ? NetworkConfigurationType.Static : NetworkConfigurationType.DHCP,
                IPAddress = monitorNetwork.Configuration.IP,
                SubnetMask = monitorNetwork.Configuration.Subnet,
                Gateway = monitorNetwork.Configuration.Gateway,
                DNS1 = monitorNetwork.Configuration.Dns1,
                DNS2 = monitorNetwork.Configuration.Dns2
            } : null;
        }

        private async Task SetSwitchNetworkConfigurationAsync(NetworkConfiguration networkConfiguration, CancellationToken cancelToken = default(CancellationToken))
        {
            var monitorNetworkConfiguration = new Configuration();
            // Every IPType other than Static is sent as dhcp.
            monitorNetworkConfiguration.Type = networkConfiguration.IPType == NetworkConfigurationType.Static ? "static" : "dhcp";

            // Addresses are copied only for Static; for DHCP, any IP, subnet, gateway or DNS
            // values in the request are not sent.
            if (networkConfiguration.IPType == NetworkConfigurationType.Static)
            {
                monitorNetworkConfiguration.IP = networkConfiguration.IPAddress;
                monitorNetworkConfiguration.Subnet = networkConfiguration.SubnetMask;
                monitorNetworkConfiguration.Gateway = networkConfiguration.Gateway;
                monitorNetworkConfiguration.Dns1 = networkConfiguration.DNS1;
                monitorNetworkConfiguration.Dns2 = networkConfiguration.DNS2;
            }

            using (var client = new SwitchClient())
            {
                // The reboot is sent on the same client only after SetNetworkAsync completes, so a
                // failed write means no reboot.
                await client.SetNetworkAsync(monitorNetworkConfiguration, cancelToken).ConfigureAwait(false);
                await client.RebootAsync(cancelToken).ConfigureAwait(false);
            }
        }

        private async Task RebootSwitchAsync(CancellationToken cancelToken = default(CancellationToken))
        {
            using (var client = new SwitchClient())
            {
                await client.RebootAsync(cancelToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Only requests the factory reset; unlike SetSwitchNetworkConfigurationAsync, it sends no
        /// reboot afterwards.
        /// </summary>
        private async Task ResetSwitchAsync(CancellationToken cancelToken = default(CancellationToken))
        {
            using (var client = new SwitchClient())
            {
                await client.ResetToFactoryDefaultAsync(cancelToken).ConfigureAwait(false);
            }
        }

        #endregion Private Methods
    }
}
