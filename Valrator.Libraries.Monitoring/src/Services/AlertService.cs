using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.Model;
using Valrator.Libraries.Monitoring.Integration;
using Valrator.Libraries.WebApi.SinkApi;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using static Valrator.Libraries.Switch.Model.MediaWatcher;

namespace Valrator.Libraries.Monitoring.Services
{
    /// <summary>
    /// Compares the unit of each monitoring run with the one before and raises the alerts of
    /// AlertType for what changed for the worse. What must be remembered between runs (trend
    /// counters, media watcher violations and camera defense events already reported, expiry
    /// notices given) is kept in AlertStates.json.
    /// </summary>
    public class AlertService : UnitPipelineServiceBase, IAlertService
    {
        /// <summary>
        /// Runs a condition must stay clear before it may alert again, so a condition that flaps
        /// within this window (e.g. 3 runs, 15 minutes at the default interval) alerts once.
        /// </summary>
        private const int TrendWindow = 3;

        /// <summary>
        /// Days before an expiry at which a notice is given, each once; 0 covers expired.
        /// </summary>
        private static readonly int[] ExpirationNoticeDays = { 60, 30, 14, 7, 1, 0 };

        /// <summary>
        /// The media watcher rule whose violations are PoE overloads; other rules are camera
        /// health rules named after their alert type.
        /// </summary>
        private static readonly string PoeOverloadRule = AlertType.PoeOverload.Name;

        /// <summary>
        /// Windows events of interest, by log (see AlertType.GetEventLogType).
        /// </summary>
        private static readonly IList<MonitoredEventLog> MonitoredEventLogs = new List<MonitoredEventLog>
        {
            new MonitoredEventLog
            {
                Name = "System",
                Events = new List<WindowsEventLogEvent>
                {
                    new WindowsEventLogEvent { Source = "Microsoft-Windows-Kernel-Power", EventId = 41 },
                    new WindowsEventLogEvent { Source = "Ntfs", EventId = 55 },
                    new WindowsEventLogEvent { Source = "BugCheck", EventId = 1001 },
                }
            }
        };

        private readonly IUnitKeyService _unitKeyService;
        private readonly ISinkApiClientService _sinkApiClientService;

        public AlertService(Logger logger, IUnitKeyService unitKeyService, ISinkApiClientService sinkApiClientService)
            : base(logger)
        {
            _unitKeyService = unitKeyService ?? throw new ArgumentNullException(nameof(unitKeyService));
            _sinkApiClientService = sinkApiClientService ?? throw new ArgumentNullException(nameof(sinkApiClientService));
        }

        /// <summary>
        /// Puts the account's unit fields (warranty and ApplianceDefense dates) on the unit read by
        /// the device step, so the expiry checks of the unit data step see them.
        /// </summary>
        public override async Task<UnitPipelineData> ProcessPipelineStepAsync(UnitPipelineData unitPipelineData, CancellationToken cancelToken = default)
        {
            return await RunPipelineStepAsync((upd, ct) =>
            {
                if (upd.Unit != null && upd.UnitFields != null)
                    upd.Unit.UnitFields = upd.UnitFields;
                return Task.FromResult(upd);
            }, unitPipelineData, cancelToken).ConfigureAwait(false);
        }

        #region CheckAlertsAsync

        public Task<IList<Alert>> CheckAlertsAsync(Unit oldUnit, Unit newUnit, CancellationToken cancelToken = default)
        {
            var alerts = new List<Alert>();
            var states = AlertStates.Load() ?? new AlertStates();

            CheckDisks(oldUnit, newUnit, alerts);
            CheckRaidArrays(oldUnit, newUnit, alerts);
            CheckPowerSupplies(newUnit, states, alerts);
            CheckOffline(newUnit, states, alerts);
            CheckExpirations(newUnit, states, alerts);
            CheckEventLogs(newUnit, states, alerts);
            return CheckSwitchAsync(newUnit, states, alerts, cancelToken);
        }

