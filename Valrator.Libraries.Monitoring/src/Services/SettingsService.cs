/*
 * Keeps two settings objects for a monitoring agent, loads them from JSON files in the application
 * directory and keeps them current. Agent settings come first from the file or defaults. They are
 * then refreshed from a remote settings API: once when the app initializes, on a timer once it has
 * started, whenever the watched agent file changes, and on demand through SetSinkApiUriAsync.
 * Every refresh goes through LoadAgentSettingsAsync, which uses a single-slot semaphore to
 * serialize file writes and property assignment. Monitoring settings are loaded once and saved
 * back to their file whenever their serialized content changes.
 */
namespace Valrator.Libraries.Monitoring.Services
{
    using DynamicData.Binding;
    using Ninject;
    using Valrator.Libraries.Core;
    using Valrator.Libraries.Core.Services;
    using Valrator.Libraries.Core.Settings;
    using Valrator.Libraries.CoreFramework;
    using Valrator.Libraries.CoreFramework.Services;
    using Valrator.Libraries.Model;
    using Valrator.Libraries.WebApi;
    using Valrator.Libraries.WebApi.SinkApi;
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Http;
    using System.Reactive;
    using System.Reactive.Concurrency;
    using System.Reactive.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Threading.Tasks;

    public class SettingsService : FrameworkServiceModelBase, ISettingsService
    {
        /// <summary>
        /// Names of the settings files; Load and Save resolve these relative names against the
        /// application base directory.
        /// </summary>
        public static readonly string MonitorAgentFile = "MonitorAgent.json";
        public static readonly string MonitoringFile = "Monitoring.json";
        public static readonly string UnitFile = "Unit.json";
        public static readonly string LicenseFile = "License.json";
        public static readonly string EndpointDefendersFile = "EndpointDefenders.json";
        public static readonly string SnmpDevicesFile = "SnmpDevices.json";

        public static readonly string ActivationFile = "Activation.json";
        public static readonly string MediaWatcherFile = "MediaWatcherMonitor.json";

        private readonly IKernel _kernel;
        private readonly IAppStateService _appStateService;
        private readonly IUnitKeyService _unitKeyService;
        /// <summary>
        /// Watches only the agent settings file in the base directory; it raises no events until
        /// the app reaches Started, and SaveAgentSettingsFile mutes it while writing.
        /// </summary>
        private readonly FileSystemWatcher _fileSystemWatcher;
        /// <summary>
        /// Created with one slot, so it acts as an async lock around loading, saving and assigning
        /// AgentSettings.
        /// </summary>
        private readonly SemaphoreSlim _semaphore;
        private MonitorAgentSettings _agentSettings;
        private MonitoringSettings _monitoringSettings;

