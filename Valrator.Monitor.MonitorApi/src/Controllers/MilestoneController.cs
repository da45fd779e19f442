/*
 * Manages the Milestone integration settings. GET loads the saved MilestoneConfiguration and
 * returns it as a DTO without the password, together with the client status and the alert log
 * entries. The first PUT replaces the whole configuration, a second PUT changes only the Enabled
 * flag, and the logs route streams the alert log file. The write and log actions first await
 * EnsureMonitorAgentIsReadyAsync and then require a valid license or a valid cloud subscription.
 * After a save, the reload delegate passed to the base runs on a background task after a 100 ms
 * delay, and the action returns 204 without waiting for it.
 */
using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.Core.Services;
using Valrator.Libraries.Monitoring.Services;
using Valrator.Libraries.WebApi;
using Valrator.Monitor.MonitorApi;
using Valrator.Libraries.Monitoring.Integration;
using System;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;

namespace Valrator.Monitor.MonitorApi.Controllers
{
    [Authorize]
    [RoutePrefix("api/milestone")]
    public class MilestoneController : MonitorApiController
    {
        /// <summary>
        /// The account and license services are used only for the licensing gate, where either one
        /// being valid is enough.
        /// </summary>
        private readonly IAccountService _accountService;
        private readonly ILicenseService _licenseService;

        /// <summary>
        /// Null account or license services throw ArgumentNullException; the logger, app state
        /// service and reload delegate are handed to the base unchanged.
        /// </summary>
        public MilestoneController(Logger logger, IAppStateService appStateService, IAccountService accountService, ILicenseService licenseService, Action reload) : base(logger, appStateService, reload)
        {
            _accountService = accountService ?? throw new ArgumentNullException(nameof(accountService));
            _licenseService = licenseService ?? throw new ArgumentNullException(nameof(licenseService));
        }

        [HttpGet]
        [Route("")]
        [ResponseType(typeof(Valrator.Libraries.WebApi.MonitorApi.GetMilestoneDto))]
        public IHttpActionResult GetMilestone()
        {
            try
            {
                // If Load returns null, the response carries a null Configuration rather than an
                // error.
                var milestoneConfiguration = MilestoneConfiguration.Load();

                Valrator.Libraries.WebApi.MonitorApi.MilestoneConfigurationDto configDto = null;
                if (milestoneConfiguration != null)
                {
                    // The password is not copied, so it never leaves the server through this
                    // route.
                    configDto = new Valrator.Libraries.WebApi.MonitorApi.MilestoneConfigurationDto
                    {
                        Enabled = milestoneConfiguration.Enabled,
                        ServerUri = milestoneConfiguration.ServerUri,
                        Username = milestoneConfiguration.Username,
                        IsBasicUser = milestoneConfiguration.IsBasicUser
                    };
                }

                // A null client status is reported as "Disabled"; the log entries are looked up
                // under the "Milestone" key.
                return Ok(new Valrator.Libraries.WebApi.MonitorApi.GetMilestoneDto { Status = MilestoneClient.Status ?? "Disabled", Configuration = configDto, Logs = GetAlertLogEntries("Milestone") });
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Error, ex, "Unable to get the Milestone integration configuration.");
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, "Unable to get the Milestone integration configuration."));
            }
        }

        [HttpPut]
        [Route("")]
        [ResponseType(typeof(void))]
        public async Task<IHttpActionResult> SetMilestone(Valrator.Libraries.WebApi.MonitorApi.MilestoneConfigurationDto configDto)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                // A failure while waiting for the agent is caught below and reported as 500.
                await EnsureMonitorAgentIsReadyAsync();

                // The request is refused only when both checks fail; for example, an invalid
                // license together with a valid subscription is allowed.
                if (!_licenseService.Validate() && !_accountService.Account.Subscription.IsValid)
                {
                    return BadRequest("Monitor must be licensed or have a valid cloud subscription.");
                }

                MilestoneConfiguration milestoneConfiguration = null;
                // A null body leaves the configuration null, and that null is what gets saved.
                if (configDto != null)
                {
                    milestoneConfiguration = new MilestoneConfiguration
                    {
                        Enabled = configDto.Enabled,
                        ServerUri = configDto.ServerUri,
                        Username = configDto.Username,
                        Password = configDto.Password,
                        IsBasicUser = configDto.IsBasicUser
                    };
                }

                _logger.Log(LogLevel.Information, $"Setting MilestoneConfiguration: {milestoneConfiguration}");
                MilestoneConfiguration.Save(milestoneConfiguration);

                // The task is discarded, so the request never sees an exception thrown by _reload.
                _ = Task.Run(async () =>
                {
                    await Task.Delay(TimeSpan.FromMilliseconds(100)).ConfigureAwait(false);
                    _reload();
                });

                return StatusCode(HttpStatusCode.NoContent);
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Error, ex, "Unable to set the Milestone integration configuration.");
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, "Unable to set the Milestone integration configuration."));
            }
        }

        /// <summary>
        /// The bool constraint means only true or false match this route; any other segment matches
        /// no route.
        /// </summary>
        [HttpPut]
        [Route("enable/{enabled:bool}")]
        [ResponseType(typeof(void))]
        public async Task<IHttpActionResult> EnableMilestone(bool enabled)
        {
            try
            {
                await EnsureMonitorAgentIsReadyAsync();

                if (!_licenseService.Validate() && !_accountService.Account.Subscription.IsValid)
                {
                    return BadRequest("Monitor must be licensed or have a valid cloud subscription.");
                }

                _logger.Log(LogLevel.Warning, (enabled ? "Enabling" : "Disabling") + " the Milestone integration.");

                // Only Enabled changes; every other loaded field, including the password, is saved
                // back as it was loaded.
                var milestoneConfiguration = MilestoneConfiguration.Load();
                milestoneConfiguration.Enabled = enabled;
                MilestoneConfiguration.Save(milestoneConfiguration);

                // Uses the same delayed background reload as SetMilestone.
                _ = Task.Run(async () =>
                {
                    await Task.Delay(TimeSpan.FromMilliseconds(100)).ConfigureAwait(false);
                    _reload();
                });

                return StatusCode(HttpStatusCode.NoContent);
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Error, ex, "Unable to enable/disable the Milestone integration.");
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, "Unable to enable/disable the Milestone integration."));
            }
        }

        [HttpGet]
        [Route("logs")]
        [ResponseType(typeof(FileStreamActionResult))]
        public async Task<IHttpActionResult> GetMilestoneLogs()
        {
            try
            {
                await EnsureMonitorAgentIsReadyAsync();

                if (!_licenseService.Validate() && !_accountService.Account.Subscription.IsValid)
                {
                    return BadRequest("Monitor must be licensed or have a valid cloud subscription.");
                }

                // The log stream is passed to FileStreamActionResult and downloaded as
                // Milestone.log with a text/plain type.
                return new FileStreamActionResult("Milestone.log", MediaTypeHeaderValue.Parse("text/plain"), GetAlertLogFileStream("Milestone"));
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Error, ex, "Unable to get the Milestone logs.");
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, "Unable to get the Milestone logs."));
            }
        }
    }
}
