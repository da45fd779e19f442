/*
 * Contract for monitoring media stream health. It lists monitored stream keys, returns statistics
 * for each key, holds a replaceable AggregateMediaWatcher and a set of monitored switches, and
 * gathers data asynchronously.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Valrator.Libraries.Core.Services;
using Valrator.Libraries.Monitoring.MediaHealth;

namespace Valrator.Libraries.Monitoring.Services
{
	public interface IMediaWatcherService : IServiceBase
	{
		IList<MediaHealthKey> GetMonitoredStreamKeys();

		IList<MediaHealthStatistics> GetMonitoredStreamStats(MediaHealthKey mediaHealthKey);

		AggregateMediaWatcher GetAggregateMediaWatcher();

		void SetAggregateMediaWatcher(AggregateMediaWatcher aggregateMediaWatcher);

		/// <summary>
		/// This method returns a Task although its name lacks the Async suffix, so callers must
		/// await it.
		/// </summary>
		Task SetMonitoredSwitches(MonitoredSwitch[] switchArray);

		IList<MonitoredSwitch> GetMonitoredSwitches();

		Task GatherAsync(CancellationToken cancelToken);
	}
}
