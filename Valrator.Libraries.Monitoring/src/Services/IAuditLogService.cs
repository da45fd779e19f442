/*
 * Service contract with a single cancellable operation that collects audit logs asynchronously.
 */
using System.Threading;
using System.Threading.Tasks;
using Valrator.Libraries.Core.Services;

namespace Valrator.Libraries.Monitoring.Services
{
	public interface IAuditLogService : IServiceBase
	{
		Task CollectAuditLogsAsync(CancellationToken cancelToken = default);
	}
}
