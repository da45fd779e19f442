using Valrator.Libraries.Core.Services;

namespace Valrator.Libraries.Monitoring.Services
{
	/// <summary>
	/// Runs the unit monitoring pipeline on its timer for as long as it is not disposed.
	/// </summary>
	public interface IMonitoringService : IServiceBase
	{
	}
}
