/*
 * Runs the periodic unit monitoring pass. Once the app state reaches UnitSetup, it builds a
 * Reactive Extensions timer whose period comes from the agent settings or from reload requests. On
 * each tick it passes a snapshot object through eight service steps in a fixed order, and each
 * step receives the object the previous step returned. The snapshot holds cloned unit key data,
 * cloned agent and monitoring settings, the previous unit and a start time. The _isRunning flag is
 * the only mutable state: it is set when a run starts and cleared after the last step, so ticks
 * that arrive mid-run are skipped. The whole chain is one subscription, made in the constructor
 * and released on dispose.
 */
using DynamicData.Binding;
using Valrator.Libraries.Core.Services;
using Valrator.Libraries.Core.Settings;
using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.CoreFramework.Services;
using Valrator.Libraries.Model;
using Valrator.Libraries.Monitoring;
using Valrator.Libraries.Monitoring.Services;
using System;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;

namespace Valrator.Libraries.Monitoring.Services
{
    /// <summary>
    /// The constructor is the only member declared here, and it builds and starts the pipeline.
    /// </summary>
    public class MonitoringService : FrameworkServiceBase, IMonitoringService
    {
        #region Service Fields

        /// <summary>
        /// The app state, unit key and settings services only feed the trigger or the snapshot. The
        /// other eight services each run one pipeline step, and the endpoint defender and SNMP
        /// services also shorten the timer through their ReloadRequested flags.
        /// </summary>
        private readonly IAppStateService _appStateService;
        private readonly IUnitKeyService _unitKeyService;
        private readonly ISettingsService _settingsService;
        private readonly IPingService _pingService;
        private readonly IUnitDataService _unitDataService;
        private readonly IDeviceService _deviceService;
        private readonly IAlertService _alertService;
        private readonly IAccountService _accountService;
        private readonly ILicenseService _licenseService;
        private readonly IEndpointDefenderService _endpointDefenderService;
        private readonly ISnmpDeviceService _snmpDeviceService;

        #endregion

        #region Lifecycle Fields

        /// <summary>
        /// True from the moment a tick starts a run until the unit data step finishes. Ticks seen
        /// while it is true are filtered out, so a slow run drops ticks rather than queuing them.
        /// </summary>
        private bool _isRunning;

        #endregion

