/*
 * Exposes authorized api/syslog endpoints that read and change the syslog forwarding settings,
 * send a test message and download the syslog integration log. The read endpoint maps
 * SyslogConfiguration.Load and SyslogClient.Status into a GetSyslogDto without any further checks.
 * The other endpoints await EnsureMonitorAgentIsReadyAsync and then require
 * _licenseService.Validate. The two that change settings save through SyslogConfiguration.Save and
 * then run the reload action about 100 ms later without waiting for it. Any exception inside a try
 * is logged and answered with a 500 carrying a fixed message, and the test send also includes the
 * exception message.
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
    [RoutePrefix("api/syslog")]
    public class SyslogController : MonitorApiController
    {
        /// <summary>
        /// Consulted after the agent-ready wait in every endpoint except GetSyslog; a failed
        /// Validate gives a 400 before anything is saved or sent. The constructor rejects null.
        /// </summary>
        private readonly ILicenseService _licenseService;

        public SyslogController(Logger logger, IAppStateService appStateService, ILicenseService licenseService, Action reload)
            : base(logger, appStateService, reload)
        {
            _licenseService = licenseService ?? throw new ArgumentNullException("licenseService");
        }

        [HttpGet]
        [Route("")]
        [ResponseType(typeof(GetSyslogDto))]
        public IHttpActionResult GetSyslog()
        {
            try
            {
                // GetSyslog skips the agent-ready and license checks. A null result from Load is
                // not an error: Configuration in the response is then null.
                var configuration = SyslogConfiguration.Load();
                SyslogConfigurationDto syslogConfigurationDto = null;

                if (configuration != null)
                {
                    syslogConfigurationDto = new SyslogConfigurationDto()
                    {
                        Enabled = configuration.Enabled,
                        ServerUri = configuration.ServerUri,
                        UseTls = configuration.UseTls,
                        IgnoreCertErrors = configuration.IgnoreCertErrors
                    };
                }

                // A null SyslogClient.Status is reported as Disabled; Logs holds the alert log
                // entries that the base controller returns for the Syslog key.
                return Ok(new GetSyslogDto()
                {
                    Status = SyslogClient.Status ?? ("Disabled"),
                    Configuration = syslogConfigurationDto,
                    Logs = GetAlertLogEntries("Syslog")
                });
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Error, ex, "Unable to get the Syslog integration configuration.");
                // The exception detail stays in the log; the client gets only the fixed message.
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, "Unable to get the Syslog integration configuration."));
            }
        }

        [HttpPut]
        [Route("")]
        [ResponseType(typeof(void))]
        public async Task<IHttpActionResult> SetSyslog(SyslogConfigurationDto configDto)
        {
            // Validate RequestDto.
            if (!ModelState.IsValid) return BadRequest(ModelState);

            try
            {
                await EnsureMonitorAgentIsReadyAsync();

                // Returning here happens before Save, so the stored configuration stays as it was.
                if (!_licenseService.Validate()) return BadRequest("Monitor must be licensed.");

                SyslogConfiguration configuration = null;
                // A null body is still saved, as a null configuration.
                if (configDto != null)
                {
                    configuration = new SyslogConfiguration()
                    {
                        Enabled = configDto.Enabled,
                        ServerUri = configDto.ServerUri.Replace("http://", "").Replace("/", ""),
                        UseTls = configDto.UseTls,
                        IgnoreCertErrors = configDto.IgnoreCertErrors
                    };
                }
                _logger.Log(LogLevel.Informational, string.Format("Setting SyslogConfiguration: {0}", configuration));
                SyslogConfiguration.Save(configuration);

                // The task is not awaited, so the 204 is returned without waiting for the reload.
                // After at least 100 ms, _reload runs on a thread-pool thread, and its exceptions
                // never reach this catch.
                Task.Run(async () =>
                {
                    await Task.Delay(TimeSpan.FromMilliseconds(100)).ConfigureAwait(false);
                    _reload();
                }); // Don't await, just fire and forget.

                return StatusCode(HttpStatusCode.NoContent);
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Error, ex, "Unable to set the Syslog integration configuration.");
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, "Unable to set the Syslog integration configuration."));
            }
        }

        /// <summary>
        /// The bool route constraint means only paths such as enable/true or enable/false reach
        /// this action.
        /// </summary>
        [HttpPut]
        [Route("enable/{enabled:bool}")]
        [ResponseType(typeof(void))]
        public async Task<IHttpActionResult> EnableSyslog(bool enabled)
        {
            try
            {
                await EnsureMonitorAgentIsReadyAsync();
                if (!_licenseService.Validate()) return BadRequest("Monitor must be licensed.");

                _logger.Log(LogLevel.Notice, (enabled ? "Enabling" : "Disabling") + " the Syslog integration.");
                // Only Enabled is changed, so ServerUri, UseTls and IgnoreCertErrors keep their
                // saved values.
                var configuration = SyslogConfiguration.Load();
                configuration.Enabled = enabled;
                SyslogConfiguration.Save(configuration);

                Task.Run(async () =>
                {
                    await Task.Delay(TimeSpan.FromMilliseconds(100)).ConfigureAwait(false);
                    _reload();
                }); // Don't await, just fire and forget.

                return StatusCode(HttpStatusCode.NoContent);
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Error, ex, "Unable to " + (enabled ? "enable" : "disable") + " the Syslog integration.");
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, "Unable to " + (enabled ? "enable" : "disable") + " the Syslog integration."));
            }
        }

        [HttpPut]
        [Route("testSyslog")]
        [ResponseType(typeof(void))]
        public async Task<IHttpActionResult> TestSyslog(TestSyslogDto syslogDto)
        {
            // Validate RequestDto.
            if (!ModelState.IsValid) return BadRequest(ModelState);
            // Rejected before the try because the catch below reads syslogDto.Hostname to build
            // its messages.
            if (syslogDto == null) return BadRequest("The syslog test details must be specified.");

            try
            {
                await EnsureMonitorAgentIsReadyAsync();

                if (!_licenseService.Validate()) return BadRequest("Monitor must be licensed.");

                _logger.Log(LogLevel.Notice, "Sending Syslog test syslog message: " + syslogDto.Hostname + ".");
                // Passes the request's own TLS and certificate-error flags, so a test can use
                // settings that differ from the saved ones. Nothing is saved or reloaded.
                SyslogClient.SendTestSyslogMessage(syslogDto.Hostname, syslogDto.UseTls, syslogDto.IgnoreCertErrors);

                return StatusCode(HttpStatusCode.NoContent);
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Error, ex, "Unable to send a test syslog message to the Syslog server '" + syslogDto.Hostname + "'.");
                // Adds ex.Message to the response so the caller sees why the send failed.
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, "Unable to send a test syslog message to the Syslog server '" + syslogDto.Hostname + "' :: Message: " + ex.Message));
            }
        }

        [HttpGet]
        [Route("logs")]
        [ResponseType(typeof(FileStreamActionResult))]
        public async Task<IHttpActionResult> GetSyslogLogs()
        {
            try
            {
                await EnsureMonitorAgentIsReadyAsync();

                if (!_licenseService.Validate()) return BadRequest("Monitor must be licensed.");

                // The stream from GetAlertLogFileStream is returned under the name Syslog.log with
                // the text/plain media type.
                return new FileStreamActionResult("Syslog.log", MediaTypeHeaderValue.Parse("text/plain"), GetAlertLogFileStream("Syslog"));
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Error, ex, "Unable to get the Syslog logs.");
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, "Unable to get the Syslog logs."));
            }
        }
    }
}
