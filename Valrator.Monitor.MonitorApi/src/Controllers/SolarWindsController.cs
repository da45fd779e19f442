/*
 * Exposes authorized HTTP endpoints under api/solarwinds that read and change the SolarWinds
 * integration settings, send a test syslog message and download the integration's log. The read
 * endpoint goes straight to SolarWindsConfiguration.Load and SolarWindsClient.Status. The other
 * endpoints first await EnsureMonitorAgentIsReadyAsync and then require _licenseService.Validate
 * to pass. Of those, the two that change settings save through SolarWindsConfiguration.Save and
 * then start the reload action on a background task that they do not wait for. Any exception
 * inside an endpoint's try block is logged and answered with a 500 carrying a fixed message; the
 * test send also includes the exception message.
 */
namespace Valrator.Monitor.MonitorApi.Controllers
{
    using System;
    using System.Net;
    using System.Net.Http;
    using System.Threading.Tasks;
    using System.Net.Http.Headers;
    using System.Web.Http;
    using System.Web.Http.Description;
    using Valrator.Libraries.CoreFramework;
    using Valrator.Libraries.Core.Services;
    using Valrator.Libraries.Monitoring.Integration;
    using Valrator.Libraries.Monitoring.Services;
    using Valrator.Libraries.WebApi;
    using Valrator.Libraries.WebApi.MonitorApi;

    [Authorize]
    [RoutePrefix("api/solarwinds")]
    public class SolarWindsController : MonitorApiController
    {
        /// <summary>
        /// Consulted by every endpoint except GetSolarWinds, after the agent-ready wait; the
        /// constructor rejects null, so the Validate calls need no guard.
        /// </summary>
        private readonly ILicenseService _licenseService;

        public SolarWindsController(Logger logger, IAppStateService appStateService, ILicenseService licenseService, Action reload)
            : base(logger, appStateService, reload)
        {
            _licenseService = licenseService ?? throw new ArgumentNullException("licenseService");
        }

