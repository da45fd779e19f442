/*
 * Periodically polls MediaWatcher stream data from the local switch and from each configured
 * endpoint defender, keeping the latest reading per device in memory. Each reading also updates
 * per-stream health statistics and is appended to a spreadsheet on disk. A reactive pipeline built
 * in the constructor drives GatherAsync only after the application state reaches
 * WaitingForFailover, and only while the Enabled setting is on. Gathers are serialized and end
 * with housekeeping that drops stale snapshots and statistics and, once per UTC day, deletes
 * recording folders older than the retention period. The public methods read the in-memory caches,
 * change the settings, or push enable flags to the switches.
 */
using DynamicData.Binding;
using Newtonsoft.Json.Linq;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using Valrator.Libraries.Core.Services;
using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.CoreFramework.Services;
using Valrator.Libraries.Model;
using Valrator.Libraries.Monitoring.MediaHealth;
using Valrator.Libraries.Monitoring.Switch;
using Valrator.Libraries.Switch.Model;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Valrator.Libraries.Monitoring.Services
{
    /// <summary>
    /// Shared state is two concurrent dictionaries, written by the background gather and read by
    /// API callers. For an AgentDefender unit they stay null, as does _config.
    /// </summary>
    public class MediaWatcherService : FrameworkServiceBase, IMediaWatcherService
    {         
        /// <summary>
        /// With the 30-second polling interval, a device must miss about 20 consecutive polls (10
        /// min / 30 s) before its snapshot is groomed away.
        /// </summary>
        private static readonly TimeSpan SnapshotExpiration = TimeSpan.FromMinutes(10);
        private static readonly TimeSpan PollingInterval = TimeSpan.FromSeconds(30);

        private readonly IAppStateService _appStateService;     
        private readonly IUnitKeyService _unitKeyService;
        private readonly ISettingsService _settingsService;        
        private readonly IUnitDataService _unitDataService;
        private readonly MediaWatcherSettings _config;
        /// <summary>
        /// Keyed by source MAC, destination MAC and RTP payload type, compared through
        /// MediaHealthKey.EqualityComparer. Streams that differ only in SSRC therefore share one
        /// statistics entry.
        /// </summary>
        private readonly ConcurrentDictionary<MediaHealthKey, MediaHealthStatistics> _mediaHealthTracker;
        /// <summary>
        /// Holds one snapshot per device MAC; every successful gather overwrites that device's
        /// previous entry.
        /// </summary>
        private readonly ConcurrentDictionary<PhysicalAddress, MediaWatcherSnapshot> _snapshots;

        /// <summary>
        /// Set and cleared around each gather by the pipeline, so timer ticks that arrive while a
        /// gather is running are dropped instead of queued.
        /// </summary>
        private bool _isRunning;
        /// <summary>
        /// MinValue makes the first completed gather always run GroomRecordings, because its date
        /// never matches today's.
        /// </summary>
        private DateTime _lastRecordingGroom = DateTime.MinValue;

        /// <summary>
        /// Header row of each recording workbook. Its order must match the values appended in
        /// RecordSnapshot and the widths in FieldColumnWidths, entry for entry (11 each).
        /// </summary>
        private static readonly string[] FieldColumnNames = new string[]
        {
            "Timestamp", "Bitrate(bps)", "Sequence Error %", "Stream Name", "Source IP", "Destination IP", "Destination MAC", "Media Format", "Rtp Payload Type", "Transport Protocol", "Vendor"
        };

        private static readonly int[] FieldColumnWidths = new int[]
        {
            20, 12, 18, 40, 15, 15, 17, 14, 18, 19, 40
        };

        public MediaWatcherService(Logger logger, IAppStateService appStateService, IUnitKeyService unitKeyService, ISettingsService settingsService, IUnitDataService unitDataService) : base(logger)
        {
            _appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
            _unitKeyService = unitKeyService ?? throw new ArgumentNullException(nameof(unitKeyService));
            _unitDataService = unitDataService ?? throw new ArgumentNullException(nameof(unitDataService));
            _settingsService = settingsService ?? throw new ArgumentNullException(nameof(settingsService));

            // Returning here leaves _config and both caches null and subscribes to nothing, so no
            // gathering is ever scheduled on this unit type.
            if (_unitKeyService.UnitType == UnitType.AgentDefender) return;

            // Falls back to defaults when the settings service returns null, so _config is never
            // null past this point.
            _config = _settingsService.Load<MediaWatcherSettings>(SettingsService.MediaWatcherFile) ?? GetDefaultMediaWatcherSettings();
            _mediaHealthTracker = new ConcurrentDictionary<MediaHealthKey, MediaHealthStatistics>(new MediaHealthKey.EqualityComparer());
            _snapshots = new ConcurrentDictionary<PhysicalAddress, MediaWatcherSnapshot>();

            // The pipeline waits for the first app state at or above WaitingForFailover, then maps
            // each Enabled change to either 30 s or zero. DistinctUntilChanged avoids restarting
            // the timer when the value repeats. Switch replaces the previous timer: Interval ticks
            // while enabled, Never stops ticking while disabled. Concat runs the GatherAsync calls
            // one after another.
            var gatherMediaWatcherDataSubscription = _appStateService
                .WhenValueChanged(ss => ss.AppState)
                .Where(appState => appState >= AppState.WaitingForFailover)
                .Take(1)
                .CombineLatest(_config.WhenValueChanged(c => c.Enabled), (_, enabled) => enabled ? PollingInterval : TimeSpan.Zero)
                .DistinctUntilChanged()
                .ObserveOn(Scheduler.Default)
                .Log(_logger, LogLevel.Information, "Gathering MediaWatcher data every {interval}.")
                .Select(interval => interval != TimeSpan.Zero ? Observable.Interval(interval) : Observable.Never<long>())
                .Switch()
                .Where(_ => !_isRunning)
                .Do(_ => _isRunning = true)
                .Select(_ => Observable.FromAsync(ct => GatherAsync(ct)))
                .Concat()
                .Do(_ => _isRunning = false)
                .Subscribe();
            // Disposing the service tears down the timer and any pending gather subscription.
            RegisterForDispose(gatherMediaWatcherDataSubscription);
        }

        #region API
      
        /// <summary>
        /// Returns a copy of the keys, so callers can enumerate it while gathering changes the
        /// tracker.
        /// </summary>
        public IList<MediaHealthKey> GetMonitoredStreamKeys()
        {
            return _mediaHealthTracker.Keys.ToList();
        }

        /// <summary>
        /// A null key returns statistics for every tracked stream. A key that is not tracked
        /// returns an empty list rather than null.
        /// </summary>
        public IList<MediaHealthStatistics> GetMonitoredStreamStats(MediaHealthKey mediaHealthKey)
        {
            var stats = new List<MediaHealthStatistics>();
            if (mediaHealthKey != null)
            {
                MediaHealthStatistics health = null;
                if (_mediaHealthTracker.TryGetValue(mediaHealthKey, out health))
                {
                    stats.Add(health);
                }
            }
            else
            {
                stats.AddRange(_mediaHealthTracker.Values);
            }
            return stats;
        }

        #endregion API
               
        #region Aggregate Media Watcher

        /// <summary>
        /// Flattens the streams of every cached snapshot into one result, together with the current
        /// Enabled and RetentionDays settings. Snapshots older than 10 minutes have already been
        /// groomed, so only recently reachable devices contribute.
        /// </summary>
        public AggregateMediaWatcher GetAggregateMediaWatcher()
        {
            AggregateMediaWatcher result = new AggregateMediaWatcher();
            List<MediaWatcher.AudioStream> audioStreams = new List<MediaWatcher.AudioStream>();
            List<MediaWatcher.VideoStream> videoStreams = new List<MediaWatcher.VideoStream>();
            List<MediaWatcher.UnknownFormatStream> unknownStreams = new List<MediaWatcher.UnknownFormatStream>();     

            result.EnableMediaWatcher = _config.Enabled;
            result.RetentionDays = _config.RetentionDays;
            foreach (var snapshot in _snapshots.Values)
            {
                audioStreams.AddRange(snapshot.MediaWatcherData.AudioStreams);
                videoStreams.AddRange(snapshot.MediaWatcherData.VideoStreams);
                unknownStreams.AddRange(snapshot.MediaWatcherData.UnknownStreams);
            }
            result.AudioStreams = audioStreams.ToArray();
            result.VideoStreams = videoStreams.ToArray();
            result.UnknownStreams = unknownStreams.ToArray();

            return result;
        }

        /// <summary>
        /// Changing _config.Enabled also drives the polling pipeline, which observes the property
        /// through WhenValueChanged and starts or stops the timer.
        /// </summary>
        public void SetAggregateMediaWatcher(AggregateMediaWatcher aggregateMediaWatcher)
        {

            // The old value is captured before overwriting, so the caches are cleared only on an
            // enabled-to-disabled transition and not on every save while disabled.
            var wasEnabled = _config.Enabled;
            _config.Enabled = aggregateMediaWatcher.EnableMediaWatcher;
            _config.RetentionDays = aggregateMediaWatcher.RetentionDays;
            try
            {
                if (!_config.Enabled && wasEnabled)
                {
                    _mediaHealthTracker.Clear();
                    _snapshots.Clear();
                    _logger.Log(LogLevel.Information, "MediaWatcher gathering disabled.");
                }

                // The settings are saved and grooming is rerun at once, so a shorter RetentionDays
                // deletes old folders without waiting for the next day's gather. Errors here are
                // logged and rethrown, but _config has already been changed above.
                SaveMediaWatcherSettingsFile(_config);
                GroomRecordings();
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Error, ex, $"Unable to configure MediaWatcherMonitor.");
                throw;
            }           
        }

        /// <summary>
        /// Sends each requested enable flag to its device. The local switch is matched by its own
        /// MAC and contacted through the default SwitchClient. Every other entry is matched by MAC
        /// against the endpoint defenders, and entries that match nothing are skipped without a
        /// message.
        /// </summary>
        public async Task SetMonitoredSwitches(MonitoredSwitch[] switchArray)
        {

            int successfulSets = 0;
            // Credentials for endpoint defenders are the SHA-256 hash of the unit serial number,
            // paired with a fixed user name. GatherAsync derives them the same way.
            string _appliancePassword = _unitKeyService.SerialNumber;
            string password = HashEngine.HashSha256(_appliancePassword);
            string username = "rma";


            var switchList = switchArray.ToList();

            var mediaHealthFirmwareBaseline = new System.Version(1, 7);

            // The local switch is used only when its firmware is at least 1.7. The first
            // space-separated token of the firmware string, with "v" removed, is parsed as a
            // Version, so a first token of "v1.7" passes. A token that does not parse throws here,
            // and nothing catches it.
            if (_unitDataService.Unit.Switch != null && System.Version.Parse(_unitDataService.Unit.Switch.Firmware.Split(' ')[0].Replace("v", "")) >= mediaHealthFirmwareBaseline)
            {
                var localSwitchMac = PhysicalAddress.Parse(_unitDataService.Unit.Switch.MacAddress);
                // SingleOrDefault throws InvalidOperationException if two requested entries carry
                // the local switch's MAC.
                var switchToLocal = switchList.SingleOrDefault(x => x.Mac.Equals(localSwitchMac));
                if (switchToLocal != null)
                {
                    // The local entry is removed so the endpoint-defender loop below does not also
                    // try to match it.
                    switchList.Remove(switchToLocal);
                    using (var client = new SwitchClient()) {
                        try
                        {
                            await client.SetMediaWatcherAsync(new MediaWatcher() { EnableMediaWatcher = switchToLocal.EnableMediaWatcher });
                            successfulSets++;
                        }
                        catch (Exception ex)
                        {
                            _logger.Log(LogLevel.Error, ex, $"Unable to gather remote mediaWatcher status.");
                        }
                    }
                }
            }

            var targets = _unitDataService.Unit.EndpointDefenders;
            foreach (var switchMW in switchList)
            {
                // PhysicalAddress.Parse runs on every defender's MacAddress during the search. A
                // malformed address or a duplicate MAC throws out of this method, because these
                // calls are outside the per-client try.
                var endpointDefenderSwitch = targets.SingleOrDefault(x => PhysicalAddress.Parse(x.MacAddress).Equals(switchMW.Mac));
                if (endpointDefenderSwitch != null)
                {
                    using (var client = new SwitchClient(new Uri($"https://{endpointDefenderSwitch.IPAddress}:{EndpointDefenderService.EndpointDefenderApiPort}/"), username, password))
                    {
                        try
                        {
                            await client.SetMediaWatcherAsync(new MediaWatcher() { EnableMediaWatcher = switchMW.EnableMediaWatcher });
                            successfulSets++;
                        }
                        catch (Exception ex)
                        {
                            _logger.Log(LogLevel.Error, ex, $"Unable to gather remote mediaWatcher status.");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reports the enable flag each cached device returned in its last snapshot; devices
        /// without a fresh snapshot are absent from the list.
        /// </summary>
        public IList<MonitoredSwitch> GetMonitoredSwitches()
        {

            var result = new List<MonitoredSwitch>();
            foreach (var snap in _snapshots.Values)
            {
                var t = new MonitoredSwitch() { Mac = snap.MediaWatcherMac,  EnableMediaWatcher=snap.MediaWatcherData.EnableMediaWatcher};
                result.Add(t);
            }
                

            return result;
        }

        /// <summary>
        /// A failure on any single device is logged and skipped, so one unreachable device does not
        /// stop the others from being read. Snapshots are stored under the device's MAC and then
        /// recorded to disk and statistics.
        /// </summary>
        public async Task GatherAsync(CancellationToken cancelToken = default)
        {

            string _appliancePassword = _unitKeyService.SerialNumber;
            string password = HashEngine.HashSha256(_appliancePassword);
            string username = "rma";

            var sw = Stopwatch.StartNew();

            var targets = _unitDataService.Unit.EndpointDefenders;
            // The count covers devices attempted, not devices that succeeded: three defenders plus
            // an eligible local switch reports 4, even if every request fails.
            var targetCount = targets.Count;

            var mediaHealthFirmwareBaseline = new System.Version(1, 7);

            if (_unitDataService.Unit.Switch != null && System.Version.Parse(_unitDataService.Unit.Switch.Firmware.Split(' ')[0].Replace("v", "")) >= mediaHealthFirmwareBaseline)
            {
                targetCount++;
                using (var client = new SwitchClient())
                {
                    try
                    {
                        // The overview call is needed only to learn the local switch's MAC, which
                        // keys its snapshot. Remote devices use the MAC stored for them instead.
                        var overview = await client.GetOverviewAsync(cancelToken);
                        var mediaWatcher = await client.GetMediaWatcherAsync(cancelToken);
                        var snapshot = new MediaWatcherSnapshot()
                        {
                            MediaWatcherData = mediaWatcher,
                            CaptureTime = DateTime.UtcNow,
                            MediaWatcherMac = PhysicalAddress.Parse(overview.System.Mac)
                        };
                        // The cache is updated before RecordSnapshot, so an error while writing
                        // recordings does not hide the new data from API callers.
                        _snapshots[snapshot.MediaWatcherMac] = snapshot;
                        RecordSnapshot(snapshot);
                    }
                    catch (Exception ex)
                    {
                        _logger.Log(LogLevel.Error, ex, $"Unable to gather local mediaWatcher status.");
                    }
                }
            }

            foreach (var target in targets)
            {
                using (var client = new SwitchClient(new Uri($"https://{target.IPAddress}:{EndpointDefenderService.EndpointDefenderApiPort}/"), username, password))
                {
                    try
                    {
                        
                        var mediaWatcher = await client.GetMediaWatcherAsync(cancelToken);
                    
                     
                        var snapshot = new MediaWatcherSnapshot()
                        {
                            MediaWatcherData = mediaWatcher,
                            CaptureTime = DateTime.UtcNow,
                            MediaWatcherMac = PhysicalAddress.Parse(target.MacAddress)
                        };
                        _snapshots[snapshot.MediaWatcherMac] = snapshot;
                        RecordSnapshot(snapshot);
                    }
                    catch (Exception ex)
                    {
                        _logger.Log(LogLevel.Error, ex, $"Unable to gather remote mediaWatcher status.");
                    }
                }
            }          
             

            // Both the elapsed time and the count are logged before housekeeping, so grooming time
            // is not included.
            _logger.Log(LogLevel.Information, $"MediaWatcher gather completed for {targetCount} devices ({sw.ElapsedMilliseconds:n0}ms).");

            // Housekeeping
            GroomExpiredSnapshots();
            GroomExpiredHealthStatistics();
            // Compares UTC calendar dates, so folder grooming runs at most once per UTC day during
            // normal polling.
            if (DateTime.UtcNow.Date != _lastRecordingGroom.Date)
                GroomRecordings();
        }

        #endregion

        #region Recording

        /// <summary>
        /// Deletes date folders under LocalApplicationData\Valrator\MediaHealth whose yyyyMMdd name
        /// plus RetentionDays falls before now. With RetentionDays 7, a folder is removed once more
        /// than seven days have passed since the start of its date. Folders with other names are
        /// left alone.
        /// </summary>
        private void GroomRecordings()
        {
            // The timestamp is set before the early return, so a missing recordings folder still
            // counts as today's grooming.
            _lastRecordingGroom = DateTime.UtcNow;
            var tgtFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            var mediaHealthFolder = "Valrator\\MediaHealth";
            var pathFullName = Path.Combine(tgtFolder, mediaHealthFolder);
            if (!Directory.Exists(pathFullName)) return;

            // Deletions are collected first and performed after enumeration, so the directory
            // being enumerated is not modified mid-walk.
            List<string> toDeleteDateFolders = new List<string>();
            foreach (var dateFolder in Directory.EnumerateDirectories(pathFullName))
            {
                if (DateTime.TryParseExact(Path.GetFileName(dateFolder), "yyyyMMdd", new CultureInfo("en-US"), DateTimeStyles.AssumeUniversal, out DateTime folderDate))
                {
                    if (folderDate + TimeSpan.FromDays(_config.RetentionDays) < _lastRecordingGroom)
                    {
                        toDeleteDateFolders.Add(dateFolder);                            
                    }
                }
            }
            foreach (var dateFolder in toDeleteDateFolders)
            {
                // EnumerateDirectories returns absolute paths, so Path.Combine yields dateFolder
                // itself.
                var fullName = Path.Combine(pathFullName, dateFolder);
                _logger.Log(LogLevel.Information, "Groom recordings removing date folder: " + dateFolder);
                try {
                    // Recursive delete removes the media-type, MAC and workbook files under the
                    // date. A failure is logged, and the folder is retried at the next daily
                    // groom.
                    Directory.Delete(fullName, true);
                }
                catch (Exception ex)
                {
                    _logger.Log(LogLevel.Error, ex, "Unable to delete Media Watcher recording folder: " + dateFolder);
                }                      
            }
        }       

        #endregion Recording
     
        #region Housekeeping

        /// <summary>
        /// The keys are materialized before removal, so the concurrent dictionary is not modified
        /// while the query runs. What counts as expired is decided by
        /// MediaHealthStatistics.Expired.
        /// </summary>
        private void GroomExpiredHealthStatistics()
        {
            var currentTime = DateTime.UtcNow;
            var expiredHealthStats = _mediaHealthTracker.Where(x=>x.Value.Expired(currentTime)).Select(entry => entry.Key).ToList();            
            foreach (var expiredHealthStat in expiredHealthStats)
            {
                _logger.Log(LogLevel.Debug, $"Removing Health stats for {expiredHealthStat.SourceMac}->{expiredHealthStat.DestinationMac}:{expiredHealthStat.RtpPayloadType}.");
                _mediaHealthTracker.TryRemove(expiredHealthStat);
            }
        }

        /// <summary>
        /// Drops snapshots captured more than SnapshotExpiration ago, so devices that stop
        /// answering disappear from the aggregate and switch views.
        /// </summary>
        private void GroomExpiredSnapshots()
        {
            DateTime currentTime = DateTime.UtcNow;
            var snapInCache = new List<PhysicalAddress>();
            foreach (var snapshotInCache in _snapshots)
            {
                var age = currentTime - snapshotInCache.Value.CaptureTime;
                if (age > SnapshotExpiration)
                {
                    snapInCache.Add(snapshotInCache.Key);
                }
            }
            // TryRemove tolerates a key that is already gone, for example one removed when
            // SetAggregateMediaWatcher cleared the cache.
            snapInCache.ForEach(i => _snapshots.TryRemove(i));
        }

        /// <summary>
        /// For every stream in the snapshot, this updates its health statistics and appends one row
        /// to a workbook. The workbook path is MediaHealth\yyyyMMdd\{video|audio|unknown}\{source
        /// MAC}\{SSRC}.xlsx. Each stream is handled in its own try, so one bad stream or locked
        /// file does not stop the rest.
        /// </summary>
        private void RecordSnapshot(MediaWatcherSnapshot mediaWatcherSnapshot)
        {
            var tgtFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            var mediaHealthFolder = "Valrator\\MediaHealth";
            // CaptureTime is UTC, so recordings are grouped by UTC date, matching the names
            // GroomRecordings parses.
            var dateFolder = mediaWatcherSnapshot.CaptureTime.ToString("yyyyMMdd");

            Dictionary<string, MediaWatcher.MediaStream[]> mediaTypeMap = new Dictionary<string, MediaWatcher.MediaStream[]>();
            mediaTypeMap["video"] = mediaWatcherSnapshot.MediaWatcherData.VideoStreams;
            mediaTypeMap["audio"] = mediaWatcherSnapshot.MediaWatcherData.AudioStreams;
            mediaTypeMap["unknown"] = mediaWatcherSnapshot.MediaWatcherData.UnknownStreams;

            foreach (var mediaStreamSet in mediaTypeMap)
            {
                foreach (var mediaStream in mediaStreamSet.Value)
                {
                    try
                    {
                        var key = new MediaHealthKey() { SourceMac = mediaStream.mac, DestinationMac = mediaStream.destinationMac, RtpPayloadType = mediaStream.rtpPayloadType };
                        // The source and destination IP addresses are overwritten with each
                        // sample, so the statistics show the most recently seen addresses for the
                        // key.
                        var mediaHealthStat = _mediaHealthTracker.GetOrAdd(key, new MediaHealthStatistics(key));
                        mediaHealthStat.AddSample(mediaStream.ssrc, mediaStream.sequenceErrorPercentage, mediaStream.bitRate, mediaWatcherSnapshot.CaptureTime);
                        mediaHealthStat.SourceIpAddress = mediaStream.sourceIpAddress;
                        mediaHealthStat.DestinationIpAddress = mediaStream.destinationIpAddress;

                        var sourceMacFolder = mediaStream.mac.ToString();
                        // SSRC formatted as eight uppercase hex digits, so an SSRC of 255 is
                        // written to 000000FF.xlsx.
                        string streamFilename = $"{mediaStream.ssrc:X8}";
                        var pathFullName = Path.Combine(tgtFolder, mediaHealthFolder, dateFolder, mediaStreamSet.Key, sourceMacFolder);
                        Directory.CreateDirectory(pathFullName);

                        var path = $@"{pathFullName}\{streamFilename}.xlsx";

                        var fileInfo = new FileInfo(path);
                        List<string> values = new List<string>();
                        values.Add(mediaWatcherSnapshot.CaptureTime.ToString("s"));
                        values.Add(mediaStream.bitRate.ToString());
                        values.Add(mediaStream.sequenceErrorPercentage.ToString());
                        using (ExcelPackage excelPackage = new ExcelPackage(fileInfo))
                        {

                            ExcelWorksheet worksheet = null;
                            // A workbook with no worksheets is new. It gets the header row in row
                            // 1, the column widths and left alignment, and its first data row also
                            // carries the stream's descriptive fields.
                            if (excelPackage.Workbook.Worksheets.Count == 0)
                            {

                                // Create Headers and format cells
                                worksheet = excelPackage.Workbook.Worksheets.Add("Data Recording");

                                var headerCellCol = 1;

                                foreach (string columnName in FieldColumnNames)
                                {
                                    worksheet.SetValue(1, headerCellCol++, columnName);
                                }

                                headerCellCol = 1;

                                foreach (int columnWidth in FieldColumnWidths)
                                {
                                    worksheet.Column(headerCellCol).Width = columnWidth;
                                    worksheet.Column(headerCellCol).Style.HorizontalAlignment = ExcelHorizontalAlignment.Left;
                                    headerCellCol++;
                                }

                                // These eight fields complete the 11 header columns, but they are
                                // written only on the row that creates the workbook. Later rows
                                // hold just timestamp, bitrate and sequence error.
                                values.Add(mediaStream.CanonicalName);
                                values.Add(mediaStream.sourceIpAddress.ToString());
                                values.Add(mediaStream.destinationIpAddress.ToString());
                                values.Add(mediaStream.destinationMac.ToString());
                                values.Add(mediaStream.mediaFormat);
                                values.Add(mediaStream.rtpPayloadType.ToString());
                                values.Add(mediaStream.transportProtocol.ToString());
                                values.Add(mediaStream.vendor.ToString());
                            }
                            else
                            {
                                // Existing workbooks reuse the worksheet at index 1 rather than
                                // looking it up by name.
                                worksheet = excelPackage.Workbook.Worksheets[1];
                            }

                            // Despite its name, addColumn is a row index: it scans column 1
                            // downward from row 2 and stops at the first row with no timestamp.
                            var addColumn = 2;
                            while (worksheet.GetValue(addColumn, 1) != null)
                            {
                                addColumn++;
                            }

                            var fieldCellCol = 1;
                            // Values are written left to right across that row, starting at column
                            // 1.
                            foreach (var value in values)
                            {
                                worksheet.SetValue(addColumn, fieldCellCol++, value);
                            }
                          
                            // Saving after each row keeps the file complete if a later stream or
                            // gather fails. The package is reopened for every sample.
                            excelPackage.Save();

                        }


                    }
                    catch (Exception ex)
                    {
                        _logger.Log(LogLevel.Error, ex, "Unable to record data for mediaWatcher stream.");
                    }
                }
            }

        }

        #endregion Housekeeping

        #region Settings
        /// <summary>
        /// Returns null both when no file exists and when loading throws; the exception is logged
        /// as a warning rather than propagated.
        /// </summary>
        private MediaWatcherSettings LoadMediaWatcherSettingsFromFile()
        {

            _logger.Log(LogLevel.Trace, "LoadMediaWatcherSettingsFromFile");

            MediaWatcherSettings settings = null;
            try
            {
                // The upgrade callback receives the raw JSON before it is deserialized.
                settings = _settingsService.Load<MediaWatcherSettings>(SettingsService.MediaWatcherFile, json => UpgradeMediaWatcherSettings(json));
                if (settings != null)
                {
                    settings = CheckMediaWatcherSettings(settings);
                }
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Warning, ex, "Unable to load unit from file: " + ex.Message);
            }

            return settings;
        }

        /// <summary>
        /// Errors are logged as warnings and swallowed, so callers such as SetAggregateMediaWatcher
        /// still succeed when the file cannot be written.
        /// </summary>
        private void SaveMediaWatcherSettingsFile(MediaWatcherSettings settings)
        {
            _logger.Log(LogLevel.Trace, "SaveMediaWatcherSettingsFile");
            try
            {
                // Settings equal to a fresh default instance (by MediaWatcherSettings.Equals) are
                // saved as null, as is a null argument.
                _settingsService.Save<MediaWatcherSettings>((settings != null && !settings.Equals(GetDefaultMediaWatcherSettings())) ? settings : null, SettingsService.MediaWatcherFile);
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Warning, ex, "Unable to save unit to file: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns a deep copy unchanged. The cast throws if the stored JSON root is not an object.
        /// </summary>
        private JToken UpgradeMediaWatcherSettings(JToken mediaWatcherSettingsJson)
        {
            var mediaWatcherSettings = (JObject)mediaWatcherSettingsJson.DeepClone();
            return mediaWatcherSettings;
        }

        /// <summary>
        /// Throws on null and otherwise logs the settings at Trace level, returning the same
        /// instance.
        /// </summary>
        private MediaWatcherSettings CheckMediaWatcherSettings(MediaWatcherSettings mediaWatcherSettings)
        {
            if (mediaWatcherSettings == null)
            {
                throw new ArgumentNullException(nameof(mediaWatcherSettings));
            }

            _logger.Log(LogLevel.Trace, $"{nameof(CheckMediaWatcherSettings)}: {mediaWatcherSettings}");

            return mediaWatcherSettings;
        }

        /// <summary>
        /// Default values come entirely from MediaWatcherSettings' own initializers, and this
        /// instance is also the comparison baseline in SaveMediaWatcherSettingsFile.
        /// </summary>
        private MediaWatcherSettings GetDefaultMediaWatcherSettings()
        {
            return new MediaWatcherSettings()
            {                
            };
        }

        #endregion
    }
}
