/*
 * Keeps the monitored unit's current state and runs its refresh cycle: probe devices, apply the
 * license, save to file, raise alerts, send to the Sink API and run integrations. A unit loaded
 * from the settings file seeds the state at construction. Reactive subscriptions then wait for the
 * app to reach ServicesStarting before starting background work: a one-time RST volume check,
 * license reapplication whenever the license file changes, and a unit refresh whenever the
 * registered EndpointDefenders change. The same refresh also runs as a pipeline step. Every stage
 * writes to the shared _unit instance, so ApplyLicense depends on Unit having been assigned first.
 */
using Newtonsoft.Json.Linq;
using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.Core;
using Valrator.Libraries.Core.Licensing;
using Valrator.Libraries.Core.Services;
using Valrator.Libraries.Model;
using Valrator.Libraries.WebApi.SinkApi;
using DynamicData.Binding;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Valrator.Libraries.Monitoring.Services
{
    public class UnitDataService : UnitPipelineServiceModelBase, IUnitDataService
    {
        /// <summary>
        /// Separate logger that gets one comma-separated line per created alert (type name, source
        /// key, message), apart from the main service log.
        /// </summary>
        private static readonly Logger alertLog = Logger.GetLogger("Alert");

        private readonly IAppStateService _appStateService;
        private readonly IUnitKeyService _unitKeyService;
        private readonly ISettingsService _settingsService;
        private readonly ISinkApiClientService _sinkApiClientService;
        private readonly IDeviceService _deviceService;
        private readonly IAlertService _alertService;
        private readonly ILicenseService _licenseService;
        private readonly IEndpointDefenderService _endpointDefenderService;
        private readonly ISsdpDiscoveryService _ssdpDiscoveryService;

        public UnitDataService(Logger logger, IAppStateService appStateService, IUnitKeyService unitKeyService, ISettingsService settingsService, ISinkApiClientService sinkApiClientService, IDeviceService deviceService, IAlertService alertService, ILicenseService licenseService, IEndpointDefenderService endpointDefenderService, ISsdpDiscoveryService ssdpDiscoveryService)
            : base(logger)
        {
            _appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
            _unitKeyService = unitKeyService ?? throw new ArgumentNullException(nameof(unitKeyService));
            _settingsService = settingsService ?? throw new ArgumentNullException(nameof(settingsService));
            _sinkApiClientService = sinkApiClientService ?? throw new ArgumentNullException(nameof(sinkApiClientService));
            _deviceService = deviceService ?? throw new ArgumentNullException(nameof(deviceService));
            _alertService = alertService ?? throw new ArgumentNullException(nameof(alertService));
            _licenseService = licenseService ?? throw new ArgumentNullException(nameof(licenseService));
            _endpointDefenderService = endpointDefenderService ?? throw new ArgumentNullException(nameof(endpointDefenderService));
            _ssdpDiscoveryService = ssdpDiscoveryService ?? throw new ArgumentNullException(nameof(ssdpDiscoveryService));

            // Load unit from file
            Unit = LoadUnitFromFile();
            // A load failure or missing file leaves Unit null; construction continues, and later
            // refreshes supply a unit from the device probe.
            if (Unit != null)
                _logger.Log(LogLevel.Notice, string.Format("Loaded unit: {0}", Unit));

            // WhenValueChanged with true emits the current AppState at once, so this fires even
            // when startup is already past ServicesStarting; Take(1) makes the RST check run at
            // most once per service lifetime.
            var app = _appStateService.WhenValueChanged(ss => ss.AppState, true)
                .Where(appState => appState >= AppState.ServicesStarting)
                .Take(1)
                .ObserveOn(Scheduler.Default)
                .Select(_ => Observable.FromAsync(ct => CheckMissingRstVolumeAsync(ct)))
                .Concat()
                .Subscribe();

            // The license stream does not emit its initial value, so ApplyLicense runs only on
            // real license-file changes; CombineLatest holds any change made before startup and
            // applies it once the startup gate emits.
            var license = _appStateService.WhenValueChanged(ss => ss.AppState, true)
                .Where(appState => appState >= AppState.ServicesStarting)
                .Take(1)
                .CombineLatest(_licenseService.WhenValueChanged(ls => ls.LicenseFile, false), (_, licenseFile) => licenseFile)
                .Subscribe(_ => ApplyLicense());

            // Each change to the registered EndpointDefenders starts a full refresh; Concat runs
            // those refreshes one after another instead of overlapping, and ApplyLicense runs
            // again after each one finishes.
            var big = _appStateService.WhenValueChanged(ss => ss.AppState, true)
                .Where(appState => appState >= AppState.ServicesStarting)
                .Take(1)
                .CombineLatest(_endpointDefenderService.WhenValueChanged(eds => eds.RegisteredEndpointDefenders, false), (_, reds) => reds)
                .Select(_ => Observable.FromAsync(ct => ProcessUnitAsync(ct)))
                .Concat()
                .Subscribe(_ => ApplyLicense());

            RegisterForDispose(app, license);
        }

        public override async Task<UnitPipelineData> ProcessPipelineStepAsync(UnitPipelineData unitPipelineData, CancellationToken cancelToken = default)
        {
            _logger.Log(LogLevel.Debug, string.Format("{0}: {1}", nameof(ProcessPipelineStepAsync), unitPipelineData));

            return await RunPipelineStepAsync(async (upd, ct) =>
            {
                try
                {
                    // The ping time from the pipeline data is stamped on the incoming unit before
                    // processing, so it is saved and sent with this cycle's data.
                    upd.Unit.PingTimestamp = upd.PingTimestamp;

                    // Uses the pipeline's own old and new units, so this path skips the device
                    // probe that the parameterless overload performs.
                    await ProcessUnitAsync(upd.OldUnit, upd.Unit, ct).ConfigureAwait(false);

                    // The downstream pipeline gets Unit?.Clone() rather than the live instance
                    // held by this service, or null when no unit is held.
                    upd.Unit = Unit?.Clone();
                }
                catch (Exception)
                {
                }

                return upd;
            }, unitPipelineData, cancelToken).ConfigureAwait(false);
        }

        /// <summary>
        /// The private setter routes through the base SetProperty; only the constructor's file load
        /// and ProcessUnitAsync assign it.
        /// </summary>
        public Unit Unit { get => _unit; private set => SetProperty(ref _unit, value); }
        private Unit _unit;

        /// <summary>
        /// Does nothing when no unit is loaded; a later SendUnitAsync can overwrite the status set
        /// here.
        /// </summary>
        public void SetStatus(UnitStatus status)
        {
            if (Unit != null)
                Unit.Status = status;
        }

        /// <summary>
        /// Passing nulls makes the old unit default to the current state and the new unit come from
        /// a fresh device probe.
        /// </summary>
        public Task ProcessUnitAsync(CancellationToken cancelToken = default) => ProcessUnitAsync(null, null, cancelToken);
        private async Task ProcessUnitAsync(Unit oldUnit, Unit newUnit, CancellationToken cancelToken = default)
        {
            _logger.Log(LogLevel.Debug, string.Format("{0}: {1} :: {2}", nameof(ProcessUnitAsync), oldUnit, newUnit));

            try
            {
                var sw = Stopwatch.StartNew();

                // Get unit
                oldUnit = oldUnit ?? _unit;
                // The device service receives the previous unit as its starting point; the probe
                // is skipped when the caller already supplied a new unit.
                newUnit = newUnit ?? await _deviceService.GetUnitAsync(oldUnit, cancelToken);
                // Must be assigned before ApplyLicense, which reads and changes _unit rather than
                // a parameter.
                Unit = newUnit;

                // Apply license after probing devices to update details
                ApplyLicense();

                // Save unit to file (note, other modules could write to the file outside of this function)
                SaveUnitFile(newUnit);

                // Check for any new alerts
                var alerts = await _alertService.CheckAlertsAsync(oldUnit, newUnit, cancelToken);
                // Alerts are logged twice: a readable line in the service log and a CSV-style line
                // in the alert log with CRLF normalized to LF.
                alerts.Do(a => _logger.Log(LogLevel.Notice, "Created alert: " + a.AlertTypeName + " - " + a.Message));
                alerts.Do(a => alertLog.Log(LogLevel.Notice, a.AlertTypeName + "," + a.SourceKey + "," + a.Message.Replace("\r\n", "\n")));

                // Send unit data to Sink API
                await SendUnitAsync(newUnit, cancelToken);

                // Send any new alerts to Sink API
                await _alertService.SendAlertsAsync(alerts, cancelToken);

                // With a valid license every new alert goes to integrations. Otherwise only
                // Expiration-category alerts are forwarded, so expiry notices still go out. When
                // there are none, integrations are skipped entirely.
                if (_licenseService.Validate())
                {
                    // Process any integrations
                    await _alertService.HandleIntegrationsAsync(newUnit, alerts, cancelToken);
                }
                else if (alerts.Any(a => a.AlertTypeCategory == AlertType.Categories.Expiration))
                {
                    var expiredAlerts = alerts.Where(a => a.AlertTypeCategory == AlertType.Categories.Expiration).ToList();
                    await _alertService.HandleIntegrationsAsync(newUnit, expiredAlerts, cancelToken);
                }
                           
                // Any exception in the steps above is logged once below and ends this cycle early,
                // so later steps such as sending or integrations are skipped for that run.
                sw.Stop();
                _logger.Log(LogLevel.Notice, string.Format("Processed the unit ({0:n0}ms).", sw.ElapsedMilliseconds));
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Error, ex, "Unable to process the unit.");
            }
        }

        /// <summary>
        /// Shares licensed ports greedily: the switch first, then EndpointDefenders in list order.
        /// Example with 48 licensed ports, a 24-port switch and defenders of 16, 16 and 8 ports:
        /// the switch leaves 24, the first defender leaves 8, the second (16) is skipped, and the
        /// third (8) still fits, leaving 0, so LicensePortsUsed is 48.
        /// </summary>
        private void ApplyLicense()
        {
            try
            {
                var licenseFile = _licenseService.LicenseFile;
                if (licenseFile != null)
                {
                    if (_licenseService.Validate(licenseFile, out var validationErrors))
                    {
                        // A license with no port count is treated as unlimited, so every switch
                        // and trusted defender gets licensed.
                        var availableLicensedPorts = licenseFile.License.Ports ?? int.MaxValue;

                        // If the switch is licensed, then apply it
                        if (_unit.Switch != null)
                        {
                            // Cleared before the check, so a device that no longer fits the
                            // remaining ports loses its licensed flag on this pass.
                            _unit.Switch.IsLicensed = false;
                            if (availableLicensedPorts >= _unit.Switch.Ports)
                            {
                                availableLicensedPorts -= _unit.Switch.Ports;
                                _unit.Switch.IsLicensed = true;
                                _logger.Log(LogLevel.Info, string.Format("Applied license to switch: {0} ({1} ports) ({2} remaining)", _unit.Switch.SerialNumber, _unit.Switch.Ports, availableLicensedPorts));
                            }
                        }

                        // Iterate all EndpointDefenders and apply ports
                        foreach (var ed in _unit.EndpointDefenders)
                        {
                            ed.IsLicensed = false;
                            // Untrusted defenders are never licensed and use none of the remaining
                            // ports.
                            if (availableLicensedPorts >= ed.Ports && ed.Status != EndpointDefenderStatus.Untrusted)
                            {
                                availableLicensedPorts -= ed.Ports;
                                ed.IsLicensed = true;
                                _logger.Log(LogLevel.Info, string.Format("Applied license to EndpointDefender: {0} ({1} ports) ({2} remaining)", ed.SerialNumber, ed.Ports, availableLicensedPorts));
                            }
                        }

                        _unit.LicenseName = licenseFile.License.Name;
                        _unit.LicenseCustomer = licenseFile.License.Customer;
                        _unit.LicenseDate = licenseFile.License.Date;
                        _unit.LicenseExpiration = licenseFile.License.Expiration;
                        _unit.LicenseFeatures = string.Join(",", licenseFile.License.Features);
                        // LicensePorts and LicensePortsUsed are updated only for port-limited
                        // licenses; an unlimited license leaves their earlier values as they were.
                        if (licenseFile.License.Ports != null)
                        {
                            _unit.LicensePorts = licenseFile.License.Ports;
                            // Ports is non-null inside this branch, so the fallback is never used;
                            // the result is licensed ports minus what is left.
                            _unit.LicensePortsUsed = (licenseFile.License.Ports ?? int.MaxValue) - availableLicensedPorts;
                        }

                        _logger.Log(LogLevel.Info, string.Format("Applied license: {0} ({1} ports remaining)", licenseFile.License, availableLicensedPorts));
                    }
                    else
                    {
                        // Zero or one error becomes a single InvalidOperationException; with more,
                        // each error becomes an inner exception, and the first catch below joins
                        // their messages into one log line.
                        if (validationErrors.Count <= 1)
                            throw new InvalidOperationException("The license is not valid. " + validationErrors.SingleOrDefault());
                        else
                            throw new AggregateException("The license is not valid.", validationErrors.Select(e => new InvalidOperationException(e)));
                    }
                }
                else
                {
                    // Without a license file, features and all licensed flags are cleared, but the
                    // name, customer, dates and port counts from an earlier license stay on the
                    // unit.
                    _unit.LicenseFeatures = null;

                    if (_unit.Switch != null)
                        _unit.Switch.IsLicensed = false;

                    _unit.EndpointDefenders.Do(ed => ed.IsLicensed = false);
                }
            }
            catch (AggregateException ex)
            {
                _logger.Log(LogLevel.Error, "Unable to apply the license. " + string.Join(" ", ex.InnerExceptions.Select(e => e.Message)));
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Error, "Unable to apply the license: " + ex.Message);
            }
        }

        private async Task SendUnitAsync(Unit unit, CancellationToken cancelToken = default)
        {
            var sw = Stopwatch.StartNew();

            try
            {
                // The request is keyed by the unit key from the key service, and the token is
                // passed to both the wrapper and the update call.
                await _sinkApiClientService.CallApiAsync<UnitApiClient>(client => client.UpdateAsync(_unitKeyService.UnitKey, unit, cancelToken), cancelToken).ConfigureAwait(false);

                // Status becomes Online only after a successful send; failures leave the previous
                // status unless the message marks the SinkApi as unavailable or outdated.
                unit.Status = UnitStatus.Online;
                _logger.Log(LogLevel.Notice, string.Format("Sent the unit data to the SinkApi ({0:n0}ms).", sw.ElapsedMilliseconds));
            }
            catch (HttpRequestException ex)
            {
                // Check if Sink API is unavailable or client is outdated
                if (ex.Message.Contains("service unavailable") || ex.Message.Contains("client outdated"))
                    unit.Status = UnitStatus.SinkApiOutdated;

                // Any other HTTP failure is logged and leaves the status as it was.
                _logger.Log(LogLevel.Error, ex, string.Format("Unable to send the unit data to the SinkApi: {0} ({1:n0}ms)", ex.Message, sw.ElapsedMilliseconds));
            }
            catch (Exception ex)
            {
                if (ex is System.AggregateException)
                {
                    var ae = (System.AggregateException)ex;
                    // An authentication failure reporting invalid credentials is logged as an
                    // invalid registration and returns early, without the generic log line below.
                    if (ae.InnerExceptions.Any(e => e is System.Security.Authentication.AuthenticationException && e.Message.Contains("invalid credentials")))
                    {
                        _logger.Log(LogLevel.Error, ex, string.Format("Unable to send the unit data to the SinkApi: invalid registration ({0:n0}ms)", sw.ElapsedMilliseconds));
                        return;
                    }
                }

                _logger.Log(LogLevel.Error, ex, string.Format("Unable to send the unit data to the SinkApi: {0} ({1:n0}ms)", ex.Message, sw.ElapsedMilliseconds));
            }
        }

        private Unit LoadUnitFromFile()
        {
            _logger.Log(LogLevel.Debug, nameof(LoadUnitFromFile));

            // Stays null if loading throws, so callers get null instead of an exception.
            Unit unit = null;

            try
            {
                // Upgrade unit in the event upgrading the product to a version with the new json structure
                unit = _settingsService.Load<Unit>(SettingsService.UnitFile, json => UpgradeUnit(json));

                // Check unit
                if (unit != null)
                    unit = CheckUnit(unit);
            }
            catch (Exception ex)
            {
                // Logged at Warn because the unit can be rebuilt from the next device probe.
                _logger.Log(LogLevel.Warn, ex, "Unable to load unit from file: " + ex.Message);
            }

            return unit;
        }

        private void SaveUnitFile(Unit unit)
        {
            _logger.Log(LogLevel.Debug, nameof(SaveUnitFile));

            try
            {
                // Save errors are logged at Warn and not rethrown, so a failed write does not stop
                // the rest of the refresh cycle.
                _settingsService.Save(unit, SettingsService.UnitFile);
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Warn, ex, "Unable to save unit to file: " + ex.Message);
            }
        }

        private JToken UpgradeUnit(JToken unitJson)
        {
            _logger.Log(LogLevel.Debug, nameof(UpgradeUnit));

            // Works on a deep clone so the token passed in is not modified; the cast throws if the
            // root is not a JSON object, and LoadUnitFromFile catches that.
            var newUnitJson = (JObject)unitJson.DeepClone();

            // Have no upgrades applied yet
            
            return newUnitJson;
        }
        
        /// <summary>
        /// Throws on null and otherwise returns the same instance unchanged; LoadUnitFromFile calls
        /// it only with a non-null unit.
        /// </summary>
        private Unit CheckUnit(Unit unit)
        {
            if (unit == null)
                throw new ArgumentNullException(nameof(unit));

            _logger.Log(LogLevel.Debug, string.Format("{0}: {1}", nameof(CheckUnit), unit));

            return unit;
        }

        // This function is intended to detect and stabilize the PCI9 RST Volume when no drives are seated. It only runs on
        // SSIQ units within 10 minutes of boot. After waiting 4 minutes it looks for the event id's 7001 and 7214 from the
        // "IAStorDataMgrSvc" service since the last boot; if found, the RST volume is considered missing and the server is
        // restarted, unless the previous reboot was already triggered by this function.
        private async Task CheckMissingRstVolumeAsync(CancellationToken cancelToken = default)
        {
            if (_unitKeyService.UnitType != Valrator.Libraries.Model.UnitType.ServerSwitchIQ)
            {
                _logger.Log(LogLevel.Warn, string.Format("Skip checking for RST event logs because the unit is not an SSIQ. UnitType: {0}", UnitUtility.GetUnitType()));
                return;
            }

            // Uptime comes from Environment.TickCount (milliseconds since start), and the boot
            // time is estimated by subtracting it from now.
            var uptime = TimeSpan.FromMilliseconds(Environment.TickCount);
            var bootTime = DateTime.Now - uptime;

            if (uptime > TimeSpan.FromMinutes(10))
            {
                _logger.Log(LogLevel.Warn, string.Format("Skip checking for RST event logs because system uptime is greater than 10 minutes. Uptime: {0} - Boot time: {1}", uptime, bootTime));
                return;
            }

            _logger.Log(LogLevel.Info, "Waiting 4 minutes to check for missing RST volume events in event log.");

            // The wait honours the token; cancelling it ends the check with an exception instead
            // of reading the event log.
            await Task.Delay(TimeSpan.FromMinutes(4), cancelToken).ConfigureAwait(false);

            using (var eventLog = new EventLog("Application"))
            {
                var rstEvents = eventLog.Entries.Cast<EventLogEntry>()
                    .Where(e => e.TimeGenerated > bootTime)
                    .Where(e => e.Source == "IAStorDataMgrSvc")
                    .ToList();

                // If event logs contain none of the RST event id's 7001 and 7214, then the RST volume exists and we don't need to proceed
                if (!rstEvents.Select(e => e.InstanceId & 0x3FFFFFFF).Any(id => id == 7001 || id == 7214))
                {
                    _logger.Log(LogLevel.Info, string.Format("No missing RST volume events detected in application event log since last boot: {0}", bootTime));

                    // A set LastRebootRst with no RST events means the previous reboot worked, so
                    // the marker is cleared.
                    if (_settingsService.MonitoringSettings.LastRebootRst != null)
                    {
                        _logger.Log(LogLevel.Warn, string.Format("Missing RST volume restored after initiating system reboot at {0}.", _settingsService.MonitoringSettings.LastRebootRst));
                        _settingsService.MonitoringSettings.LastRebootRst = null;
                    }

                    return;
                }

                // At this point, the RST volume has been determined missing
                _logger.Log(LogLevel.Warn, "Detected missing RST volume in application event log.");
                _logger.Log(LogLevel.Warn, string.Format("Recent RST event log entries ({0}): {1}", rstEvents.Count, te(rstEvents, "\t| ")));

                // The marker limits restarts to one in a row. Boot 1 detects the problem, sets the
                // marker and reboots. Boot 2 detects it again, clears the marker and does not
                // reboot. Boot 3 would reboot again.
                if (_settingsService.MonitoringSettings.LastRebootRst != null)
                {
                    _logger.Log(LogLevel.Warn, string.Format("Reboot cancelled because the last reboot at {0} was just triggered by this method.", _settingsService.MonitoringSettings.LastRebootRst));
                    _settingsService.MonitoringSettings.LastRebootRst = null;
                }
                else
                {
                    // The marker is set before starting shutdown.exe, because the restart ("-r -t
                    // 0", no delay) can end the process before any later step runs.
                    _settingsService.MonitoringSettings.LastRebootRst = DateTime.Now;
                    _logger.Log(LogLevel.Warn, "Rebooting system...");
                    Process.Start(new ProcessStartInfo("shutdown.exe", "-r -t 0") { CreateNoWindow = true, UseShellExecute = false, ErrorDialog = false });
                }
            }
        }

        /// <summary>
        /// Builds a text table for logging. It has a leading blank line, a header row, a dashes
        /// row, a blank line, one row per event, then a trailing blank line. Each row starts with
        /// the delimiter and joins its fields with it, so "\t| " gives lines like "\t|
        /// TimeGenerated\t| Source...". An empty list yields only the header lines.
        /// </summary>
        internal static string te(IList<EventLogEntry> events, string delim)
        {
            var sb = new StringBuilder();

            sb.AppendLine();
            sb.AppendLine(delim + string.Join(delim, new[] { "TimeGenerated", "Source", "InstanceId", "Message" }));
            sb.AppendLine(delim + string.Join(delim, new[] { "-------------", "------", "----------", "-------" }));
            sb.AppendLine();

            foreach (var e in events)
                sb.AppendLine(delim + string.Join(delim, new object[] { e.TimeGenerated, e.Source, e.InstanceId, e.Message }));
            
            sb.AppendLine();

            return sb.ToString();
        }
    }
}
