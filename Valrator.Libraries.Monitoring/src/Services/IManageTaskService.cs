/*
 * Contract for processing ManageTaskInstanceDto tasks. It covers fetching the next task, starting
 * it, executing it into a TaskExecutionContext, updating it with that context, completing it and
 * handling a task that is already running. ProcessTasksAsync takes only a cancellation token.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Valrator.Libraries.Core.Services;
using Valrator.Libraries.Model;
using Valrator.Libraries.Monitoring.Manage;
using Valrator.Libraries.WebApi.CloudApi;

namespace Valrator.Libraries.Monitoring.Services
{
	public interface IManageTaskService : IServiceBase
	{
		Task ProcessTasksAsync(CancellationToken cancelToken = default);

		Task<bool> HandleRunningTaskAsync(ManageTaskInstanceDto taskInstance, CancellationToken cancelToken = default);

		Task<TaskExecutionContext> ExecuteTaskAsync(ManageTaskInstanceDto taskInstance, CancellationToken cancelToken = default);

		Task UpdateTaskAsync(ManageTaskInstanceDto taskInstance, TaskExecutionContext context, CancellationToken cancelToken = default);

		Task<ManageTaskInstanceDto> GetNextTaskAsync(CancellationToken cancelToken = default);

		/// <summary>
		/// Starting, completing and handling a running task each report their outcome as a bool, so
		/// callers must check the returned value and not only await the Task.
		/// </summary>
		Task<bool> StartTaskAsync(ManageTaskInstanceDto taskInstance, CancellationToken cancelToken = default);

		Task<bool> CompleteTaskAsync(ManageTaskInstanceDto taskInstance, CancellationToken cancelToken = default);

		/// <summary>
		/// A task file comes back either whole as a byte array or as a Stream; the Stream form lets
		/// the caller read the content incrementally.
		/// </summary>
		Task<byte[]> GetTaskFileAsync(ManageTaskFile taskFile, CancellationToken cancelToken = default);

		Task<Stream> GetTaskFileStreamAsync(ManageTaskFile taskFile, CancellationToken cancelToken = default);
	}
}
