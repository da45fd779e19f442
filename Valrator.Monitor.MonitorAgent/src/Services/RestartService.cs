/*
 * Restarts the agent's own Windows service once it has run for a randomized period. After the
 * shared app state reaches ServicesStarted, it combines the agent's UpdateInterval setting and the
 * monitoring UpdatingEnabled flag into a check interval. On each tick it compares the time since
 * construction with the restart interval. When that interval has passed, it launches a shell that
 * stops and starts the ValratorMonitorAgent service.
 */
using System;
using System.Diagnostics;
using System.Reactive.Linq;
using System.Reactive.Concurrency;
using DynamicData.Binding;
using Microsoft.Extensions.Logging;
using Valrator.Libraries.Core;
using Valrator.Libraries.Core.Services;
using Valrator.Libraries.CoreFramework.Helpers;
using Valrator.Libraries.Monitoring.Services;

namespace Valrator.Monitor.MonitorAgent.Services
{
    public class RestartService : ServiceBase, IRestartService
    {
        private readonly IAppStateService _appStateService;
        private readonly ISettingsService _settingsService;
        /// <summary>
        /// Construction time from which the restart age is counted; a reload that rebuilds this
        /// singleton starts the count again.
        /// </summary>
        private readonly DateTime _startup;
        private readonly TimeSpan _restartInterval;
        private bool _isRunning;

        public RestartService(ILogger<RestartService> logger, IAppStateService appStateService, ISettingsService settingsService) : base(logger)
        {
            _appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
            _settingsService = settingsService ?? throw new ArgumentNullException(nameof(settingsService));

            _startup = DateTime.UtcNow;
            var r = new Random();
            // The upper bound of Random.Next is exclusive, so the interval lies between 21 days
            // and 21 days plus 10079 minutes. For example, a draw of 1440 gives 22 days.
            _restartInterval = TimeSpan.FromDays(21).Add(TimeSpan.FromMinutes(r.Next(0, 10080)));  // add any additional minutes up to a week

            // Switch on each settings stream follows the latest settings object, so replacing
            // AgentSettings or MonitoringSettings rewires the inner property watch. The combined
            // value is TimeSpan.Zero when disabled, one hour when no interval is set, and
            // otherwise the interval itself.
            var subscription = _appStateService.WhenValueChanged(ss => ss.AppState)
                .Where(appState => appState >= Libraries.Model.AppState.ServicesStarted).Take(1)
                .CombineLatest(
                    _settingsService.WhenValueChanged(ss => ss.AgentSettings).Select(settings => settings.WhenValueChanged(s => s.UpdateInterval)).Switch(),
                    _settingsService.WhenValueChanged(ss => ss.MonitoringSettings).Select(settings => settings.WhenValueChanged(s => s.UpdatingEnabled)).Switch(),
                    (_appState, interval, _restartingEnabled) =>
                    {
                        // Check frequently (every hour) to see if the service has been running long enough. With some delayed random.
                        if (!_restartingEnabled)
                            return TimeSpan.Zero;

                        if (!interval.HasValue)
                            return TimeSpan.FromHours(1);

                        return interval.Value;
                    })
                .DistinctUntilChanged()
                .ObserveOn(Scheduler.Default)
                .Log(Logger, LogLevel.Information, "Checking to restart service every {interval}.")
                .Select(interval => interval == TimeSpan.Zero ? Observable.Never<long>() : Observable.Interval(interval).StartWith(0).Delay(TimeSpan.FromMinutes(2))).Switch()  // pause for two more minutes recheck settings, then resume
                .Where(_ => !_isRunning)
                .Do(_ => _isRunning = true)
                .Do(_ => CheckRestartService())
                .Do(_ => _isRunning = false)
                .Subscribe();

            RegisterForDispose(subscription);
        }

        public void CheckRestartService()
        {
            // For example, with a 22-day interval, the first tick after 22 days since construction
            // triggers the restart.
            if (_startup.Add(_restartInterval) < DateTime.UtcNow)
            {
                Logger.LogInformation("Restarting Monitor service.");

                // cmd runs as its own process, so it can start the service again after net stop
                // ends this one. The && makes net start run only if net stop succeeded.
                var psi = new ProcessStartInfo("cmd.exe")
                {
                    Arguments = "/C net stop ValratorMonitorAgent && net start ValratorMonitorAgent",
                    Verb = "runas"
                };

                Process.Start(psi);
            }
        }
    }
}
