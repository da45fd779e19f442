using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.WebApi.SinkApi;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Valrator.Libraries.Monitoring.Services
{
    /// <summary>
    /// First step of the unit monitoring pipeline: pings the sink API as this unit and records when
    /// it answered.
    /// </summary>
    public class PingService : UnitPipelineServiceBase, IPingService
    {
        private readonly IUnitKeyService _unitKeyService;
        private readonly ISinkApiClientService _sinkApiClientService;

        public PingService(Logger logger, IUnitKeyService unitKeyService, ISinkApiClientService sinkApiClientService)
            : base(logger)
        {
            _unitKeyService = unitKeyService ?? throw new ArgumentNullException(nameof(unitKeyService));
            _sinkApiClientService = sinkApiClientService ?? throw new ArgumentNullException(nameof(sinkApiClientService));
        }

        /// <summary>
        /// Cancellation raised while pinging is caught with every other exception below, so it ends
        /// as a warning and the step still returns the data.
        /// </summary>
        public override async Task<UnitPipelineData> ProcessPipelineStepAsync(UnitPipelineData unitPipelineData, CancellationToken cancelToken = default)
        {
            _logger.Log(LogLevel.Trace, $"{nameof(ProcessPipelineStepAsync)}: {unitPipelineData}");

            // With reporting off, the sink API is not called and no ping time is recorded.
            if (!unitPipelineData.MonitoringSettings.ReportingEnabled)
            {
                _logger.Log(LogLevel.Debug, "Monitor reporting disabled. Skipping " + PipelineStepName + " pipeline step.");
                return unitPipelineData;
            }

            return await RunPipelineStepAsync(async (upd, ct) =>
            {
                try
                {
                    await PingAsync(ct).ConfigureAwait(false);
                    // Stamped in UTC only after the call completes, so the time marks the answer,
                    // not the request.
                    upd.PingTimestamp = DateTime.UtcNow;
                }
                catch (Exception ex)
                {
                    // A failed ping leaves PingTimestamp empty; the pipeline goes on.
                    _logger.Log(LogLevel.Warning, "Unable to ping the SinkApi: " + ex.Message);
                }

                return upd;
            }, unitPipelineData, cancelToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Errors from the call reach the caller. The elapsed time is only logged, and only on
        /// success.
        /// </summary>
        public async Task PingAsync(CancellationToken cancelToken = default)
        {
            _logger.Log(LogLevel.Trace, nameof(PingAsync));

            var sw = Stopwatch.StartNew();
            await _sinkApiClientService.CallApiAsync<PingApiClient>(
                client => client.PingAsync(_unitKeyService.UnitKey, cancelToken),
                cancelToken).ConfigureAwait(false);

            _logger.Log(LogLevel.Debug, $"Pinged the SinkApi ({sw.ElapsedMilliseconds:n0}ms).");
        }
    }
}
