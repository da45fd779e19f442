using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using DynamicData.Binding;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using Valrator.Libraries.Core.Services;
using Valrator.Libraries.CoreFramework.Helpers;
using Valrator.Libraries.Monitoring.Services;
using Valrator.Libraries.WebApi.SinkApi;

namespace Valrator.Monitor.MonitorAgent.Services
{
    /// <summary>
    /// Checks for updates: once the app state reaches ServicesStarted, and while updating is
    /// enabled, asks the sink API for the current setup version every UpdateInterval (1 hour when
    /// not set) and logs when it is newer than this agent. Installing is not part of it.
    /// </summary>
    public class UpdateService : ServiceBase, IUpdateService
    {
        private readonly IAppStateService _appStateService;
        private readonly ISettingsService _settingsService;
        private readonly ISinkApiClientService _sinkApiClientService;

        /// <summary>
        /// No check runs until the app state reaches ServicesStarted and both settings objects have
        /// emitted, because CombineLatest waits for all three inputs. Take(1) keeps later state
        /// changes from restarting the checks. The inner Switch follows a settings object that is
        /// replaced.
        /// </summary>
        public UpdateService(ILogger<UpdateService> logger, IAppStateService appStateService, ISettingsService settingsService, ISinkApiClientService sinkApiClientService) : base(logger)
        {
            _appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
            _settingsService = settingsService ?? throw new ArgumentNullException(nameof(settingsService));
            _sinkApiClientService = sinkApiClientService ?? throw new ArgumentNullException(nameof(sinkApiClientService));

            // The combined stream emits the check period; zero (updating disabled) stops checking.
            var subscription = _appStateService.WhenValueChanged(ss => ss.AppState)
                .Where(appState => appState >= Libraries.Model.AppState.ServicesStarted).Take(1)
                .CombineLatest(
                    _settingsService.WhenValueChanged(ss => ss.AgentSettings).Select(settings => settings.WhenValueChanged(s => s.UpdateInterval)).Switch(),
                    _settingsService.WhenValueChanged(ss => ss.MonitoringSettings).Select(settings => settings.WhenValueChanged(s => s.UpdatingEnabled)).Switch(),
                    (_appState, interval, updatingEnabled) => !updatingEnabled ? TimeSpan.Zero : interval ?? TimeSpan.FromHours(1))
                .DistinctUntilChanged()
                .ObserveOn(Scheduler.Default)
                .Log(Logger, LogLevel.Information, "Checking for updates every {interval}.")
                .Select(interval => interval == TimeSpan.Zero ? Observable.Never<long>() : Observable.Interval(interval).StartWith(0))
                .Switch()
                .Select(_ => Observable.FromAsync(ct => CheckForUpdateAsync(ct)))
                .Concat()
                .Subscribe();

            // DistinctUntilChanged and Switch keep one timer per distinct period, and StartWith(0)
            // checks at once whenever the period changes. Concat runs one check at a time.
            // Disposing the subscription cancels a running check through FromAsync's token.
            RegisterForDispose(subscription);
        }

        public async Task CheckForUpdateAsync(CancellationToken cancelToken = default)
        {
            try
            {
                var setup = await _sinkApiClientService.CallApiAsync<SetupApiClient, JObject>(client => client.GetSetupVersionAsync(cancelToken), cancelToken).ConfigureAwait(false);
                // This is the version of the assembly of the runtime type, which is not this
                // file's assembly when the class is subclassed.
                var current = GetType().Assembly.GetName().Version;

                if (Version.TryParse((string)setup?["version"], out var available) && available > current)
                    Logger.LogInformation("Update {available} is available (running {current}).", available, current);
                else
                    Logger.LogDebug("No update available (running {current}).", current);
            }
            catch (Exception ex)
            {
                // Every failure is logged and swallowed, cancellation on dispose included. An
                // exception would end the Rx chain and stop all later checks.
                Logger.LogWarning(ex, "Unable to check for updates.");
            }
        }
    }
}