        [HttpGet]
        [Route("")]
        [ResponseType(typeof(GetSolarWindsDto))]
        public IHttpActionResult GetSolarWinds()
        {
            try
            {
                // GetSolarWinds skips the agent-ready and license checks, so it still answers when
                // the write endpoints would refuse. A null result from Load is not an error:
                // Configuration in the response is then null.
                var configuration = SolarWindsConfiguration.Load();
                SolarWindsConfigurationDto solarWindsConfiguration = null;

                if (configuration != null)
                {
                    // Only Enabled, ServerUri and Username are copied, so the stored Password is
                    // never sent back to the caller.
                    solarWindsConfiguration = new SolarWindsConfigurationDto()
                    {
                        Enabled = configuration.Enabled,
                        ServerUri = configuration.ServerUri,
                        Username = configuration.Username
                    };
                }

                return Ok(new GetSolarWindsDto()
                {
                    Status = SolarWindsClient.Status ?? ("Disabled"),
                    Configuration = solarWindsConfiguration,
                    Logs = GetAlertLogEntries("SolarWinds")
                });
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Error, ex, "Unable to get the SolarWinds integration configuration.");
                // The exception detail stays in the log; the client gets only the fixed message.
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, "Unable to get the SolarWinds integration configuration."));
            }
        }

        [HttpPut]
        [Route("")]
        [ResponseType(typeof(void))]
        public async Task<IHttpActionResult> SetSolarWinds(SolarWindsConfigurationDto configDto)
        {
            // Validate RequestDto.
            if (!ModelState.IsValid) return BadRequest(ModelState);

            try
            {
                // Awaited before the license check, so anything it throws ends up in the catch
                // below as a 500 rather than a 400.
                await EnsureMonitorAgentIsReadyAsync();

                // Returning here happens before Save, so the stored configuration is left
                // unchanged.
                if (!_licenseService.Validate()) return BadRequest("Monitor must be licensed.");

                SolarWindsConfiguration configuration = null;
                // A null body still reaches Save, with configuration left as null.
                if (configDto != null)
                {
                    configuration = new SolarWindsConfiguration()
                    {
                        Enabled = configDto.Enabled,
                        ServerUri = configDto.ServerUri,
                        Username = configDto.Username,
                        Password = configDto.Password
                    };
                }
                _logger.Log(LogLevel.Informational, string.Format("Setting SolarWindsConfiguration: {0}", configuration));
                SolarWindsConfiguration.Save(configuration);

                // The task is not awaited, so the 204 below is not held up by the reload. _reload
                // runs on a thread-pool thread after at least 100 ms, and anything it throws never
                // reaches this method's catch.
                Task.Run(async () =>
                {
                    await Task.Delay(TimeSpan.FromMilliseconds(100)).ConfigureAwait(false);
                    _reload();
                }); // Don't await, just fire and forget.

                return StatusCode(HttpStatusCode.NoContent);
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Error, ex, "Unable to set the SolarWinds integration configuration.");
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, "Unable to set the SolarWinds integration configuration."));
            }
        }

        /// <summary>
        /// The bool route constraint means only paths such as enable/true or enable/false reach
        /// this action.
        /// </summary>
        [HttpPut]
        [Route("enable/{enabled:bool}")]
        [ResponseType(typeof(void))]
        public async Task<IHttpActionResult> EnableSolarWinds(bool enabled)
        {
            try
            {
                await EnsureMonitorAgentIsReadyAsync();
                if (!_licenseService.Validate()) return BadRequest("Monitor must be licensed.");

                _logger.Log(LogLevel.Notice, (enabled ? "Enabling" : "Disabling") + " the SolarWinds integration.");
                // Load reads the stored settings and only Enabled is changed, so ServerUri,
                // Username and Password keep their saved values when they are saved again.
                var configuration = SolarWindsConfiguration.Load();
                configuration.Enabled = enabled;
                SolarWindsConfiguration.Save(configuration);

                Task.Run(async () =>
                {
                    await Task.Delay(TimeSpan.FromMilliseconds(100)).ConfigureAwait(false);
                    _reload();
                }); // Don't await, just fire and forget.

                return StatusCode(HttpStatusCode.NoContent);
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Error, ex, "Unable to " + (enabled ? "enable" : "disable") + " the SolarWinds integration.");
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, "Unable to " + (enabled ? "enable" : "disable") + " the SolarWinds integration."));
            }
        }

        [HttpPut]
        [Route("testSyslog")]
        [ResponseType(typeof(void))]
        public async Task<IHttpActionResult> TestSolarWindsSyslog(TestSyslogDto syslogDto)
        {
            // Validate RequestDto.
            if (!ModelState.IsValid) return BadRequest(ModelState);
            // Checked before the try, so a missing body is a 400; the catch below also reads
            // syslogDto.Hostname to build its messages.
            if (syslogDto == null) return BadRequest("The syslog test details must be specified.");

            try
            {
                await EnsureMonitorAgentIsReadyAsync();

                if (!_licenseService.Validate()) return BadRequest("Monitor must be licensed.");

                _logger.Log(LogLevel.Notice, "Sending SolarWinds test syslog message: " + syslogDto.Hostname + ".");
                // The message is sent right away, and nothing is saved or reloaded. If the send
                // throws, its ex.Message is passed to the client in the 500 body.
                SolarWindsClient.SendTestSyslogMessage(syslogDto.Hostname);

                return StatusCode(HttpStatusCode.NoContent);
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Error, ex, "Unable to send a test syslog message to the SolarWinds server '" + syslogDto.Hostname + "'.");
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, "Unable to send a test syslog message to the SolarWinds server '" + syslogDto.Hostname + "' :: Message: " + ex.Message));
            }
        }

        [HttpGet]
        [Route("logs")]
        [ResponseType(typeof(FileStreamActionResult))]
        public async Task<IHttpActionResult> GetSolarWindsLogs()
        {
            try
            {
                await EnsureMonitorAgentIsReadyAsync();

                if (!_licenseService.Validate()) return BadRequest("Monitor must be licensed.");

                // The stream from GetAlertLogFileStream is returned under the name SolarWinds.log
                // with the text/plain media type.
                return new FileStreamActionResult("SolarWinds.log", MediaTypeHeaderValue.Parse("text/plain"), GetAlertLogFileStream("SolarWinds"));
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Error, ex, "Unable to get the SolarWinds logs.");
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, "Unable to get the SolarWinds logs."));
            }
        }
    }
}
