/*
 * Serves the monitor's settings under api/settings to authorized callers. GET waits for the
 * monitor agent, then returns the reporting flag and proxy from the settings service. PUT
 * validates the body, normalizes and checks the proxy, stores it, then schedules the reload
 * action. Both endpoints log failures as critical and answer with a generic 500.
 */
namespace Valrator.Monitor.MonitorApi.Controllers
{
    #region NameSpaces...
    using Valrator.Libraries.Core.Services;
    using Valrator.Libraries.CoreFramework;
    using Valrator.Libraries.Monitoring.Services;
    using Valrator.Libraries.WebApi.MonitorApi;
    using System;
    using System.Net;
    using System.Net.Http;
    using System.Threading.Tasks;
    using System.Web.Http;
    using System.Web.Http.Description;

    #endregion NameSpaces...

    [Authorize]
    [RoutePrefix("api/settings")]
    public class SettingsController : MonitorApiController
    {
        private readonly ISettingsService _settingsService;

        public SettingsController(Logger logger, IAppStateService appStateService, ISettingsService settingsService, Action reload)
            : base(logger, appStateService, reload) 
        {
            // Failing here at construction keeps a missing service from surfacing later as a null
            // reference inside a request.
            _settingsService = settingsService ?? throw new ArgumentNullException(nameof(settingsService));
        }

        [HttpGet]
        [Route("")]
        [ResponseType(typeof(MonitorSettingsDto))]
        public async Task<IHttpActionResult> GetSettings()
        {
            try
            {
                await EnsureMonitorAgentIsReadyAsync();

                return Ok(new MonitorSettingsDto
                              {
                                  ReportingEnabled = _settingsService.MonitoringSettings.ReportingEnabled,
                                  Proxy = _settingsService.MonitoringSettings.Proxy
                              });
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Critical, ex, "Unable to get the settings.");
                // The full exception goes only to the log; the client sees a fixed message.
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, "Unable to get the settings."));
            }
        }

        [HttpPut]
        [Route("")]
        [ResponseType(typeof(void))]
        public async Task<IHttpActionResult> SetSettings(MonitorSettingsDto settings)
        {
            // Binding errors are reported before the null check; a request with no body can pass
            // validation yet bind to null.
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            if (settings == null)
            {
                return BadRequest("Settings must be specified.");
            }

            try
            {
                await EnsureMonitorAgentIsReadyAsync();

                // Validate the settings are valid.
                string proxy = !string.IsNullOrEmpty(settings.Proxy?.Trim()) ? settings.Proxy.Trim() : null;
                if (proxy != null && !Uri.TryCreate(proxy, UriKind.Absolute, out _))
                    return BadRequest($"Proxy value is invalid: {proxy}");

                _settingsService.MonitoringSettings.Proxy = proxy;

                _logger.Log(LogLevel.Information, $"Set the MonitoringSettings: {_settingsService.MonitoringSettings}");

                // Configure a delay before re-initializing the agent.
                Task.Run(async () =>
                {
                    // Give the client a moment to get its response written.
                    await Task.Delay(TimeSpan.FromMilliseconds(100)).ConfigureAwait(false);
                    // This runs on the thread pool and is not awaited, so the reload happens after
                    // the request has returned.
                    _reload();
                });
                

                // 204 is sent while the reload is still pending.
                return StatusCode(HttpStatusCode.NoContent);
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Critical, ex, "Unable to set the settings.");
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, "Unable to set the settings."));
            }
        }
    }
}
