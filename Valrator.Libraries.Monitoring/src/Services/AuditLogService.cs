/*
 * Periodically pulls audit log entries from the unit's switch and from each EndpointDefender over
 * their APIs, and writes them to a dedicated "Audit" log. The constructor builds a reactive timer
 * from the agent settings, and each tick runs CollectAuditLogsAsync. For each device,
 * GetLastAuditEntry supplies the timestamp to resume from, and ParseAuditEntries turns the API
 * text into entries. The _timeTracking dictionary, keyed by MAC address, is shared state between
 * polls. It holds the last timestamp seen per device.
 */
using DynamicData.Binding;
using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.CoreFramework.Services;
using Valrator.Libraries.Model;
using Valrator.Libraries.Monitoring.Switch;
using Valrator.Libraries.Switch.SwitchApi;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
namespace Valrator.Libraries.Monitoring.Services
{
    public class AuditLogService : FrameworkServiceBase, IAuditLogService
	{
		#region private members

		private readonly IUnitKeyService _unitKeyService;
		private readonly ISettingsService _settingsService;
		private readonly IUnitDataService _unitDataService;

		/// <summary>
		/// Created only for non-test units and left null otherwise. CollectAuditLogsAsync returns
		/// early for test units before reading it.
		/// </summary>
		private readonly IDictionary<string, DateTime> _timeTracking;
		/// <summary>Dedicated log for writing audit log entries.</summary>
		private readonly Logger _auditLog;

		/// <summary>
		/// Set and cleared only inside the constructor's pipeline, where it drops timer ticks that
		/// arrive while a collection is still running.
		/// </summary>
		private bool _isRunning;

		#endregion

		#region public constructors

		public AuditLogService(Logger logger, IUnitKeyService unitKeyService, ISettingsService settingsService, IUnitDataService unitDataService)
            : base(logger)
        {
			_unitKeyService = unitKeyService ?? throw new ArgumentNullException(nameof(unitKeyService));
			_settingsService = settingsService ?? throw new ArgumentNullException(nameof(settingsService));
			_unitDataService = unitDataService ?? throw new ArgumentNullException(nameof(unitDataService));

			// Test units get no audit logger and no collection timer.
			if (_unitKeyService.UnitType == UnitType.Test)
                return;

			_timeTracking = new Dictionary<string, DateTime>();
			_auditLog = Logger.GetLogger("Audit");

			// Logs will be collected at the specific interval which is obtained from the MonitorAgentSettings.
			IDisposable collectLogs = _settingsService.WhenValueChanged(ss => ss.AgentSettings, true)
				.Select(settings => settings.WhenValueChanged(s => s.AuditInterval, true))
				.Switch()
				.Select(interval => interval ?? TimeSpan.FromMinutes(5))
				.DistinctUntilChanged()
				.ObserveOn(Scheduler.Default)
				.Log(_logger, LogLevel.Debug, "Collecting audit logs every {interval}.")
				.Select(interval => interval != TimeSpan.Zero
					? Observable.Interval(interval)
					: Observable.Never<long>()
				)
				.Switch()
				.Where(_ => !_isRunning)
				.Do(_ => _isRunning = true)

				.Select(_ => Observable.FromAsync(async ct => await CollectAuditLogsAsync(ct)))
				.Concat()
				.Do(_ => _isRunning = false)
				.Subscribe();

			// Disposing the service disposes this subscription and stops the timer.
			RegisterForDispose(collectLogs);
		}


        #endregion

        #region public methods