        /// <summary>
        /// MonitoringSettings is assigned before AgentSettings and before any API load, so the
        /// proxy it may carry is available to LoadAgentSettingsFromApiDirectAsync. Both properties
        /// fall back to defaults when their file is missing or fails to load.
        /// </summary>
        public SettingsService(IKernel kernel, Logger logger, IAppStateService appStateService, IUnitKeyService unitKeyService)
            : base(logger)
        {
            _kernel = kernel ?? throw new ArgumentNullException(nameof(kernel));
            _appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
            _unitKeyService = unitKeyService ?? throw new ArgumentNullException(nameof(unitKeyService));

            _fileSystemWatcher = new FileSystemWatcher(AppDomain.CurrentDomain.BaseDirectory, MonitorAgentFile);
            _semaphore = new SemaphoreSlim(1, 1);

            MonitoringSettings = LoadMonitoringSettingsFromFile()
                ?? GetDefaultMonitoringSettings();
            _logger.Log(LogLevel.Debug2, $"Loaded Monitoring settings: {MonitoringSettings}");

            // Load the initial agent settings, but do it synchronously so that any settings need to
            // be up-to-date before things start purely from public variables.
            AgentSettings = LoadAgentSettingsFromFile()
                ?? GetDefaultAgentSettings();
            _logger.Log(LogLevel.Debug2, $"Loaded MonitorAgent settings: {AgentSettings}");

            // Register for AppState.Initialized to load initial settings asynchronously.
            var loadFromApiDirectAsync = _appStateService.WhenValueChanged(ss => ss.AppState)
                .Where(appState => appState >= AppState.Initialized)
                .Take(1)
                .Log(_logger, LogLevel.Debug, "Loading initial MonitorAgent settings from API...")
                .Select(_ =>
                    Observable.FromAsync(ct =>
                        LoadAgentSettingsAsync(c => LoadAgentSettingsFromApiDirectAsync(AgentSettings.SinkApiUri, c), ct)))
                .Concat()
                .Where(settings => settings != null)
                .Log(_logger, LogLevel.Debug2, "Loaded initial MonitorAgent settings from API: {settings}")
                .Subscribe();

            // Register to reload settings periodically.
            var reloadFromApiClientPeriodically = _appStateService.WhenValueChanged(ss => ss.AppState)
                .Where(appState => appState >= AppState.Started)
                .Take(1)
                .CombineLatest(
                    this.WhenValueChanged(ss => ss.AgentSettings)
                        .Select(settings => settings.WhenValueChanged(s => s.SettingsInterval))
                        .Switch(),
                    (_, interval) => interval ?? TimeSpan.FromMinutes(5))
               .DistinctUntilChanged()
               .ObserveOn(Scheduler.Default)
               .Log(_logger, LogLevel.Debug2, "Reloading MonitorAgent settings every {interval}.")
               .Select(interval => interval == TimeSpan.Zero ? Observable.Never<long>() : Observable.Interval(interval))
               .Switch()
               .Select(_ =>
                   Observable.FromAsync(ct =>
                       LoadAgentSettingsAsync(c => LoadAgentSettingsFromApiClientServiceAsync(c), ct)))
               .Concat()
               .Where(settings => settings != null)
               .Log(_logger, LogLevel.Debug2, "Reloaded MonitorAgent settings from API: {settings}")
               .Subscribe();

            // Switch follows whichever MonitoringSettings instance is current, and
            // DistinctUntilChanged compares serialized JSON. A notification that leaves the
            // content the same therefore does not rewrite the file.
            var loadMonitoringSettings = this.WhenValueChanged(ss => ss.MonitoringSettings)
                .Select(settings => settings.WhenAnyPropertyChanged())
                .Switch()
                .DistinctUntilChanged(monitoringSettings => Utils.SerializeObject(monitoringSettings))
                .Do(monitoringSettings =>
                {
                    // Clears an unparseable proxy on the instance before it is saved, so the
                    // written file holds no proxy that fails absolute-URI parsing.
                    CheckMonitoringSettings(monitoringSettings);
                })
                .Subscribe(monitoringSettings =>
                {
                    _logger.Log(LogLevel.Debug, "Saving MonitoringSettings.");
                    SaveMonitoringSettingsFile(monitoringSettings);
                });

            // CombineLatest lets file events through only after the Started signal, which is also
            // when the watcher is switched on. Throttle waits for 5 quiet seconds, so a burst of
            // events becomes one reload. Each reload reads the file and then asks the API at the
            // SinkApiUri found in the file.
            var updateSettingsFromFileChanges = _appStateService.WhenValueChanged(ss => ss.AppState)
                .Where(appState => appState >= AppState.Started)
                .Take(1)
                .Do(_ =>
                {
                    _fileSystemWatcher.EnableRaisingEvents = true;
                })
                .CombineLatest(
                    Observable.FromEventPattern<FileSystemEventHandler, FileSystemEventArgs>(
                        eh =>
                        {
                            _fileSystemWatcher.Created += eh;
                            _fileSystemWatcher.Changed += eh;
                        },
                        eh =>
                        {
                            _fileSystemWatcher.Created -= eh;
                            _fileSystemWatcher.Changed -= eh;
                        })
                        .Throttle(TimeSpan.FromSeconds(5)), // File writes trigger two events.
                    (_, fileSystemEventArgs) => fileSystemEventArgs)
                .ObserveOn(Scheduler.Default)
                .Where(fileSystemEventArgs => fileSystemEventArgs.EventArgs.ChangeType == WatcherChangeTypes.Created ||
                    fileSystemEventArgs.EventArgs.ChangeType == WatcherChangeTypes.Changed)
                .Log(_logger, LogLevel.Debug, "Loading MonitorAgent settings file changes...")
                .Select(_ =>
                    Observable.FromAsync(ct =>
                        LoadAgentSettingsAsync(c => Task.FromResult(LoadAgentSettingsFromFile()), ct)))
                .Concat()
                .Where(settings => settings != null)
                .Log(_logger, LogLevel.Debug, "Loaded MonitorAgent settings file changes: {settings}")
                .Select(settings =>
                    Observable.FromAsync(ct =>
                        LoadAgentSettingsAsync(c => LoadAgentSettingsFromApiDirectAsync(settings.SinkApiUri, c), ct)))
                .Concat()
                .Where(settings => settings != null)
                .Log(_logger, LogLevel.Debug, "Loaded MonitorAgent settings from API: {settings}")
                .Subscribe();

            // Passes the watcher, the semaphore and all four subscriptions to RegisterForDispose.
            RegisterForDispose(_fileSystemWatcher,
                _semaphore,
                loadFromApiDirectAsync,
                reloadFromApiClientPeriodically,
                loadMonitoringSettings,
                updateSettingsFromFileChanges);
        }

