/*
 * Serves the authorized GET on api/agentsettings. It waits for the monitor agent to be running,
 * copies the current agent settings into a DTO, and adds the unit's ping timestamp. It also adds a
 * short registration target label derived from the configured cloud URI. Any failure is logged as
 * fatal and returned as a 500 response with a fixed message.
 */
using Valrator.Libraries.Core.Services;
using Valrator.Libraries.Core.Settings;
using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.Model;
using Valrator.Libraries.Monitoring.Services;
using Valrator.Libraries.WebApi.MonitorApi;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;

namespace Valrator.Monitor.MonitorApi.Controllers
{
	[Authorize]
	[RoutePrefix("api/agentsettings")]
	public class AgentSettingsController : MonitorApiController
	{
		#region public methods

		[HttpGet, Route("")]
		[ResponseType(typeof(MonitorAgentSettings))]
		public async Task<IHttpActionResult> GeAgentSettings()
		{
			try
			{
				// Throws if the app state does not reach Running within the base class's wait, and
				// that exception lands in the catch below.
				await EnsureMonitorAgentIsReadyAsync();
				// The DTO is built from Clone() rather than from the shared settings object that
				// the service exposes.
				var settings = new GetAgentSettingsDto(_settingsService.AgentSettings.Clone());
				settings.PingTimestamp = _unitDataService.Unit.PingTimestamp;
				settings.RegistrationTargetUri = GetRegistrationTargetUri();

				return Ok(settings);
			}
			catch (Exception ex)
			{
				_logger.Log(LogLevel.Fatal, ex, "Unable to get the agent settings.");
				// Every exception, including the not-ready case, produces the same generic 500
				// text, so the details are only in the log.
				throw new HttpResponseException(Request.CreateErrorResponse(
						HttpStatusCode.InternalServerError,
						"Unable to get the agent settings.")
				);
			}
		}

		#endregion public methods

		#region private methods

		private string GetRegistrationTargetUri()
		{
			// Always use Prod URI by default
			if (String.Compare(
					_settingsService.AgentSettings.CloudUri.AbsoluteUri,
					MonitorAgentSettings.Prod.CloudUri.AbsoluteUri,
					StringComparison.OrdinalIgnoreCase
				) == 0
			)
			{
				return String.Empty;
			}

			// If Local uri is specified, return local
			if (String.Compare(
					_settingsService.AgentSettings.CloudUri.AbsoluteUri,
					MonitorAgentSettings.Local.CloudUri.AbsoluteUri,
					StringComparison.OrdinalIgnoreCase
				) == 0
			)
			{
				return "local";
			}

			// In all other cases, return the URI without the scheme and trailing slash
			return _settingsService.AgentSettings.CloudUri.AbsoluteUri.Replace("https://", string.Empty).TrimEnd('/');
		}

		#endregion private methods

		#region private fields

		private readonly ISettingsService _settingsService;
		private readonly IUnitDataService _unitDataService;

		#endregion private fields

		#region constructors

		public AgentSettingsController(
			Logger logger,
			IAppStateService appStateService,
			ISettingsService settingsService,
			IUnitDataService unitDataService,
			Action reload
		) : base(logger, appStateService, reload)
		{
			// Both services are required, so a missing dependency fails at construction rather
			// than on the first request.
			_settingsService = settingsService ?? throw new ArgumentNullException(nameof(settingsService));
			_unitDataService = unitDataService ?? throw new ArgumentNullException(nameof(unitDataService));
		}

		#endregion constructors
	}
}