		/// <summary>Collects and logs audit logs from switch &amp; all EPD devices.</summary>
		public async Task CollectAuditLogsAsync(CancellationToken cancelToken = default)
		{
			// Skips work when no unit data is loaded yet or the unit is a test unit.
			if (_unitDataService.Unit == null || _unitKeyService.UnitType == UnitType.Test)
				return;
			try
			{
				var sw = Stopwatch.StartNew();

				// The version is taken from the first space-separated token of the firmware string
				// with "v" removed. For example, "v1.7.2 build" gives 1.7.2, which passes the 1.7
				// check, while "v1.6" is skipped.
				if (_unitDataService.Unit.Switch != null && Version.Parse(_unitDataService.Unit.Switch.Firmware.Split(' ')[0].Replace("v", "")) >= new Version(1, 7))
				{
					// Switch firmware 1.7 and later supports audit logs natively.
					var logProperties = new Dictionary<object, object>
					{
						{ "model", _unitDataService.Unit.Switch.ModelName },
						{ "serial", _unitDataService.Unit.Switch.SerialNumber }
					};
					// Null when the device has no cached timestamp and no prior audit file entry
					// can be found.
					var lastEntry = GetLastAuditEntry(_unitDataService.Unit.Switch.MacAddress, logProperties);
					string? auditLog = null;
					using (var client = new SwitchClient())
						auditLog = await client.GetAuditLogsAsync(lastEntry, cancelToken);

					var entries = ParseAuditEntries(auditLog!);
					if (entries.Any())
					{
						// Remembers the newest timestamp so the next poll passes it as lastEntry
						// and resumes from there.
						_timeTracking[_unitDataService.Unit.Switch.MacAddress] = entries.Last().Timestamp;
						foreach (var entry in entries)
						{
							var msg = $"{entry.Timestamp},{entry.Username},{entry.Verb},{entry.ObjectName},{entry.MimeType}";
							if (!string.IsNullOrEmpty(entry.Parameters))
								msg += $"\n{entry.Parameters}";
							_auditLog.Log(LogLevel.Information, logProperties, msg);
						}
					}
					_logger.Log(LogLevel.Debug, $"Collected audit logs for the SSIQ switch ({sw.ElapsedMilliseconds:n0}ms).");
				}

				// EndpointDefenders are queried through the same client type, at the device's IP
				// and API port. The password is derived by hashing the unit's serial number.
				foreach (var ed in _unitDataService.Unit.EndpointDefenders)
				{
					var logProperties = new Dictionary<object, object>
					{
						{ "model", ed.ModelName },
						{ "serial", ed.SerialNumber }
					};
					var lastEntry = GetLastAuditEntry(ed.MacAddress, logProperties);
					string? auditLog = null;
					using (var client = new SwitchClient(new Uri($"https://{ed.IPAddress}:{EndpointDefenderService.EndpointDefenderApiPort}/"), "rma", HashEngine.HashSha256(_unitDataService.Unit.SerialNumber)))
						auditLog = await client.GetAuditLogsAsync(lastEntry, cancelToken);

					var entries = ParseAuditEntries(auditLog!);
					if (entries.Any())
					{
						_timeTracking[ed.MacAddress] = entries.Last().Timestamp;
						foreach (var entry in entries)
						{
							var msg = string.Join(",", entry.Timestamp, entry.Username, entry.Verb, entry.ObjectName, entry.MimeType);
							if (!string.IsNullOrEmpty(entry.Parameters))
								msg += $"\n{entry.Parameters}";
							// Unlike switch entries, these are logged at Debug level.
							_auditLog.Log(LogLevel.Debug, logProperties, msg);
						}
					}
				}
				sw.Stop();
				_logger.Log(LogLevel.Debug, $"Collected audit logs for {(_unitDataService.Unit.EndpointDefenders?.Count ?? 0)} EndpointDefender(s) ({sw.ElapsedMilliseconds:n0}ms).");
			}
			catch (Exception ex)
            {
				// Any failure, including cancellation, ends this run only; devices after the
				// failing one are not queried until the next tick.
				_logger.Log(LogLevel.Critical, ex, "Unable to collect audit logs.");
			}
		}

		#endregion

		#region private methods