        public MonitorAgentSettings AgentSettings
        {
            get { return _agentSettings; }
            // Private setter: values come only from the constructor, SetSinkApiUriAsync and
            // LoadAgentSettingsAsync, and the constructor's WhenValueChanged pipelines watch this
            // property.
            private set { SetProperty(ref _agentSettings, value); }
        }

        /// <summary>
        /// Read by LoadAgentSettingsFromApiDirectAsync for its proxy and watched by the save
        /// pipeline built in the constructor.
        /// </summary>
        public MonitoringSettings MonitoringSettings
        {
            get { return _monitoringSettings; }
            private set { SetProperty(ref _monitoringSettings, value); }
        }

        /// <summary>
        /// Plain deserialization with no upgrade step; a missing file yields null.
        /// </summary>
        public T Load<T>(string filename)
            where T : class
        {
            return Load<T>(filename, null);
        }

        /// <summary>
        /// Returns null rather than throwing when the file does not exist, and callers treat null
        /// as a signal to use defaults. With an upgrade function, the JSON is parsed into a token
        /// and passed through it. When the result differs from the parsed input, the file is
        /// rewritten, so an upgrade is done only once. Example: a file with only
        /// "monitorSinkApiUri" gains "sinkApiUri", DeepEquals is false, and the file is saved.
        /// </summary>
        public T Load<T>(string filename, Func<Newtonsoft.Json.Linq.JToken, Newtonsoft.Json.Linq.JToken> upgrade)
            where T : class
        {
            if (string.IsNullOrEmpty(filename))
            {
                throw new ArgumentNullException(nameof(filename));
            }

            var path = GetAbsolutePath(filename);
            if (!File.Exists(path))
            {
                _logger.Log(LogLevel.Warning, "Could not load " + typeof(T).Name + " from file, file not found: " + path);
                return null;
            }

            _logger.Log(LogLevel.Debug, "Loading " + typeof(T).Name + " from file: " + path);
            // Trim removes leading and trailing whitespace before parsing.
            var json = File.ReadAllText(path).Trim();
            if (upgrade == null)
            {
                return Utils.DeserializeObject<T>(json);
            }

            var obj = Newtonsoft.Json.Linq.JToken.Parse(json);
            var upgraded = upgrade(obj);
            var value = upgraded.ToObject<T>();
            // Works only because the upgrade methods return a DeepClone; had they edited obj in
            // place, the two tokens would always be equal and nothing would be saved.
            if (!Newtonsoft.Json.Linq.JToken.DeepEquals(obj, upgraded))
            {
                // Save the upgraded settings file.
                Save(value, filename);
            }
            return value;
        }

        /// <summary>
        /// A null item means delete: an existing file is removed and a missing one is left alone.
        /// Otherwise the serialized item replaces the whole file.
        /// </summary>
        public void Save<T>(T item, string filename)
            where T : class
        {
            if (string.IsNullOrEmpty(filename))
            {
                throw new ArgumentNullException(nameof(filename));
            }

            var path = GetAbsolutePath(filename);
            if (item == null)
            {
                // Default to deleting the file.
                if (File.Exists(path))
                {
                    _logger.Log(LogLevel.Debug2, "Deleting " + typeof(T).Name + " file: " + path);
                    File.Delete(path);
                }
                return;
            }

            _logger.Log(LogLevel.Debug, "Saving " + typeof(T).Name + " to file: " + path);
            var json = Utils.SerializeObject(item);
            File.WriteAllText(path, json);
        }

