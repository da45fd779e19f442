using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Valrator.Libraries.Model;

namespace Valrator.Libraries.Monitoring.Services
{
	/// <summary>
	/// Finds new alerts between two readings of the unit, sends them to the sink API and passes
	/// them to the integrations (SolarWinds, Milestone, Syslog).
	/// </summary>
	public interface IAlertService : IUnitPipelineServiceBase
	{
		Task<IList<Alert>> CheckAlertsAsync(Unit oldUnit, Unit newUnit, CancellationToken cancelToken = default);

		Task SendAlertsAsync(IList<Alert> alerts, CancellationToken cancelToken = default);

		Task HandleIntegrationsAsync(Unit unit, IList<Alert> alerts, CancellationToken cancelToken = default);
	}
}