        /// <summary>
        /// The null checks run before the pipeline is built, so a missing dependency fails
        /// construction instead of surfacing on the first tick. When AgentSettings is replaced by a
        /// new object, the inner Switch re-subscribes to that object's UnitInterval, so both kinds
        /// of change reach the timer.
        /// </summary>
        public MonitoringService(
            Logger logger,
            IAppStateService appStateService,
            IUnitKeyService unitKeyService,
            ISettingsService settingsService,
            IPingService pingService,
            IUnitDataService unitDataService,
            IDeviceService deviceService,
            IAlertService alertService,
            IAccountService accountService,
            IManageTaskService manageTaskService,
            ILicenseService licenseService,
            IEndpointDefenderService endpointDefenderService,
            ISnmpDeviceService snmpDeviceService,
            ISMBusService smbusService,
            IAuditLogService auditLogService,
            ISsdpDiscoveryService ssdpDiscoveryService,
            IMediaWatcherService mediaWatcherService) : base(logger)
        {
            _appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
            _unitKeyService = unitKeyService ?? throw new ArgumentNullException(nameof(unitKeyService));
            _settingsService = settingsService ?? throw new ArgumentNullException(nameof(settingsService));
            _pingService = pingService ?? throw new ArgumentNullException(nameof(pingService));
            _unitDataService = unitDataService ?? throw new ArgumentNullException(nameof(unitDataService));
            _deviceService = deviceService ?? throw new ArgumentNullException(nameof(deviceService));
            _alertService = alertService ?? throw new ArgumentNullException(nameof(alertService));
            _accountService = accountService ?? throw new ArgumentNullException(nameof(accountService));
            _licenseService = licenseService ?? throw new ArgumentNullException(nameof(licenseService));
            _endpointDefenderService = endpointDefenderService ?? throw new ArgumentNullException(nameof(endpointDefenderService));
            _snmpDeviceService = snmpDeviceService ?? throw new ArgumentNullException(nameof(snmpDeviceService));

            manageTaskService = manageTaskService ?? throw new ArgumentNullException(nameof(manageTaskService));
            smbusService = smbusService ?? throw new ArgumentNullException(nameof(smbusService));
            auditLogService = auditLogService ?? throw new ArgumentNullException(nameof(auditLogService));
            ssdpDiscoveryService = ssdpDiscoveryService ?? throw new ArgumentNullException(nameof(ssdpDiscoveryService));
            mediaWatcherService = mediaWatcherService ?? throw new ArgumentNullException(nameof(mediaWatcherService));

            // The period is 10 seconds if either ReloadRequested flag is true, otherwise
            // UnitInterval, or 5 minutes when that is null; for example, both flags false and
            // UnitInterval of one minute gives one minute. DistinctUntilChanged stops an unchanged
            // value from restarting the timer, and Switch drops the old timer when the value
            // changes. Each timer fires at once through StartWith, then every period, while
            // TimeSpan.Zero yields Never and pauses runs. WithLatestFrom drops ticks until every
            // settings and unit source has emitted. Each Select with FromAsync followed by Concat
            // awaits one step before the next one starts.
            var loopObservable = _appStateService.WhenValueChanged(ss => ss.AppState, notifyOnInitialValue: true)
                .Where(appState => appState >= AppState.UnitSetup)
                .Take(1)
                .CombineLatest(
                    _endpointDefenderService.WhenValueChanged(s => s.ReloadRequested, notifyOnInitialValue: true),
                    _snmpDeviceService.WhenValueChanged(s => s.ReloadRequested, notifyOnInitialValue: true),
                    _settingsService.WhenValueChanged(ss => ss.AgentSettings)
                        .Select(settings => settings.WhenValueChanged(s => s.UnitInterval, notifyOnInitialValue: true)).Switch(),
                    (_, epdReloadRequest, snmpReloadRequest, interval) => epdReloadRequest || snmpReloadRequest ? TimeSpan.FromSeconds(10) : interval ?? TimeSpan.FromMinutes(5))
                .DistinctUntilChanged()
                .ObserveOn(Scheduler.Default)
                .Log(
                    _logger,
                    LogLevel.Debug,
                    "Processing unit monitoring pipeline every {interval}.")
                .Select(interval => interval != TimeSpan.Zero ? Observable.Interval(interval).StartWith(0L) : Observable.Never<long>())
                .Switch()
                .Where(_ => _isRunning == false)
                .Do(_ => _isRunning = true)
                .Log(_logger, LogLevel.Debug, "Processing unit monitoring pipeline...")
                .Select(_ => new UnitPipelineData { UnitKeyData = _unitKeyService.UnitKeyData.Clone(), Start = DateTimeOffset.Now })
                .WithLatestFrom(_settingsService.WhenValueChanged(ss => ss.AgentSettings), (unitPipelineData, agentSettings) =>
                {
                    // Each run stores the result of Clone rather than the settings object held by
                    // the settings service; the same applies to the monitoring settings below.
                    unitPipelineData.AgentSettings = agentSettings.Clone();
                    return unitPipelineData;
                })
                .WithLatestFrom(_settingsService.WhenValueChanged(ss => ss.MonitoringSettings), (unitPipelineData, monitoringSettings) =>
                {
                    unitPipelineData.MonitoringSettings = monitoringSettings.Clone();
                    return unitPipelineData;
                })
                .WithLatestFrom(_unitDataService.WhenValueChanged(uds => uds.Unit), (unitPipelineData, oldUnit) =>
                {
                    // The current unit can be null, and the null-conditional then leaves OldUnit
                    // null instead of throwing.
                    unitPipelineData.OldUnit = oldUnit?.Clone();
                    return unitPipelineData;
                })
                .Select(unitPipelineData => Observable.FromAsync(ct => _pingService.ProcessPipelineStepAsync(unitPipelineData, ct)))
                .Concat()
                .Select(unitPipelineData => Observable.FromAsync(ct => _accountService.ProcessPipelineStepAsync(unitPipelineData, ct)))
                .Concat()
                .Select(unitPipelineData => Observable.FromAsync(ct => _licenseService.ProcessPipelineStepAsync(unitPipelineData, ct)))
                .Concat()
                .Select(unitPipelineData => Observable.FromAsync(ct => _endpointDefenderService.ProcessPipelineStepAsync(unitPipelineData, ct)))
                .Concat()
                .Select(unitPipelineData => Observable.FromAsync(ct => _snmpDeviceService.ProcessPipelineStepAsync(unitPipelineData, ct)))
                .Concat()
                .Select(unitPipelineData => Observable.FromAsync(ct => _deviceService.ProcessPipelineStepAsync(unitPipelineData, ct)))
                .Concat()
                .Select(unitPipelineData => Observable.FromAsync(ct => _alertService.ProcessPipelineStepAsync(unitPipelineData, ct)))
                .Concat()
                .Select(unitPipelineData => Observable.FromAsync(ct => _unitDataService.ProcessPipelineStepAsync(unitPipelineData, ct)))
                .Concat()
                .Log(
                    _logger,
                    LogLevel.Debug,
                    "Processed unit monitoring pipeline ({totalMilliseconds:n0}ms).",
                    unitPipelineData => (DateTimeOffset.Now - unitPipelineData.Start).TotalMilliseconds)
                .Do(_ => _isRunning = false)
                .Subscribe();
            // Disposing the service disposes this subscription, which stops the timer and signals
            // the cancellation token of any step still in progress.
            RegisterForDispose(loopObservable);
        }
    }
}
