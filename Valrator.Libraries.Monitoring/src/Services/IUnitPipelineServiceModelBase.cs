using System.Threading;
using System.Threading.Tasks;
using Valrator.Libraries.Core.Services;

namespace Valrator.Libraries.Monitoring.Services
{
	/// <summary>
	/// A single named step in the unit data pipeline whose properties can be observed.
	/// </summary>
	public interface IUnitPipelineServiceModelBase : IServiceModelBase
	{
		/// <summary>
		/// The name identifies this step within the pipeline.
		/// </summary>
		string PipelineStepName { get; }

		/// <summary>
		/// Takes the data from the previous step and returns the data for the next one.
		/// </summary>
		Task<UnitPipelineData> ProcessPipelineStepAsync(UnitPipelineData unitPipelineData, CancellationToken cancelToken = default);
	}
}
