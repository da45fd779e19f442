/*
 * Pipeline step contract with a single cancellable PingAsync operation that returns no value.
 */
using System.Threading;
using System.Threading.Tasks;
using Valrator.Libraries.Core.Services;

namespace Valrator.Libraries.Monitoring.Services
{
	public interface IPingService : IUnitPipelineServiceBase
	{
		Task PingAsync(CancellationToken cancelToken = default);
	}
}