        /// <summary>
        /// Unlike the background loads, this throws when the semaphore cannot be entered within 10
        /// s, and it saves and assigns even when the loaded settings equal the current ones.
        /// </summary>
        public async Task SetSinkApiUriAsync(Uri sinkApiUri, CancellationToken cancelToken = default(CancellationToken))
        {
            if (sinkApiUri == null)
            {
                throw new ArgumentNullException(nameof(sinkApiUri));
            }

            _logger.Log(LogLevel.Trace, $"{nameof(SetSinkApiUriAsync)}: {sinkApiUri}");
            _logger.Log(LogLevel.Debug, $"Setting SinkApiUri: {sinkApiUri}");

            const int SemaphoreTimeoutSecs = 10;
            if (!await _semaphore.WaitAsync(TimeSpan.FromSeconds(SemaphoreTimeoutSecs), cancelToken).ConfigureAwait(continueOnCapturedContext: false))
            {
                throw new InvalidOperationException("Unable to set SinkApi URI: timed out (" + SemaphoreTimeoutSecs + "s) entering semaphore.");
            }

            try
            {
                // Attempt to load settings before saving, which will throw an exception on any error.
                var settings = await LoadAgentSettingsFromApiDirectAsync(sinkApiUri, cancelToken).ConfigureAwait(continueOnCapturedContext: false);
                // LoadAgentSettingsFromApiDirectAsync logs and returns null on failure; this check
                // turns that into an exception for the caller, so nothing is saved.
                if (settings == null)
                {
                    throw new InvalidOperationException("Unable to set SinkApi URI: invalid settings.");
                }

                SaveAgentSettingsFile(settings);
                AgentSettings = settings;
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Runs a loader under the shared semaphore. It saves and assigns the result only when the
        /// result is non-null and differs from the current AgentSettings by Equals. The result is
        /// returned either way, so an unchanged result still passes the callers' null filters and
        /// gets logged.
        /// </summary>
        private async Task<MonitorAgentSettings> LoadAgentSettingsAsync(Func<CancellationToken, Task<MonitorAgentSettings>> loadSettings, CancellationToken cancelToken = default(CancellationToken))
        {
            if (loadSettings == null)
            {
                throw new ArgumentNullException(nameof(loadSettings));
            }

            _logger.Log(LogLevel.Trace, nameof(LoadAgentSettingsAsync));

            const int SemaphoreTimeoutSecs = 10;
            // Every load path and SetSinkApiUriAsync share this one-slot semaphore, so only one of
            // them saves and assigns at a time. A wait of more than 10 s is logged and returns
            // null, so the calling subscription keeps running.
            if (!await _semaphore.WaitAsync(TimeSpan.FromSeconds(SemaphoreTimeoutSecs), cancelToken).ConfigureAwait(continueOnCapturedContext: false))
            {
                _logger.Log(LogLevel.Warning, "Unable to load MonitorAgent settings: timed out (" + SemaphoreTimeoutSecs + "s) entering semaphore.");
                return null;
            }

            try
            {
                var settings = await loadSettings(cancelToken).ConfigureAwait(continueOnCapturedContext: false);
                if (settings == null || settings.Equals(AgentSettings))
                {
                    return settings;
                }

                SaveAgentSettingsFile(settings);
                AgentSettings = settings;
                return settings;
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Reads MonitorAgent.json and upgrades it; any exception is logged and gives null, the
        /// same as a missing file.
        /// </summary>
        private MonitorAgentSettings LoadAgentSettingsFromFile()
        {
            _logger.Log(LogLevel.Trace, nameof(LoadAgentSettingsFromFile));

            MonitorAgentSettings settings = null;
            try
            {
                settings = Load<MonitorAgentSettings>(MonitorAgentFile,
                    json => UpgradeAgentSettings(json));

                if (settings != null)
                {
                    settings = CheckAgentSettings(settings);
                }
            }
            catch (Exception error)
            {
                _logger.Log(LogLevel.Warning, error, "Unable to load MonitorAgent settings from file: " + error.Message);
            }
            return settings;
        }

        /// <summary>
        /// Same pattern as LoadAgentSettingsFromFile for Monitoring.json, with its own upgrade and
        /// check step.
        /// </summary>
        private MonitoringSettings LoadMonitoringSettingsFromFile()
        {
            _logger.Log(LogLevel.Trace, nameof(LoadMonitoringSettingsFromFile));

            MonitoringSettings settings = null;
            try
            {
                settings = Load<MonitoringSettings>(MonitoringFile,
                    json => UpgradeMonitoringSettings(json));

                if (settings != null)
                {
                    settings = CheckMonitoringSettings(settings);
                }
            }
            catch (Exception error)
            {
                _logger.Log(LogLevel.Warning, error, "Unable to load Monitoring settings from file: " + error.Message);
            }
            return settings;
        }

        /// <summary>
        /// Asks the API through the ISinkApiClientService resolved from the kernel on each call.
        /// When the answer names a SinkApiUri other than the current one, it reloads directly from
        /// that URI. Any exception is logged and yields null.
        /// </summary>
        private async Task<MonitorAgentSettings> LoadAgentSettingsFromApiClientServiceAsync(CancellationToken cancelToken = default(CancellationToken))
        {
            _logger.Log(LogLevel.Trace, nameof(LoadAgentSettingsFromApiClientServiceAsync));

            MonitorAgentSettings settings = null;
            try
            {
                settings = await _kernel.Get<ISinkApiClientService>()
                    .CallApiAsync<SettingsApiClient, MonitorAgentSettings>(
                        client => client.GetSettingsAsync(_unitKeyService.UnitKey, cancelToken),
                        cancelToken).ConfigureAwait(continueOnCapturedContext: false);

                if (settings != null && !settings.SinkApiUri.Equals(AgentSettings.SinkApiUri))
                {
                    settings = await LoadAgentSettingsFromApiDirectAsync(settings.SinkApiUri, cancelToken).ConfigureAwait(continueOnCapturedContext: false);
                }
            }
            catch (Exception error)
            {
                _logger.Log(LogLevel.Warning, error, "Unable to load MonitorAgent settings from SinkApi client service: " + error.Message);
            }
            return settings;
        }

        private async Task<MonitorAgentSettings> LoadAgentSettingsFromApiDirectAsync(Uri sinkApiUri, CancellationToken cancelToken = default(CancellationToken))
        {
            _logger.Log(LogLevel.Trace, $"{nameof(LoadAgentSettingsFromApiDirectAsync)}: {sinkApiUri}");

            MonitorAgentSettings settings = null;
            try
            {
                // Authenticates with the unit key as user name. The password is the Dell service
                // tag for Dell units and the model name for all other units. A proxy is used only
                // when MonitoringSettings.Proxy parses as an absolute URI.
                var options = new WebApiClientOptions
                {
                    ApiUri = sinkApiUri,
                    Username = _unitKeyService.UnitKey,
                    Password = _unitKeyService.UnitType == UnitType.Dell ? _unitKeyService.DellServiceTag : _unitKeyService.ModelName,
                    WebProxy = Uri.TryCreate(MonitoringSettings?.Proxy, UriKind.Absolute, out Uri proxyUri) ? new WebProxy(MonitoringSettings.Proxy) : null
                };
                using (var client = _kernel.Get<SettingsApiClient>(new Ninject.Parameters.ConstructorArgument("options", options)))
                using (var response = await client.EnsureSuccessResponse(client.GetSettingsAsync(_unitKeyService.UnitKey, cancelToken), cancelToken).ConfigureAwait(continueOnCapturedContext: false))
                {
                    settings = await response.Content.ReadAsAsync<MonitorAgentSettings>(cancelToken).ConfigureAwait(continueOnCapturedContext: false);
                }

                // Follows redirects: a server that names a different SinkApiUri is asked again at
                // that URI, until a server returns its own URI. Example: A answers B, B answers B,
                // so the settings from B are returned. A failure at any step gives null overall.
                if (settings != null && !settings.SinkApiUri.Equals(sinkApiUri))
                {
                    // See if there's a new SinkApi to use.
                    settings = await LoadAgentSettingsFromApiDirectAsync(settings.SinkApiUri, cancelToken).ConfigureAwait(continueOnCapturedContext: false);
                }
            }
            catch (Exception error)
            {
                _logger.Log(LogLevel.Exception, error, "Unable to load MonitorAgent settings from SinkApi direct: " + error.Message);
            }
            return settings;
        }

        /// <summary>
        /// Settings equal to the defaults are passed as null, which deletes the file, so only
        /// non-default agent settings are kept on disk.
        /// </summary>
        private void SaveAgentSettingsFile(MonitorAgentSettings settings)
        {
            _logger.Log(LogLevel.Trace, $"{nameof(SaveAgentSettingsFile)}: {settings}");

            try
            {
                // Don't process file update triggered by saving below.
                bool monitorFileChanges = _fileSystemWatcher.EnableRaisingEvents;
                // The earlier watcher state is restored afterwards, so a save made before Started
                // leaves the watcher off.
                _fileSystemWatcher.EnableRaisingEvents = false;
                Save(settings != null && !settings.Equals(GetDefaultAgentSettings()) ? settings : null, MonitorAgentFile);
                _fileSystemWatcher.EnableRaisingEvents = monitorFileChanges;
            }
            catch (Exception error)
            {
                _logger.Log(LogLevel.Warning, error, "Unable to save MonitorAgent settings to file: " + error.Message);
            }
        }

        /// <summary>
        /// As with the agent file, settings equal to a fresh default instance are not stored; the
        /// file is deleted instead.
        /// </summary>
        private void SaveMonitoringSettingsFile(MonitoringSettings settings)
        {
            _logger.Log(LogLevel.Trace, $"{nameof(SaveMonitoringSettingsFile)}: {settings}");

            try
            {
                Save(settings != null && !settings.Equals(GetDefaultMonitoringSettings()) ? settings : null, MonitoringFile);
            }
            catch (Exception error)
            {
                _logger.Log(LogLevel.Warning, error, "Unable to save Monitoring settings to file: " + error.Message);
            }
        }

        /// <summary>
        /// Works on a deep clone so Load can still compare it with the original. For CloudUri,
        /// CloudApiUri and SinkApiUri, a file that has only the older "monitor…" key gets the
        /// current JSON property name added with the same value. The JsonProperty attribute decides
        /// that name, with a camel-case name as fallback. The old keys are left in place.
        /// </summary>
        private Newtonsoft.Json.Linq.JToken UpgradeAgentSettings(Newtonsoft.Json.Linq.JToken agentSettingsJson)
        {
            Newtonsoft.Json.Linq.JObject agentSettings = (Newtonsoft.Json.Linq.JObject)agentSettingsJson.DeepClone();

            string settingsName = typeof(MonitorAgentSettings).GetProperty(nameof(MonitorAgentSettings.CloudUri)).GetCustomAttribute<Newtonsoft.Json.JsonPropertyAttribute>()?.PropertyName ?? "cloudUri";
            string alternateJsonPropertyName = "monitorCloudUri";
            if (!agentSettings.ContainsKey(settingsName) && agentSettings.ContainsKey(alternateJsonPropertyName))
            {
                agentSettings.Add(settingsName, agentSettings[alternateJsonPropertyName]);
            }

            settingsName = typeof(MonitorAgentSettings).GetProperty(nameof(MonitorAgentSettings.CloudApiUri)).GetCustomAttribute<Newtonsoft.Json.JsonPropertyAttribute>()?.PropertyName ?? "cloudApiUri";
            alternateJsonPropertyName = "monitorCloudApiUri";
            if (!agentSettings.ContainsKey(settingsName) && agentSettings.ContainsKey(alternateJsonPropertyName))
            {
                agentSettings.Add(settingsName, agentSettings[alternateJsonPropertyName]);
            }

            settingsName = typeof(MonitorAgentSettings).GetProperty(nameof(MonitorAgentSettings.SinkApiUri)).GetCustomAttribute<Newtonsoft.Json.JsonPropertyAttribute>()?.PropertyName ?? "sinkApiUri";
            alternateJsonPropertyName = "monitorSinkApiUri";

            if (!agentSettings.ContainsKey(settingsName) && agentSettings.ContainsKey(alternateJsonPropertyName))
            {
                agentSettings.Add(settingsName, agentSettings[alternateJsonPropertyName]);
            }

            return agentSettings;
        }

        /// <summary>
        /// Older files that lack UpdatingEnabled or ManageEnabled get the missing property added as
        /// true, with a warning. The property name comes from the JsonProperty attribute when
        /// present.
        /// </summary>
        private Newtonsoft.Json.Linq.JToken UpgradeMonitoringSettings(Newtonsoft.Json.Linq.JToken monitoringSettingsJson)
        {
            Newtonsoft.Json.Linq.JObject monitoringSettings = (Newtonsoft.Json.Linq.JObject)monitoringSettingsJson.DeepClone();

            string settingsName = typeof(MonitoringSettings).GetProperty(nameof(MonitoringSettings.UpdatingEnabled)).GetCustomAttribute<Newtonsoft.Json.JsonPropertyAttribute>()?.PropertyName ?? "updatingEnabled";
            if (!monitoringSettings.ContainsKey(settingsName))
            {
                _logger.Log(LogLevel.Warning, "Adding missing '" + settingsName + "' property with default value 'true' to MonitoringSettings.");
                monitoringSettings.Add(settingsName, true);
            }

            settingsName = typeof(MonitoringSettings).GetProperty(nameof(MonitoringSettings.ManageEnabled)).GetCustomAttribute<Newtonsoft.Json.JsonPropertyAttribute>()?.PropertyName ?? "manageEnabled";
            if (!monitoringSettings.ContainsKey(settingsName))
            {
                _logger.Log(LogLevel.Warning, "Adding missing '" + settingsName + "' property with default value 'true' to MonitoringSettings.");
                monitoringSettings.Add(settingsName, true);
            }

            return monitoringSettings;
        }

        /// <summary>
        /// Rejects null; otherwise returns the same instance unchanged.
        /// </summary>
        private MonitorAgentSettings CheckAgentSettings(MonitorAgentSettings monitorAgentSettings)
        {
            if (monitorAgentSettings == null)
            {
                throw new ArgumentNullException(nameof(monitorAgentSettings));
            }

            _logger.Log(LogLevel.Trace, $"{nameof(CheckAgentSettings)}: {monitorAgentSettings}");

            // nothing to do here as of now
            return monitorAgentSettings;
        }

        /// <summary>
        /// Changes the instance in place: a non-empty proxy that does not parse as an absolute URI
        /// is set to null, and an empty proxy is left as is. Returns the same instance.
        /// </summary>
        private MonitoringSettings CheckMonitoringSettings(MonitoringSettings monitoringSettings)
        {
            if (monitoringSettings == null)
            {
                throw new ArgumentNullException(nameof(monitoringSettings));
            }

            _logger.Log(LogLevel.Trace, $"{nameof(CheckMonitoringSettings)}: {monitoringSettings}");

            if (!string.IsNullOrEmpty(monitoringSettings.Proxy))
            {
                if (Uri.TryCreate(monitoringSettings.Proxy, UriKind.Absolute, out Uri _))
                {
                    _logger.Log(LogLevel.Debug2, "Using '" + monitoringSettings.Proxy + "' as proxy.");
                }
                else
                {
                    _logger.Log(LogLevel.Warning, "Clearing invalid proxy setting '" + monitoringSettings.Proxy + "' and disabling proxy.");
                    monitoringSettings.Proxy = null;
                }
            }
            return monitoringSettings;
        }

        /// <summary>
        /// Rooted paths are returned unchanged; a relative name such as "Unit.json" is joined to
        /// the application base directory.
        /// </summary>
        private string GetAbsolutePath(string path)
        {
            if (Path.IsPathRooted(path))
            {
                return path;
            }

            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path);
        }

        /// <summary>
        /// The save logic compares against this value with Equals to decide whether the agent file
        /// should exist.
        /// </summary>
        private MonitorAgentSettings GetDefaultAgentSettings()
        {
            return MonitorAgentSettings.Default;
        }

        /// <summary>
        /// Builds a new instance on each call with reporting, updating and managing enabled.
        /// Comparisons against it therefore depend on MonitoringSettings.Equals, not on reference
        /// identity.
        /// </summary>
        private MonitoringSettings GetDefaultMonitoringSettings()
        {
            return new MonitoringSettings
            {
                ReportingEnabled = true,
                UpdatingEnabled = true,
                ManageEnabled = true
            };
        }
    }
}
