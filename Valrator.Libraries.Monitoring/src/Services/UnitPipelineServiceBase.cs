/*
 * Abstract base for unit monitoring pipeline steps built on FrameworkServiceBase. Each subclass
 * implements ProcessPipelineStepAsync, which takes the pipeline data and returns the updated data.
 * A subclass can pass its work to RunPipelineStepAsync to get timing and start, finish and failure
 * logging.
 */
using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.CoreFramework.Services;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

#nullable enable

namespace Valrator.Libraries.Monitoring.Services
{
    public abstract class UnitPipelineServiceBase : FrameworkServiceBase, IUnitPipelineServiceBase
	{
        public abstract Task<UnitPipelineData> ProcessPipelineStepAsync(UnitPipelineData unitPipelineData, CancellationToken cancelToken = default);

        public UnitPipelineServiceBase(Logger logger)
            : base(logger)
        { }

        /// <summary>
        /// Taken from the runtime type, so the logs name the concrete subclass.
        /// </summary>
        public string PipelineStepName => GetType().Name;
        
        /// <summary>
        /// Cancellation is checked once, before the step starts. Any failure, cancellation
        /// included, is logged with the time elapsed up to that point and then rethrown with throw,
        /// which keeps the original stack trace.
        /// </summary>
        protected async Task<UnitPipelineData> RunPipelineStepAsync(Func<UnitPipelineData, CancellationToken, Task<UnitPipelineData>> step, UnitPipelineData unitPipelineData, CancellationToken cancelToken = default)
        {
            _logger.Log(LogLevel.Debug, $"Processing {PipelineStepName} unit monitoring pipeline step...");
            var sw = Stopwatch.StartNew();
            try
            {
                cancelToken.ThrowIfCancellationRequested();
                var updatedPipelineData = await step(unitPipelineData, cancelToken).ConfigureAwait(false);
                sw.Stop();
                _logger.Log(LogLevel.Info, $"Processed {PipelineStepName} unit monitoring pipeline step ({sw.ElapsedMilliseconds:n0}ms).");
                return updatedPipelineData;
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Error, ex, $"{PipelineStepName} pipeline step failed ({sw.ElapsedMilliseconds:n0}ms): {ex.Message}");
                throw;
            }
        }
    }
}
