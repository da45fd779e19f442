/*
 * Pipeline step contract that holds the current Unit, lets callers set its status and processes it
 * asynchronously.
 */
using System.Threading;
using System.Threading.Tasks;
using Valrator.Libraries.Model;

namespace Valrator.Libraries.Monitoring.Services
{
	public interface IUnitDataService : IUnitPipelineServiceModelBase
	{
		Unit Unit
		{
			get;
		}

		void SetStatus(UnitStatus status);

		Task ProcessUnitAsync(CancellationToken cancelToken);
	}
}