        /// <summary>
        /// Reads what the internal switch keeps of its own events: the media watcher violations
        /// when camera health is on, the camera defense ports and whitelist violations when
        /// camera defense is on.
        /// </summary>
        private async Task<IList<Alert>> CheckSwitchAsync(Unit unit, AlertStates states, List<Alert> alerts, CancellationToken cancelToken)
        {
            try
            {
                if (unit.Switch?.CameraHealthEnabled == true || unit.Switch?.CameraDefenseEnabled == true)
                {
                    using (var client = new Switch.SwitchClient())
                    {
                        if (unit.Switch.CameraHealthEnabled)
                        {
                            var mediaWatcher = await client.GetMediaWatcherAsync(cancelToken).ConfigureAwait(false);
                            CheckViolations(unit, mediaWatcher, states, alerts);
                        }

                        if (unit.Switch.CameraDefenseEnabled == true)
                        {
                            var cameraDefense = await client.GetCameraDefenseAsync(cancelToken).ConfigureAwait(false);
                            var whitelistViolations = await client.GetWhitelistViolationsAsync(cancelToken).ConfigureAwait(false);
                            CheckCameraDefense(unit, cameraDefense, whitelistViolations, states, alerts);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Error, ex, "Unable to read the media watcher or camera defense of the switch.");
            }

            states.Processed = DateTime.UtcNow;
            AlertStates.Save(states);
            return alerts;
        }

        private static void CheckDisks(Unit oldUnit, Unit newUnit, List<Alert> alerts)
        {
            var badStatuses = new[] { DiskStatus.Warning, DiskStatus.Error, DiskStatus.Failed, DiskStatus.Missing, DiskStatus.Offline };
            var disks = (newUnit.Disks ?? new List<Disk>()).ToList();
            // A disk of the last reading that is gone now is reported as missing.
            disks.AddRange((oldUnit?.Disks ?? new List<Disk>())
                .Where(od => od.Status != DiskStatus.Missing && disks.All(d => d.DiskKey != od.DiskKey))
                .Select(od => { var d = od.Clone(); d.Status = DiskStatus.Missing; d.StatusMessage = "The disk is no longer detected."; return d; }));

            foreach (var disk in disks.Where(d => badStatuses.Contains(d.Status)))
            {
                var oldDisk = oldUnit?.Disks?.FirstOrDefault(d => d.DiskKey == disk.DiskKey);
                if (oldDisk?.Status == disk.Status)
                    continue;
                alerts.Add(CreateAlert(newUnit, AlertType.DiskHealth, disk.DiskKey, null,
                    ("bay", disk.Bay), ("serial", disk.SerialNumber), ("status", disk.Status), ("message", disk.StatusMessage)));
            }
        }

        private static void CheckRaidArrays(Unit oldUnit, Unit newUnit, List<Alert> alerts)
        {
            var badStatuses = new[] { RaidArrayStatus.Broken, RaidArrayStatus.Degraded, RaidArrayStatus.Missing, RaidArrayStatus.Error };
            foreach (var raidArray in (newUnit.RaidArrays ?? new List<RaidArray>()).Where(r => badStatuses.Contains(r.Status)))
            {
                var oldArray = oldUnit?.RaidArrays?.FirstOrDefault(r => r.RaidArrayKey == raidArray.RaidArrayKey);
                if (oldArray?.Status == raidArray.Status)
                    continue;
                alerts.Add(CreateAlert(newUnit, AlertType.RaidHealth, raidArray.RaidArrayKey, null,
                    ("name", raidArray.Name), ("status", raidArray.Status), ("message", raidArray.StatusMessage)));
            }
        }

        private static void CheckPowerSupplies(Unit unit, AlertStates states, List<Alert> alerts)
        {
            foreach (var powerSupply in unit.PowerSupplies ?? new List<PowerSupply>())
            {
                if (Trend(null, null, states.PowerSupplyTrendCounts, powerSupply.PowerSupplyKey, powerSupply.Status != PowerSupplyStatus.Ok))
                {
                    alerts.Add(CreateAlert(unit, AlertType.PowerSupply, powerSupply.PowerSupplyKey, null,
                        ("outputWatts", powerSupply.OutputWatts), ("bay", powerSupply.Bay), ("status", powerSupply.Status), ("message", powerSupply.StatusMessage),
                        ("manufacturer", powerSupply.Manufacturer), ("model", powerSupply.ModelName), ("serial", powerSupply.SerialNumber), ("partNumber", powerSupply.PartNumber)));
                }
            }
        }

        /// <summary>
        /// The internal switch, the EndpointDefenders and the SNMP devices: a device that could not
        /// be read (switch Offline, devices marked Attention) is offline.
        /// </summary>
        private static void CheckOffline(Unit unit, AlertStates states, List<Alert> alerts)
        {
            var switchKey = AlertType.InternalSwitchOffline.AlertTypeId;
            if (unit.Switch != null && Trend(states.States, states.Trends, states.TrendCounts, switchKey, unit.Switch.Status == SwitchStatus.Offline))
            {
                alerts.Add(CreateAlert(unit, AlertType.InternalSwitchOffline, unit.Switch.SwitchKey, null,
                    ("model", unit.ModelName), ("serial", unit.SerialNumber), ("swIPAddress", unit.Switch.IPAddress)));
            }

            foreach (var ed in unit.EndpointDefenders ?? new List<EndpointDefender>())
            {
                if (Trend(states.EndpointDefenderOfflineStates, states.EndpointDefenderOfflineTrends, states.EndpointDefenderOfflineTrendCounts, ed.SerialNumber, ed.Status == EndpointDefenderStatus.Attention))
                {
                    alerts.Add(CreateAlert(unit, AlertType.EndpointDefenderOffline, ed.SerialNumber, null,
                        ("model", unit.ModelName), ("serial", unit.SerialNumber), ("edModel", ed.ModelName), ("edSerial", ed.SerialNumber), ("edIPAddress", ed.IPAddress)));
                }
            }

            foreach (var snmpDevice in unit.SnmpDevices ?? new List<SnmpDevice>())
            {
                if (Trend(states.SnmpDeviceOfflineStates, states.SnmpDeviceOfflineTrends, states.SnmpDeviceOfflineTrendCounts, snmpDevice.MacAddress, snmpDevice.Status == EndpointDefenderStatus.Attention))
                {
                    alerts.Add(CreateAlert(unit, AlertType.SnmpDeviceOffline, snmpDevice.MacAddress, null,
                        ("model", unit.ModelName), ("serial", unit.SerialNumber), ("edModel", snmpDevice.ModelName), ("edMac", snmpDevice.MacAddress), ("edIPAddress", snmpDevice.IPAddress)));
                }
            }
        }

        private static void CheckExpirations(Unit unit, AlertStates states, List<Alert> alerts)
        {
            states.License = CheckExpiration(unit, AlertType.LicenseExpiration, unit.LicenseExpiration, states.License, alerts);
            states.Warranty = CheckExpiration(unit, AlertType.WarrantyExpiration, unit.UnitFields?.OverrideWarrantyExpiration ?? unit.UnitFields?.WarrantyExpiration, states.Warranty, alerts);
            states.ApplianceDefenseLicense = CheckExpiration(unit, AlertType.ApplianceDefenseExpiration, unit.UnitFields?.OverrideApplianceDefenseExpiration ?? unit.UnitFields?.ApplianceDefenseExpiration, states.ApplianceDefenseLicense, alerts);
        }

        /// <summary>
        /// Gives a notice when the days left reach a notice day lower than the last one noticed,
        /// and returns the notice day reached (null while far from expiry or with no expiry).
        /// </summary>
        private static int? CheckExpiration(Unit unit, AlertType alertType, DateTime? expiration, int? lastNoticeDays, List<Alert> alerts)
        {
            if (expiration == null)
                return null;

            int daysLeft = (expiration.Value.Date - DateTime.Today).Days;
            int? noticeDays = ExpirationNoticeDays.Where(d => daysLeft <= d).Cast<int?>().LastOrDefault();
            if (noticeDays != null && (lastNoticeDays == null || noticeDays < lastNoticeDays))
            {
                string message = daysLeft < 0 ? $"expired on {expiration.Value:d}" : daysLeft == 0 ? "expires today" : $"expires in {daysLeft} day(s) on {expiration.Value:d}";
                alerts.Add(CreateAlert(unit, alertType, unit.UnitKey, null, ("message", message)));
            }
            return noticeDays;
        }

        /// <summary>
        /// Reports the monitored Windows events written since the last run (none on the first).
        /// </summary>
        private void CheckEventLogs(Unit unit, AlertStates states, List<Alert> alerts)
        {
            if (states.Processed == null)
                return;

            foreach (var monitoredEventLog in MonitoredEventLogs)
            {
                try
                {
                    using (var eventLog = new EventLog(monitoredEventLog.Name))
                    {
                        foreach (var entry in eventLog.Entries.Cast<EventLogEntry>().Where(e => e.TimeGenerated.ToUniversalTime() > states.Processed))
                        {
                            long eventId = entry.InstanceId & 0xFFFF;
                            if (monitoredEventLog.Events.Any(e => e.EventId == eventId && e.Source == entry.Source))
                                alerts.Add(CreateAlert(unit, AlertType.WindowsEvent, entry.Source, null, ("source", entry.Source), ("eventId", eventId), ("message", entry.Message)));
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.Log(LogLevel.Error, ex, "Unable to read the " + monitoredEventLog.Name + " event log.");
                }
            }
        }

        /// <summary>
        /// Reports each media watcher rule violation of the internal switch once: violations
        /// already reported are kept under its switch key in the states (string.Empty) and dropped
        /// when the switch no longer lists them.
        /// </summary>
        private static void CheckViolations(Unit unit, global::Valrator.Libraries.Switch.Model.MediaWatcher mediaWatcher, AlertStates states, List<Alert> alerts)
        {
            var current = (mediaWatcher?.MonitoringRules ?? new MonitoringRule[0])
                .Where(r => r.Violations != null)
                .SelectMany(r => r.Violations.Select(v => Tuple.Create(r.Name, v)))
                .ToList();
            var cameraHealth = states.CameraHealth.TryGetValue(string.Empty, out var ch) ? ch : new CameraHealthAlerts();
            var poeOverload = states.PoeOverload.TryGetValue(string.Empty, out var po) ? po : new PoeOverloadAlerts();
            bool IsPoeOverload(Tuple<string, MonitoringRule.Violation> violation) => string.Equals(violation.Item1, PoeOverloadRule, StringComparison.OrdinalIgnoreCase);

            foreach (var violation in current)
            {
                var lastEvents = IsPoeOverload(violation) ? poeOverload.LastEvents : cameraHealth.LastEvents;
                if (lastEvents.Any(e => e.Item1 == violation.Item1 && e.Item2.SwitchPort == violation.Item2.SwitchPort && e.Item2.ViolationNumber == violation.Item2.ViolationNumber && e.Item2.StartTime == violation.Item2.StartTime))
                    continue;

                var alertType = AlertType.AllAlertTypes.FirstOrDefault(t => t.Category == AlertType.Categories.IoT && string.Equals(t.Name, violation.Item1, StringComparison.OrdinalIgnoreCase));
                if (alertType == null)
                    continue;
                alerts.Add(CreateAlert(unit, alertType, unit.Switch.SwitchKey, violation.Item2.SwitchPort,
                    ("port", violation.Item2.SwitchPort), ("startTime", violation.Item2.StartTime), ("mediaType", violation.Item2.MediaType),
                    ("model", unit.Switch.ModelName), ("serial", unit.Switch.SerialNumber), ("ipAddress", unit.Switch.IPAddress)));
            }

            cameraHealth.LastEvents = current.Where(v => !IsPoeOverload(v)).ToList();
            poeOverload.LastEvents = current.Where(IsPoeOverload).ToList();
            states.CameraHealth[string.Empty] = cameraHealth;
            states.PoeOverload[string.Empty] = poeOverload;
        }

        /// <summary>
        /// Reports each camera defense event of the internal switch once. The last event of each
        /// port is kept under its switch key in the states (string.Empty): for the whitelist the newest
        /// violation reported, else the MAC (or, for floods, the start time) of the event; a port
        /// whose event is gone is cleared, so the event alerts again when it comes back.
        /// </summary>
        private static void CheckCameraDefense(Unit unit, global::Valrator.Libraries.Switch.Model.CameraDefense cameraDefense, global::Valrator.Libraries.Switch.Model.WhitelistViolations whitelistViolations, AlertStates states, List<Alert> alerts)
        {
            var last = states.CameraDefense.TryGetValue(string.Empty, out var cd) ? cd : new CameraDefenseAlerts();
            string sourceKey = unit.Switch.SwitchKey;

            foreach (var violation in (whitelistViolations?.IPAddressViolations ?? new List<global::Valrator.Libraries.Switch.Model.WhitelistViolation>()).OrderBy(v => v.Time))
            {
                if (!int.TryParse(violation.SwitchPort, out int port) || port < 0 || port >= CameraDefenseAlerts.maxPorts || violation.Time <= last.LastWhitelistEvents[port].Time)
                    continue;
                alerts.Add(CreateAlert(unit, AlertType.WhitelistViolation, sourceKey, port,
                    ("port", port), ("violationType", violation.ViolationType), ("source", violation.SourceAddress), ("destination", violation.DestinationAddress),
                    ("ipPort", violation.IPPort), ("ipProto", ((System.Net.Sockets.ProtocolType)violation.IPProtocol).ToString().ToUpperInvariant())));
                last.LastWhitelistEvents[port] = violation;
            }

            foreach (var port in (cameraDefense?.Ports ?? new List<global::Valrator.Libraries.Switch.Model.Port>()).Where(p => p.Number >= 0 && p.Number < CameraDefenseAlerts.maxPorts))
            {
                var devices = port.DevicesDiscovered ?? new List<global::Valrator.Libraries.Switch.Model.DiscoveredDevice>();
                var discovered = port.MacsDiscovered ?? new List<string>();
                var bound = port.MacsBound ?? new List<string>();
                string Vendor(string mac) => devices.FirstOrDefault(d => SameMac(d.MacAddress, mac))?.Vendor;

                // Device binding: a MAC other than the bound ones, or a bound MAC whose PoE state
                // does not match (a spoofed MAC).
                string unauthorized = bound.Count == 0 ? null : discovered.FirstOrDefault(m => !bound.Any(b => SameMac(b, m)));
                if (NewEvent(last.LastUnauthMacEvents, port.Number, unauthorized))
                    alerts.Add(CreateAlert(unit, AlertType.UnauthorizedDevice, sourceKey, port.Number,
                        ("port", port.Number), ("expected", string.Join(", ", bound)), ("detected", unauthorized), ("vendor", Vendor(unauthorized))));
                string spoofed = port.LockedPoeStateMismatch == true ? discovered.FirstOrDefault() : null;
                if (NewEvent(last.LastMacSpoofEvents, port.Number, spoofed))
                    alerts.Add(CreateAlert(unit, AlertType.MacSpoofing, sourceKey, port.Number, ("port", port.Number), ("detected", spoofed), ("vendor", Vendor(spoofed))));

                // Password protection: the password status the switch found for a device.
                foreach (var (alertType, lastEvents, status) in new[]
                {
                    (AlertType.DefaultPassword, last.LastDefaultPassEvents, "default"),
                    (AlertType.CommonPassword, last.LastCommonPassEvents, "common"),
                    (AlertType.ProhibitedPassword, last.LastProhibitedPassEvents, "prohibited"),
                })
                {
                    var device = devices.FirstOrDefault(d => d.PasswordStatus?.IndexOf(status, StringComparison.OrdinalIgnoreCase) >= 0);
                    if (NewEvent(lastEvents, port.Number, device?.MacAddress))
                        alerts.Add(CreateAlert(unit, alertType, sourceKey, port.Number, ("port", port.Number), ("mac", device.MacAddress), ("vendor", device.Vendor)));
                }

                // Floods: the switch gives the time a device's TCP connect (denial of service) or
                // authentication attempt (brute force) rate took off; a new time is a new attack.
                var tcpFlood = devices.FirstOrDefault(d => !string.IsNullOrEmpty(d.TcpConnectRateTime));
                if (NewEvent(last.LastTcpFloodEvents, port.Number, tcpFlood?.TcpConnectRateTime))
                    alerts.Add(CreateAlert(unit, AlertType.DenialOfServiceAttack, sourceKey, port.Number, ("mac", tcpFlood.MacAddress), ("ipAddress", tcpFlood.Ipv4Address), ("port", port.Number)));
                var authFlood = devices.FirstOrDefault(d => !string.IsNullOrEmpty(d.AuthAttemptRateTime));
                if (NewEvent(last.LastAuthFloodEvents, port.Number, authFlood?.AuthAttemptRateTime))
                    alerts.Add(CreateAlert(unit, AlertType.BruteForceAttack, sourceKey, port.Number, ("mac", authFlood.MacAddress), ("ipAddress", authFlood.Ipv4Address), ("port", port.Number)));
            }

            states.CameraDefense[string.Empty] = last;
        }

        /// <summary>
        /// Keeps the port's current event (null: none) and returns whether it is one not reported yet.
        /// </summary>
        private static bool NewEvent(string[] lastEvents, int port, string current)
        {
            bool isNew = current != null && current != lastEvents[port];
            lastEvents[port] = current;
            return isNew;
        }

        private static bool SameMac(string mac1, string mac2) =>
            string.Equals(IPUtility.CleanMac(mac1), IPUtility.CleanMac(mac2), StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Tracks one condition: it alerts when it appears with no trend running, then keeps the
        /// trend for TrendWindow clear runs before it may alert again. Returns whether to alert.
        /// </summary>
        private static bool Trend<TKey>(IDictionary<TKey, bool> states, IDictionary<TKey, bool> trends, IDictionary<TKey, int> trendCounts, TKey key, bool condition)
        {
            trendCounts.TryGetValue(key, out int count);
            bool alert = condition && count == 0;
            count = condition ? TrendWindow : Math.Max(0, count - 1);
            trendCounts[key] = count;
            if (states != null)
                states[key] = condition;
            if (trends != null)
                trends[key] = count > 0;
            return alert;
        }

        /// <summary>
        /// Builds an alert of the type for the unit, its text made from the type's template with
        /// each "{name}" replaced by its value.
        /// </summary>
        private static Alert CreateAlert(Unit unit, AlertType alertType, string sourceKey, int? sourcePort, params (string Name, object Value)[] values)
        {
            string message = alertType.Text;
            foreach (var value in values)
                message = message.Replace("{" + value.Name + "}", Convert.ToString(value.Value));

            return new Alert
            {
                AccountId = unit.AccountId,
                UnitId = unit.UnitId,
                AlertTypeId = alertType.AlertTypeId,
                Timestamp = DateTime.UtcNow,
                Message = message,
                SourceKey = sourceKey,
                SourcePort = sourcePort,
            };
        }

        #endregion

        #region SendAlertsAsync

        /// <summary>
        /// Sends each alert to the sink API; an alert that cannot be sent is logged and the rest
        /// are still sent.
        /// </summary>
        public async Task SendAlertsAsync(IList<Alert> alerts, CancellationToken cancelToken = default)
        {
            foreach (var alert in alerts)
            {
                try
                {
                    await _sinkApiClientService.CallApiAsync<AlertApiClient>(client => client.CreateAlertAsync(_unitKeyService.UnitKey, alert, cancelToken), cancelToken).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    _logger.Log(LogLevel.Error, ex, "Unable to send the alert to the SinkApi: " + alert);
                }
            }
        }

        #endregion

        #region HandleIntegrationsAsync

        /// <summary>
        /// Passes the alerts to each configured integration; one failing does not stop the others.
        /// </summary>
        public async Task HandleIntegrationsAsync(Unit unit, IList<Alert> alerts, CancellationToken cancelToken = default)
        {
            if (alerts == null || alerts.Count == 0)
                return;

            try
            {
                using (var solarWindsClient = new SolarWindsClient())
                    solarWindsClient.TriggerFromAlerts(alerts);
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Error, ex, "Unable to send the alerts to SolarWinds.");
            }

            try
            {
                using (var milestoneClient = new MilestoneClient())
                {
                    milestoneClient.InitializeConfiguration();
                    // The switch address in the alert descriptions is the unit's own switch;
                    // without one, none is looked up.
                    var switchIP = IPAddress.TryParse(unit?.Switch?.IPAddress, out var ip) ? ip : IPAddress.Any;
                    await milestoneClient.TriggerFromAlertsAsync(alerts, switchIP, cancelToken).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Error, ex, "Unable to send the alerts to Milestone.");
            }

            try
            {
                using (var syslogClient = new SyslogClient())
                    syslogClient.TriggerFromAlerts(alerts);
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Error, ex, "Unable to send the alerts to the Syslog server.");
            }
        }

        #endregion
    }
}