		/// <summary>Gets the timestamp of the last audit log entry.</summary>
		private DateTime? GetLastAuditEntry(string macAddress, Dictionary<object, object> logProperties)
		{
			// A cached value, including DateTime.MinValue, is returned without reading the file.
			DateTime? lastEntry = !_timeTracking.ContainsKey(macAddress) ? (DateTime?)null : _timeTracking[macAddress];
			if (lastEntry != null)
				return lastEntry;
			else
				_timeTracking[macAddress] = DateTime.MinValue;

			var file = Logger.GetLogFileName("audit", logProperties);
			if (!File.Exists(file))
				return lastEntry;
			try
			{
				using (var fs = new FileStream(file, FileMode.Open))
				{
					string leftOverData = string.Empty;
					const int chunkSize = 256;
					var buffer = new byte[chunkSize];

					// The file is scanned backwards in 256-byte chunks. For a 600-byte file, reads
					// cover bytes 344–600, then 88–344, then 0–88, stopping early once a timestamp
					// is found.
					long offset = fs.Seek(0, SeekOrigin.End);
					do
					{
						long size = Math.Min(offset, chunkSize);
						offset = fs.Seek(-size, SeekOrigin.Current);

						long read = fs.Read(buffer, 0, (int)size);
						if (read > 0)
						{
							// Rewind back since we'll just read the file multiple times.
							fs.Seek(-read, SeekOrigin.Current);

							// Join with the last leftover data, when we read the last chunk of file.
							string text = Encoding.UTF8.GetString(buffer, 0, (int)read);
							string[] lines = (text + leftOverData).Replace("\r\n", "\n").Split(new[] { '\n' }, StringSplitOptions.None);

							// Reverse since we are reading the lines from the end of the file.
							Array.Reverse(lines);

							// Skip the last part of the array because that is generally the incomplete chunk
							// which we will process in the next iteration anyway.
							for (int i = 0; i < lines.Length - 1; i++)
							{
								var line = lines[i];
								// Lines wrapped in braces are skipped. Only lines whose first
								// comma-separated field parses as a UTC date count as entries.
								if (line.Length != 0 && !line.StartsWith("{") && !line.EndsWith("}"))
								{
									var parts = line.Split(',');
									// The search stops at the first such line from the end, which
									// is the newest entry.
									if (parts.Length > 0 && DateTime.TryParse(parts[0], null, System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal, out DateTime entry))
									{
										lastEntry = entry;
										break;
									}
								}
							}
							leftOverData = text;
						}
					} while (offset > 0 && !lastEntry.HasValue);
				}
			}
			catch (Exception ex)
			{
				_logger.Log(LogLevel.Critical, ex, "Unable to read existing audit logs.");
			}
			// Stores the found timestamp so later polls use the cache.
			if (lastEntry.HasValue)
				_timeTracking[macAddress] = lastEntry.Value;
			return lastEntry;
		}

		/// <summary>Parses an audit log stream returned by an API call and generates <see cref="AuditLogEntryDto"/>.</summary>
		private List<AuditLogEntryDto> ParseAuditEntries(string log)
		{
			if (log == null)
				throw new ArgumentNullException(nameof(log));
			string? line = null;
			var list = new List<AuditLogEntryDto>();
			using (var reader = new StringReader(log))
            {
				while ((line = reader.ReadLine()) != null)
                {
					// Each record starts with a timestamp line. Lines that are not dates are
					// skipped until the next one.
					if (DateTime.TryParse(line, null, System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal, out DateTime timestamp))
					{
						// The five lines after the timestamp are read in a fixed order: user,
						// verb, object, MIME type, parameters.
						list.Add(new AuditLogEntryDto
						{
							Timestamp = timestamp,
							Username = reader.ReadLine(),
							Verb = reader.ReadLine(),
							ObjectName = reader.ReadLine(),
							MimeType = reader.ReadLine(),
							Parameters = reader.ReadLine()
						});
						// Consumes one further line following each record.
						reader.ReadLine();
					}
				}
            }
			return list;
		}

		#endregion
	}
}
