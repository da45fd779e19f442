/*
 * Connects to a VMS management server through the VideoOS SDK, publishes monitoring alerts into it
 * as analytics events, and reads its recording servers, cameras and streams into the local model
 * along with their live status. The expected order is construction or Initialize to log in, then
 * InitializeConfiguration to find or create one analytics event plus a user defined event and
 * alarm definition per alert type, then TriggerFromAlertAsync for each alert. GetVmsService builds
 * the VmsService tree and, as a side effect, fills the camera-to-hardware map that
 * GetVmsServiceState later needs when it subscribes to status on each recording server. Connection
 * results are kept in the instance's ConnectionStatus and in a static status message that every
 * instance shares.
 */
using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.Model;
using Valrator.Libraries.Monitoring.Switch;
using Valrator.Libraries.WebApi;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using VideoOS.Management.VmoClient;
using VideoOS.Platform;
using VideoOS.Platform.ConfigurationItems;
using VideoOS.Platform.Data;
using VideoOS.Platform.Login;
using VideoOS.Platform.SDK.Platform;
using VideoOS.Platform.SDK.Proxy.Status2;
using VideoOS.Platform.Proxy.AlarmClient;
using AnalyticsEvent = VideoOS.Platform.ConfigurationItems.AnalyticsEvent;
using UserDefinedEvent = VideoOS.Platform.ConfigurationItems.UserDefinedEvent;
using Camera = Valrator.Libraries.Model.Camera;
using RecordingServer = Valrator.Libraries.Model.RecordingServer;

namespace Valrator.Libraries.Monitoring.Integration
{
    public class MilestoneClient : IDisposable
    {
        /// <summary>
        /// Fixed GUIDs used when talking to the SDK. The three priority values are what
        /// GetAlarmPriority returns and what new alarm definitions store as their Priority.
        /// AnalyticsEventType becomes the EventTypeGroup of those definitions.
        /// </summary>
        private static class Constants
        {
            #region MIP References

            //
            // MIP SDK Reference guide alarms priority constants
            // http://doc.milestonesys.com/2016R2/en-US/mipsdk/index.html
            //
            public static readonly Guid PriorityHigh = new Guid("8188FF24-B5DA-4C19-9EBF-C1D8FC2CAA75");
            public static readonly Guid PriorityMedium = new Guid("9AD9338B-22BA-4F2E-BF62-E6948AE99BBF");
            public static readonly Guid PriorityLow = new Guid("34F1F987-6854-44FB-88A5-DAA0ADD1E38A");

            //
            // MIP SDK "MIP Process Execution" -> "Customizing User Interface" and 
            // "Alarm Manager Integration" -> "Alarm Manager Common Configuration"
            //
            public static readonly Guid AnalyticsEventType = new Guid("a96692c8-51b1-4f87-b12c-0d3d9cbfc5a4"); // For internal use. Used in the Alarm Definition Trigger Event Type.
            public static readonly Guid AnalyticsEventItemKind = new Guid("2E319F3E-0350-4DF1-90C6-633EAD31C117"); // For internal use. Used in the Alarm Definition Trigger Event Type - User Defined Event
            public static readonly Guid AnalyticsEventsPluginId = new Guid("9F6E7E9D-3FD2-49B2-9CA0-F7E7F8F8C3A7"); // For internal use. Identifies the plugin the analytics events are associated with - Service itself?
            public static readonly Guid ServiceType_EventServerService = new Guid("08AB8F23-9AEF-4298-9CAA-F39259FE7CDA"); // For internal use. The MIP path identifier for the event server service type

            #endregion
        }

        /// <summary>
        /// Static, so the text reflects the last message written by any instance in the process. It
        /// stays null until a first connect, failure or error sets it.
        /// </summary>
        public static string Status { get { return status; } }
        /// <summary>
        /// Set to Initialized at the start of Initialize and to Connected only after login
        /// succeeds. The catch blocks of Initialize and GetVmsService set a failure value, and
        /// GetVmsServiceState turns the value into the site status.
        /// </summary>
        public ClientConnectionStatus ConnectionStatus { get; set; }
        public enum ClientConnectionStatus
        {
            Initialized,
            ServerNotFound,
            InvalidCredentials,
            Error = 2,
            Connected
        }
        /// <summary>
        /// Name of the single analytics event that InitializeConfiguration looks up or creates and
        /// DeleteConfiguration removes. Every outgoing event header carries it as its Message.
        /// </summary>
        private const    string            EventValratorMonitor            = "Valrator Monitor";
        private const    string            EventValratorMonitorDescription = "The Valrator Monitor event is triggered when any of the alarms defined on the Valrator device are triggered.";
        private static   readonly Logger   log                            = Logger.GetCurrentClassLogger();
        /// <summary>
        /// Kept across calls to Initialize: once set, a later Initialize reuses it instead of
        /// re-reading config.ServerUri.
        /// </summary>
        private          Uri               serverUri;
        /// <summary>
        /// Holds the plain password decoded from config. Like serverUri it is built once and reused
        /// by later Initialize calls, and GetUserDefinedEventsVmo reads it again for the management
        /// connection.
        /// </summary>
        private          NetworkCredential credentials;
        private          CredentialCache   credentialCache;
        private          MilestoneConfiguration config;
        /// <summary>
        /// Local address of this machine, written into every alert description.
        /// </summary>
        private          IPAddress         valratorIP;
        /// <summary>
        /// Taken from the SDK configuration after login. It is used as the server part of event
        /// source FQIDs and to pick the alarm client.
        /// </summary>
        private          ServerId          serverId;
        private          AlarmClientManager alarmClientManager;
        private          AnalyticsEvent    analyticsEvent;
        /// <summary>
        /// Maps an alert type id to its user defined event. InitializeConfiguration fills it and
        /// TriggerFromAlertAsync reads it, throwing KeyNotFoundException for an id that was never
        /// added.
        /// </summary>
        private          Dictionary<long, UserDefinedEvent> userDefinedEvents;
        /// <summary>
        /// Maps a lowercase camera id to the lowercase id of the hardware it belongs to. It is
        /// filled while GetVmsService builds cameras and read by GetVmsServiceState to add hardware
        /// ids to status subscriptions.
        /// </summary>
        private          Dictionary<string, string> cameraHardwareKeys;
        /// <summary>
        /// Backing field of the static Status property.
        /// </summary>
        private static   string            status = null;

        #region Initialization        

        /// <summary>
        /// Uses the stored configuration, or a new default one when none loads, and connects at
        /// once.
        /// </summary>
        public MilestoneClient() : this(null) { }

        /// <summary>
        /// A null configuration falls back to MilestoneConfiguration.Load(), then to a new
        /// instance. Passing false for initializeConnection leaves the client unconnected until
        /// Initialize is called.
        /// </summary>
        public MilestoneClient(MilestoneConfiguration configuration, bool initializeConnection = true)
        {
            config = configuration ?? MilestoneConfiguration.Load() ?? new MilestoneConfiguration();

            if (initializeConnection)
                Initialize();
        }
        /// <summary>
        /// Builds an enabled configuration from explicit values and connects immediately. Any login
        /// failure propagates from Initialize after the client has been disposed.
        /// </summary>
        public MilestoneClient(Uri serverUri, string username, string password, bool isBasicUser = false)
        {
            //
            // Validate serverUri/username/password
            //
            if (serverUri == null)
                throw new ArgumentNullException(nameof(serverUri));
            if (username.IsNullOrEmpty())
                throw new ArgumentNullException(nameof(username));
            if (password.IsNullOrEmpty())
                throw new ArgumentNullException(nameof(password));

            // Initialize decodes config.Password with Convert.FromBase64String when it builds
            // credentials, so the password is stored here Base64-encoded from its UTF-8 bytes.
            config = new MilestoneConfiguration()
            {
                Enabled = true,
                ServerUri = serverUri.ToString(),
                Username = username,
                Password = Convert.ToBase64String(Encoding.UTF8.GetBytes(password)),
                IsBasicUser = isBasicUser
            };

            //
            // Connect and initialize SDK
            //
            Initialize();
        }

        /// <summary>
        /// Validates the configuration, builds the credentials, and resets the per-connection maps
        /// and the alarm client manager. It then initializes the SDK environment, registers the
        /// server and logs in. A disabled configuration returns early with status Initialized and
        /// nothing created, so the dictionaries stay null. Every failure disposes the client,
        /// records a status message and is rethrown to the caller.
        /// </summary>
        public void Initialize()
        {
            try
            {
                ConnectionStatus = ClientConnectionStatus.Initialized;

                //
                // Validate configuration
                //
                config = config ?? throw new ArgumentNullException(nameof(config));
                if (!config.Enabled)
                    return;
                if (config.ServerUri == null)
                    throw new ArgumentNullException(nameof(config.ServerUri));
                if (config.Username.IsNullOrEmpty())
                    throw new ArgumentNullException(nameof(config.Username));
                if (config.Password.IsNullOrEmpty())
                    throw new ArgumentNullException(nameof(config.Password));

                // Basic users authenticate with the Basic scheme; all others use Negotiate, which
                // lets Windows choose Kerberos or NTLM.
                string authType = config.IsBasicUser ? "Basic" : "Negotiate";
                string uri = config.ServerUri.StartsWith("http") ? config.ServerUri : "http://" + config.ServerUri;

                serverUri = serverUri ?? new Uri(uri);
                // The stored password is decoded from Base64 and read as UTF-8 to get the plain
                // text back.
                credentials = credentials ?? new NetworkCredential(config.Username, Encoding.UTF8.GetString(Convert.FromBase64String(config.Password)));
                // The cache is rebuilt on every call from the current credentials and auth type,
                // unlike serverUri and credentials.
                credentialCache = Util.BuildCredentialCache(serverUri, credentials.UserName, credentials.Password, authType);

                valratorIP = IPUtility.GetLocalIPAddress(null);

                // Each call creates new empty maps and a new alarm client manager. Anything from
                // an earlier InitializeConfiguration or GetVmsService is discarded, so those must
                // run again.
                userDefinedEvents = new Dictionary<long, UserDefinedEvent>();
                alarmClientManager = new AlarmClientManager();
                cameraHardwareKeys = new Dictionary<string, string>();

                //
                // Prepare Milestone SDK Environment - Connect and Login
                //
                VideoOS.Platform.SDK.Environment.Initialize();
                // The server is added with its credential cache before Login is called for the
                // same URI.
                VideoOS.Platform.SDK.Environment.AddServer(serverUri, credentialCache, false);
                VideoOS.Platform.SDK.Environment.Login(serverUri, false);

                // Read only after login succeeds.
                serverId = Configuration.Instance.ServerFQID.ServerId;

                status = "Connected";
                ConnectionStatus = ClientConnectionStatus.Connected;

                log.Log(LogLevel.Info, "Successfully connected and logged in to the Milestone SDK :: {0} - User: {1}", serverUri, credentials.UserName);
            }
            catch (ServerNotFoundMIPException ex)
            {
                // Dispose undoes whatever part of the login got through, and the exception is then
                // rethrown with ConnectionStatus and status describing the cause.
                ConnectionStatus = ClientConnectionStatus.ServerNotFound;
                log.Log(LogLevel.Error, ex, "Milestone SDK: server not found.");
                status = "Milestone SDK: server not found :: " + ex.Message;
                Dispose();
                throw;
            }
            catch (InvalidCredentialsMIPException ex)
            {
                ConnectionStatus = ClientConnectionStatus.InvalidCredentials;
                log.Log(LogLevel.Error, ex, "Milestone SDK: invalid credentials.");
                status = "Milestone SDK: invalid credentials :: " + ex.Message;
                Dispose();
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure, including the argument checks above, is reported as
                // InvalidCredentials with a general message.
                ConnectionStatus = ClientConnectionStatus.InvalidCredentials;
                log.Log(LogLevel.Error, ex, "Unable to initialize and login to the Milestone SDK.");
                status = "Unable to connect or login to the Milestone server: " + ex.Message;
                Dispose();
                throw;
            }
        }
        /// <summary>
        /// Finds or creates, by name, the analytics event and, for each alert type, a user defined
        /// event and an alarm definition. Running it again only adds what is missing, and existing
        /// items with the right name are taken as they are without being updated. It needs
        /// Initialize to have logged in and created the userDefinedEvents map, which it refills for
        /// every alert type.
        /// </summary>
        public void InitializeConfiguration()
        {
            try
            {
                if (!config.Enabled)
                    return;

                var eventsFolder = new AnalyticsEventFolder();
                analyticsEvent = eventsFolder.AnalyticsEvents.FirstOrDefault(ae => ae.Name == EventValratorMonitor);
                if (analyticsEvent == null)
                {
                    var eventTask = eventsFolder.AddAnalyticsEvent(EventValratorMonitor);
                    if (eventTask.State != StateEnum.Success)
                        throw new ApplicationException(string.Format("Could not create Analytics Event '{0}' :: Result state: {1}", EventValratorMonitor, eventTask.State));

                    // A new folder object reads the listing again after the add, so the freshly
                    // created event can be found by name.
                    eventsFolder = new AnalyticsEventFolder();
                    analyticsEvent = eventsFolder.AnalyticsEvents.FirstOrDefault(ae => ae.Name == EventValratorMonitor);
                    log.Log(LogLevel.Info, "Created Analytics Event: " + analyticsEvent.Name + " (" + analyticsEvent.Id + ")");
                    // Pauses five seconds after creating the event, before its Id is used in the
                    // alarm definitions below.
                    Thread.Sleep(5000);
                }

                var udeFolder = new UserDefinedEventFolder();
                var adFolder = new AlarmDefinitionFolder();
                foreach (var alertType in AlertType.AllAlertTypes)
                {
                    //
                    // Create missing UserDefinedEvents
                    //
                    var userDefinedEvent = udeFolder.UserDefinedEvents.FirstOrDefault(ude => ude.Name == alertType.Name);
                    if (userDefinedEvent == null)
                    {
                        var udeTask = udeFolder.AddUserDefinedEvent(alertType.Name);
                        if (udeTask.State != StateEnum.Success)
                            throw new ApplicationException(string.Format("Could not create User Defined Event '{0}' :: Result state: {1}", alertType.Name, udeTask.State));

                        udeFolder = new UserDefinedEventFolder();
                        userDefinedEvent = udeFolder.UserDefinedEvents.FirstOrDefault(ude => ude.Name == alertType.Name);
                        log.Log(LogLevel.Info, "Created User Defined Event: " + userDefinedEvent.Name);
                    }
                    // Every alert type gets an entry whether its event was found or created, which
                    // TriggerFromAlertAsync relies on.
                    userDefinedEvents[alertType.AlertTypeId] = userDefinedEvent;

                    //
                    // Create Missing AlarmDefinitions tied to UserDefinedEvents
                    //
                    var alarmDefinition = adFolder.AlarmDefinitions.FirstOrDefault(ae => ae.Name == alertType.Name);
                    // The new definition fires on the analytics event (group AnalyticsEventType,
                    // type analyticsEvent.Id) with this user defined event's path as its source.
                    // CreateEventHeader builds outgoing event sources from the same user defined
                    // event.
                    if (alarmDefinition == null)
                    {
                        var adTask = adFolder.AddAlarmDefinition();
                        adTask.Name = alertType.Name;
                        adTask.Description = alertType.Description;
                        adTask.EventTypeGroup = $"{Constants.AnalyticsEventType}";
                        adTask.EventType = analyticsEvent.Id;
                        adTask.SourceList = userDefinedEvent.Path;
                        // Priority stores the GUID string from GetAlarmPriority; for example, a
                        // Critical alert type gets Constants.PriorityHigh.
                        adTask.Priority = $"{GetAlarmPriority(alertType.Severity)}";

                        var adResult = adTask.Execute();
                        if (adResult.State != StateEnum.Success)
                            throw new ApplicationException(string.Format("Could not create Alarm Definition '{0}' :: Result state: {1}", alertType.Name, adResult.State));

                        adFolder = new AlarmDefinitionFolder();
                        alarmDefinition = adFolder.AlarmDefinitions.FirstOrDefault(ae => ae.Name == alertType.Name);
                        log.Log(LogLevel.Info, "Created Alarm Definition:   " + alarmDefinition.Name);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Log(LogLevel.Error, ex, "Unable to initialize and create event and alarm definitions in Milestone.");
                status = "Unable to initialize and create event and alarm definitions in Milestone: " + ex.Message;
                throw;
            }
        }
        /// <summary>
        /// Removes the alarm definitions and user defined events whose names match an alert type,
        /// then the shared analytics event if it exists. Definitions go first because each one
        /// refers to a user defined event as its source and to the analytics event as its type.
        /// Items with other names are left alone, and the in-memory maps are not touched.
        /// </summary>
        public void DeleteConfiguration()
        {
            var alertNames = AlertType.AllAlertTypes.Select(a => a.Name).ToList();

            var adFolder = new AlarmDefinitionFolder();
            // ToList takes a snapshot, so removals do not change the collection being enumerated.
            adFolder.AlarmDefinitions.Where(ad => alertNames.Contains(ad.Name))
                                     .ToList()
                                     .ForEach(ad => adFolder.RemoveAlarmDefinition(ad.Path));
            adFolder = new AlarmDefinitionFolder();

            var udeFolder = new UserDefinedEventFolder();
            udeFolder.UserDefinedEvents.Where(ude => alertNames.Contains(ude.Name))
                                       .ToList()
                                       .ForEach(ude => udeFolder.RemoveUserDefinedEvent(ude.Path));
            udeFolder = new UserDefinedEventFolder();

            var eventsFolder = new AnalyticsEventFolder();
            var analyticsEvent = eventsFolder.AnalyticsEvents.FirstOrDefault(ae => ae.Name == EventValratorMonitor);
            if (analyticsEvent != null)
                eventsFolder.RemoveAnalyticsEvent(analyticsEvent.Path);
        }
        /// <summary>
        /// Clears the alarm clients, logs out if this URI is logged in, and removes the server and
        /// uninitializes the SDK environment. Nothing is done to the SDK when serverUri was never
        /// set, as after a disabled or early-failing Initialize. Initialize calls this on failure,
        /// so it must cope with a partly built client.
        /// </summary>
        public void Dispose()
        {
            alarmClientManager?.Clear();

            if (serverUri != null)
            { 
                if (VideoOS.Platform.SDK.Environment.IsLoggedIn(serverUri))
                    VideoOS.Platform.SDK.Environment.Logout(serverUri);

                if (EnvironmentManager.Instance != null)
                {
                    VideoOS.Platform.SDK.Environment.RemoveServer(serverUri);
                    VideoOS.Platform.SDK.Environment.UnInitialize();
                }
            }

            GC.SuppressFinalize(this);
        }

        #endregion

        #region ......................................................... GetVmsService ., GetVmsServiceState

        /// <summary>
        /// Builds the whole VmsService tree from the SDK configuration: recording servers with
        /// storage totals, their cameras ordered by channel within each hardware, and each camera's
        /// streams with driver properties. Every status starts as Warning with no message, for
        /// GetVmsServiceState to refine. Each camera's hardware id is stored in cameraHardwareKeys
        /// while the tree is built. All keys are lowercase GUID strings, so later string
        /// comparisons match.
        /// </summary>
        public VmsService GetVmsService()
        {
            string vmsServiceKey = Configuration.Instance.ServerFQID.ServerId.Id.ToString().ToLower();
            var recordingServers = new RecordingServerFolder().RecordingServers
                .Select(rs =>
                {
                    // The ToList after this SelectMany forces the camera projections, including
                    // the writes to cameraHardwareKeys, to run during this call. Property keys are
                    // full names split on '/', keeping the second segment: "a/Codec/x" becomes
                    // "Codec", and a key without '/' stays whole. Two keys with the same second
                    // segment in one item would make ToDictionary throw.
                    var cameras = rs.HardwareFolder.Hardwares
                        .SelectMany(hw =>
                        {
                            // Get dictionary collection of hardware props
                            var hwProps = hw.HardwareDriverSettingsFolder.HardwareDriverSettings
                                .SelectMany(hds =>
                                    hds.HardwareDriverSettingsChildItems.Select(hdsci =>
                                        hdsci.Properties.KeysFullName.ToDictionary(
                                            key => key.Split('/').Skip(1).FirstOrDefault() ?? key,
                                            key => hdsci.Properties.GetValue(key))));

                            // Cameras are sorted by channel only within one hardware; the hardware
                            // order from the folder is kept.
                            return hw.CameraFolder.Cameras
                                .OrderBy(c => c.Channel)  // sort cameras by channel
                                .Select(cam =>
                                {
                                    // Get dictionary collection of camera props
                                    var camProps = cam.DeviceDriverSettingsFolder.DeviceDriverSettings
                                        .SelectMany(dds =>
                                            dds.DeviceDriverSettingsChildItem.Properties.KeysFullName.ToDictionary(
                                                key => key.Split('/').Skip(1).FirstOrDefault() ?? key,
                                                key => dds.DeviceDriverSettingsChildItem.Properties.GetValue(key)));

                                    // Get dictionary collection of stream props
                                    var streamProps = cam.DeviceDriverSettingsFolder.DeviceDriverSettings
                                        .Select(dds =>
                                            dds.StreamChildItems.ToDictionary(sci => sci.DisplayName,
                                                sci => sci.Properties.KeysFullName.ToDictionary(
                                                    key => key.Split('/').Skip(1).FirstOrDefault() ?? key,
                                                    key => sci.Properties.GetValue(key))))
                                        .ToList();

                                    // Describe streams
                                    var streams = cam.StreamFolder.Streams
                                        .SelectMany(ss => ss.StreamUsageChildItems)
                                        .Select(suci =>
                                        {
                                            // The stream's display name is found by reverse lookup
                                            // of its reference id. That name then picks the
                                            // stream's property dictionary from the first device
                                            // driver setting that has an entry for it.
                                            string RefName = GetStreamReferenceName(suci);
                                            return new { StreamName = RefName, StreamUsage = suci, Properties = streamProps.FirstOrDefault(dict => dict.ContainsKey(RefName))?[RefName] };
                                        });

                                    //
                                    // Create model: VmsService > RecordingServer > Camera > CameraStream
                                    //
                                    cameraHardwareKeys[cam.Id.ToLower()] = hw.Id.ToLower();
                                    // Hardware values come from the first child-item dictionary
                                    // that holds the key. Bitrate falls back to TargetBitrate when
                                    // a stream has no Bitrate entry.
                                    return new Camera
                                    {
                                        CameraKey = cam.Id.ToLower(),
                                        VmsServiceKey = vmsServiceKey,
                                        RecordingServerKey = rs.Id.ToLower(),
                                        Name = cam.Name,
                                        Status = CameraStatus.Warning,
                                        StatusMessage = null,

                                        ModelName = hw.Model,
                                        Address = hw.Address,
                                        Username = hw.UserName,
                                        Channel = cam.Channel,

                                        Enabled = cam.Enabled,
                                        RecordingEnabled = cam.RecordingEnabled,
                                        RecordingFramerate = (int)cam.RecordingFramerate,

                                        // from hardware props
                                        MacAddress = GetFirstPropertyValue(hwProps, "MacAddress", null),
                                        SerialNumber = GetFirstPropertyValue(hwProps, "SerialNumber", null),
                                        FirmwareVersion = GetFirstPropertyValue(hwProps, "FirmwareVersion", null),
                                        ProductId = GetFirstPropertyValue(hwProps, "ProductID", null),

                                        CameraStreams = streams.Select(su => new CameraStream
                                        {
                                            CameraStreamKey = su.StreamUsage.StreamReferenceId.ToLower(),
                                            CameraKey = cam.Id.ToLower(),
                                            Name = su.StreamName,
                                            Status = CameraStreamStatus.Warning,
                                            StatusMessage = null,

                                            RecordEnabled = su.StreamUsage.Record,
                                            LiveDefault = su.StreamUsage.LiveDefault,
                                            LiveMode = su.StreamUsage.LiveMode,

                                            // from stream props
                                            ProfileName = GetPropertyValue(su.Properties, "ProfileName", null),
                                            Codec = GetPropertyValue(su.Properties, "Codec", null),
                                            Resolution = GetPropertyValue(su.Properties, "Resolution", null),
                                            Bitrate = GetPropertyValue(su.Properties, "Bitrate", null) ?? GetPropertyValue(su.Properties, "TargetBitrate", null),
                                            FramesPerSecond = GetPropertyValue(su.Properties, "FPS", null),
                                            MaxGopSize = GetPropertyValue(su.Properties, "MaxGOPSize", null),
                                            StreamingMode = GetPropertyValue(su.Properties, "StreamingMode", null)
                                        }).ToList()
                                    };
                                });
                        }).ToList();

                    // Capacity comes from MaxSize and used space from the storage information, and
                    // both are shifted left 20 bits, the megabyte-to-byte conversion; for example,
                    // 500 MB becomes 524,288,000 bytes. Totals are summed over every storage of
                    // the server.
                    var storageStats = rs.StorageFolder.Storages.Select(s => new { Storage = s, Info = s.ReadStorageInformation() })
                        .Select(o => new
                        {
                            Name = o.Storage.Name,
                            DiskPath = o.Storage.DiskPath,
                            Capacity = (long)o.Storage.MaxSize << 20,               // MB to Bytes
                            UsedSpace = Convert.ToInt64(o.Info.GetProperty("UsedSpace")) << 20
                        })
                        .ToList();

                    // The active web server URI is preferred when non-empty, and
                    // GetVmsServiceState opens its status session against whichever one is stored
                    // here. The IP is the first IPv4 address the host name resolves to, or null.
                    return new RecordingServer
                    {
                        RecordingServerKey = rs.Id.ToLower(),
                        VmsServiceKey = vmsServiceKey,
                        Name = rs.Name,
                        Description = rs.Description,
                        Status = RecordingServerStatus.Warning,
                        StatusMessage = null,

                        // Recording Server

                        Hostname = rs.HostName,
                        IPAddress = ResolveIPv4Address(rs.HostName),
                        WebServerUri = !string.IsNullOrEmpty(rs.ActiveWebServerUri) ? rs.ActiveWebServerUri : rs.WebServerUri,
                        Enabled = rs.Enabled,
                        Timezone = rs.TimeZoneName,

                        StorageCapacity = storageStats.Sum(s => s.Capacity),
                        StorageUsed = storageStats.Sum(s => s.UsedSpace),

                        // Cameras

                        Cameras = cameras,
                        CameraStreams = cameras.SelectMany(c => c.CameraStreams).ToList()
                    };
                }).ToList();

            // Only the site lookup below is wrapped. A failure here marks the client
            // InvalidCredentials, stores the message in the static status and rethrows. Errors
            // while building the recording servers above propagate unchanged.
            try
            {
                var site = new Site(Configuration.Instance.ServerFQID);
                var siteProps = site.GetPropertyKeys().ToDictionary(key => key, key => site.GetProperty(key));
                var siteItem = VideoOS.Platform.SDK.Environment.LoadSiteItem(serverUri, credentialCache);

                // The username is the first login setting's fully qualified name, or null when
                // there is none. License data comes from the SDK environment manager.
                return new VmsService
                {
                    VmsServiceKey = vmsServiceKey,
                    Name = site.Name,
                    Description = site.Description,
                    Status = VmsServiceStatus.Warning,
                    StatusMessage = null,
                    VmsServiceType = VmsServiceType.Milestone,

                    // VMS Service
                    ServerUri = site.ServerId.Uri.ToString(),
                    ServerType = site.ServerId.ServerType,
                    Hostname = site.ServerId.ServerHostname,

                    Username = site.ServerId.UserContext.LoginSettings.FirstOrDefault()?.FullyQualifiedUserName,
                    DomainName = GetPropertyValue(siteProps, "DomainName", null),
                    MachineName = GetPropertyValue(siteProps, "ComputerName", null),
                    Timezone = GetPropertyValue(siteProps, "TimeZone", null),

                    ConnectionState = GetPropertyValue(siteItem.Properties, "ConnectionState", null),
                    ProductName = GetPropertyValue(siteItem.Properties, "ProductName", null),
                    ProductVersion = site.Version,

                    LicenseSlc = EnvironmentManager.Instance.SystemLicense.SLC,
                    LicenseExpiration = EnvironmentManager.Instance.SystemLicense.Expire,

                    // Recording Servers

                    RecordingServers = recordingServers,

                    // Cameras

                    Cameras = recordingServers.SelectMany(rs => rs.Cameras).ToList(),
                    CameraStreams = recordingServers.SelectMany(rs => rs.CameraStreams).ToList()
                };
            }
            catch (Exception ex)
            {
                ConnectionStatus = ClientConnectionStatus.InvalidCredentials;
                log.Log(LogLevel.Error, ex, "Error processing VMS Service " + serverUri.DnsSafeHost + ".");
                status = "Error processing VMS Service " + serverUri.DnsSafeHost + ": " + ex.Message;
                throw;
            }
        }
        /// <summary>
        /// Refreshes the status fields of a VmsService built by GetVmsService. It first uses this
        /// client's ConnectionStatus and then, when Online, opens a status session on each
        /// recording server. Each server is handled on its own: a failure is logged, the session is
        /// stopped if one began, and the loop continues. It reads serverUri and cameraHardwareKeys,
        /// so Initialize and GetVmsService must have run on this instance.
        /// </summary>
        public void GetVmsServiceState(VmsService vmsService)
        {
            if (vmsService == null)
                return;

            // Initialized matches no branch, which leaves the Warning status that GetVmsService
            // set.
            if (ConnectionStatus == ClientConnectionStatus.Connected)
                vmsService.Status = VmsServiceStatus.Online;
            else if (ConnectionStatus == ClientConnectionStatus.InvalidCredentials)
                vmsService.Status = VmsServiceStatus.InvalidCredentials;
            else if (ConnectionStatus == ClientConnectionStatus.ServerNotFound)
                vmsService.Status = VmsServiceStatus.Warning;
            // When not Connected, the message is the static status text, which may have come from
            // another instance.
            vmsService.StatusMessage = ConnectionStatus == ClientConnectionStatus.Connected ? null : status;

            // The handshake time is updated only on an Online state.
            if (vmsService.Status == VmsServiceStatus.Online)
                vmsService.HandshakeTimestamp = DateTime.UtcNow;

            // Per-server polling only happens when the site is Online and has at least one recording
            // server. A null list also stops here.
            if (vmsService.Status != VmsServiceStatus.Online || vmsService.RecordingServers?.Any() != true)
                return;

            // Establishing the Server status Session.
            var loginSettings = LoginSettingsCache.GetLoginSettings(serverUri.DnsSafeHost);

            // Login settings come from the SDK cache keyed by the server's DNS host, and their
            // token authorizes every status call in the loop.
            foreach (var recordingServer in vmsService.RecordingServers)
            {
                RecorderStatusService2 statusService = null;
                Guid sessionId = Guid.Empty;
                try
                {
                    // The web server URI stored by GetVmsService must parse as an absolute Uri, or
                    // this server falls into the catch below.
                    statusService = new RecorderStatusService2(new Uri(recordingServer.WebServerUri));
                    // sessionId stays Guid.Empty until this returns, which tells the catch block
                    // whether there is a session to stop.
                    sessionId = statusService.StartStatusSession(loginSettings.Token);

                    // Subscribe to status for all cameras on the recording server
                    var cameraKeys = recordingServer.Cameras.Select(cm => new Guid(cm.CameraKey)).ToList();
                    // The list holds, in order, every camera id, the hardware id of each camera
                    // found in cameraHardwareKeys, the recording server id and the site id. For
                    // example, two cameras on one hardware give six entries, with the shared
                    // hardware id appearing twice. Each key must be a GUID string or the Guid
                    // constructor throws.
                    cameraKeys.AddRange(recordingServer.Cameras.Where(cm => cameraHardwareKeys.ContainsKey(cm.CameraKey)).Select(cm => new Guid(cameraHardwareKeys[cm.CameraKey])));
                    cameraKeys.Add(new Guid(recordingServer.RecordingServerKey));
                    cameraKeys.Add(new Guid(recordingServer.VmsServiceKey));
                    statusService.SubscribeDeviceStatus(loginSettings.Token, sessionId, cameraKeys.ToArray());
                    statusService.SubscribeHardwareStatus(loginSettings.Token, sessionId, cameraKeys.ToArray());
                    statusService.SubscribeConfigurationStatus(loginSettings.Token, sessionId, true);

                    // Five reads follow: recorder attach and connection state, storage
                    // availability, hardware and camera device status for the keys, and per-device
                    // video statistics. The array results may be null and are checked before use.
                    AttachAndConnectionState recState = statusService.GetRecorderStatus(loginSettings.Token); // Recording Server Status
                    StorageStatus[] recStorages = statusService.GetRecordingStorageStatus(loginSettings.Token); // Storage(s) as configured in the xml
                    HardwareStatus[] hardwares = statusService.GetCurrentHardwareStatus(loginSettings.Token, cameraKeys.ToArray())?.HardwareStatusArray; // Hardware running on the database server are not accessible to us with this method.
                    CameraDeviceStatus[] devices = statusService.GetCurrentDeviceStatus(loginSettings.Token, cameraKeys.ToArray())?.CameraDeviceStatusArray; // Class containing status of the Camera devices
                    VideoDeviceStatistics[] statistics = statusService.GetVideoDeviceStatistics(loginSettings.Token, cameraKeys.ToArray());

                    #region Recording Server State

                    if (recordingServer.Enabled)
                    {
                        if (recState != null)
                        { 
                            recordingServer.AttachState = recState.AttachState;
                            recordingServer.ConnectionState = recState.ConnectionState;

                            // Attached and Connected together give Online, unless any configured
                            // storage reports unavailable, which gives StorageError. If only one
                            // of the two is off, the matching Attach or Connect warning is used.
                            // If both are off, a general Warning is set.
                            if (recordingServer.AttachState == "Attached" && recordingServer.ConnectionState == "Connected")
                            {
                                // A null storage array counts as no storage error.
                                if ((recStorages != null) && recStorages.Any(rss => !rss.Available))
                                    recordingServer.Status = RecordingServerStatus.StorageError;
                                else
                                    recordingServer.Status = RecordingServerStatus.Online;
                            }
                            else if (recordingServer.AttachState != "Attached" && recordingServer.ConnectionState == "Connected")
                            {
                                recordingServer.Status = RecordingServerStatus.NotAttached;
                                recordingServer.StatusMessage = "Recording Server Attach State: " + recState.AttachState;
                            }
                            else if (recordingServer.AttachState == "Attached" && recordingServer.ConnectionState != "Connected")
                            {
                                recordingServer.Status = RecordingServerStatus.NotConnected;
                                recordingServer.StatusMessage = "Recording Server Connection State: " + recState.ConnectionState;
                            }
                            else
                            {
                                recordingServer.Status = RecordingServerStatus.Warning;
                                recordingServer.StatusMessage = "Recording Server State - Attach State: " + recState.AttachState + " - Connection State: " + recState.ConnectionState;
                            }
                        }
                        else
                        {
                            recordingServer.Status = RecordingServerStatus.Warning;
                            recordingServer.StatusMessage = "No status was returned from the recording server";
                        }
                    }
                    else
                    {
                        recordingServer.Status = RecordingServerStatus.Disabled;
                        recordingServer.StatusMessage = null;
                    }

                    // The outage time is stamped with the current time on every call while the
                    // server is not Online. It is not kept from an earlier outage.
                    if (recordingServer.Status != RecordingServerStatus.Online)
                        recordingServer.InitialOutage = DateTime.UtcNow;

                    #endregion

                    #region Camera State

                    // Each camera's device status and statistics are matched by lowercase device
                    // id against CameraKey.
                    foreach (var camera in recordingServer.Cameras)
                    {

                        #region Handle Device Status

                        string hardwareKey = cameraHardwareKeys.ContainsKey(camera.CameraKey) ? cameraHardwareKeys[camera.CameraKey] : null;
                        if (!string.IsNullOrEmpty(hardwareKey) && hardwares != null)
                        {
                            // Hardwares with Device Enabled == false return no status.
                            var hwState = hardwares.FirstOrDefault(hs => hs.HardwareId.ToString().ToLower() == hardwareKey);
                        }

                        // Camera Device and Stream Statistics (devices with Device Enabled == false return no status)
                        var deviceState = devices != null ? devices.FirstOrDefault(cs => cs.DeviceId.ToString().ToLower() == camera.CameraKey) : null;
                        var statState = statistics != null ? statistics.FirstOrDefault(ss => ss.DeviceId.ToString().ToLower() == camera.CameraKey) : null;
                       
                        // Order of checks: disabled in the model gives Disabled, and no device
                        // status gives Warning. A device not both enabled and started gives
                        // Warning with both flags. Otherwise an error flag gives RecordingError,
                        // recording expected but absent gives NotRecording, and anything else is
                        // Good.
                        if (camera.Enabled)
                        {
                            if (deviceState != null)
                            {
                                camera.EnabledState = deviceState.Enabled;
                                camera.StartedState = deviceState.Started;
                                camera.RecordingState = deviceState.Recording;
                                camera.ErrorState = deviceState.Error;
                                // Used bytes come from the matching statistics entry, or null when
                                // there is none.
                                camera.StorageBytesUsedState = statState != null ? (long)statState.UsedSpaceInBytes : (long?)null;
                                
                                if (camera.EnabledState == true && camera.StartedState == true)
                                {
                                    if (camera.ErrorState == true)
                                    {
                                        // Camera has generally encountered an error state
                                        camera.Status = CameraStatus.RecordingError;
                                        camera.StatusMessage = string.Format("Camera State Error - Overflow: {0} - Writing GOP: {1} - Not Licensed: {2} - No Connection: {3}", 
                                            deviceState.ErrorOverflow, deviceState.ErrorWritingGop, deviceState.ErrorNotLicensed, deviceState.ErrorNoConnection);
                                    }
                                    else if (camera.RecordingEnabled == true && camera.RecordingState == false)
                                    {
                                        // Intended to record, but not recording
                                        camera.Status = CameraStatus.NotRecording;
                                        camera.StatusMessage = "Recording is enabled. Camera is online but not recording";
                                    }
                                    else
                                    {
                                        camera.Status = CameraStatus.Good;
                                        camera.StatusMessage = null;
                                    }
                                }
                                else
                                {
                                    camera.Status = CameraStatus.Warning;
                                    camera.StatusMessage = string.Format("Camera State - Enabled: {0} - Started: {1}", deviceState.Enabled, deviceState.Started);
                                }
                            }
                            else
                            {
                                camera.Status = CameraStatus.Warning;
                                camera.StatusMessage = "No status was returned from the camera";
                            }
                        }
                        else
                        {
                            camera.Status = CameraStatus.Disabled;
                            camera.StatusMessage = null;
                        }
                        #endregion

                        #region Handle Stream State

                        // A stream is only rated when its owning camera, looked up by CameraKey in
                        // this server's list, is enabled and the stream is set to record.
                        // Otherwise it is Disabled, with "Camera is disabled" only when the camera
                        // is the reason.
                        foreach (var cameraStream in camera.CameraStreams)
                        {
                            var cs = recordingServer.Cameras.FirstOrDefault(cam => cam.CameraKey == cameraStream.CameraKey);
                            if (cs?.Enabled == true && cameraStream.RecordEnabled == true)
                            {
                                // Stream statistics are matched by lowercase StreamId against the
                                // stream's reference-id key, inside the statistics entry of the
                                // current camera.
                                var ss = statState?.VideoStreamStatisticsArray?.FirstOrDefault(vss => vss.StreamId.ToString().ToLower() == cameraStream.CameraStreamKey);
                                if (ss != null)
                                {
                                    cameraStream.RecordingStreamState = ss.RecordingStream;
                                    cameraStream.LiveStreamState = ss.LiveStream;
                                    cameraStream.ImageResolutionWidthState = ss.ImageResolution?.Width;
                                    cameraStream.ImageResolutionHeightState = ss.ImageResolution?.Height;
                                    cameraStream.VideoFormatState = ss.VideoFormat;
                                    cameraStream.FpsState = ss.FPS;
                                    cameraStream.BpsState = (long)ss.BPS;
                                    // A reported stream that is recording is Good; any other
                                    // reported stream is NotRecording.
                                    cameraStream.Status = cameraStream.RecordingStreamState == true ? CameraStreamStatus.Good : CameraStreamStatus.NotRecording;
                                    cameraStream.StatusMessage = cameraStream.RecordingStreamState == true ? null : "Recording is enabled. Camera Stream is online but not recording";
                                }
                                else
                                {
                                    cameraStream.Status = CameraStreamStatus.Warning;
                                    cameraStream.StatusMessage = "No status was returned from the camera stream";
                                }
                            }
                            else
                            {
                                cameraStream.Status = CameraStreamStatus.Disabled;
                                cameraStream.StatusMessage = cs?.Enabled == true ? null : "Camera is disabled";
                            }
                        }

                        #endregion

                    }
                    #endregion


                    // Release all the resources used by the status object. Otherwise you will eventually reach the channel pool size and not be able to subscribe anymore.
                    statusService.StopStatusSession(loginSettings.Token, sessionId);

                }
                catch (Exception ex)
                {
                    // Logged at Info level. Camera and stream fields already set in this pass keep
                    // their values.
                    log.Log(LogLevel.Info, ex, "Error processing VMS Recording Server: " + recordingServer.Hostname + " :: " + recordingServer.RecordingServerKey + ".");

                    // Stopping is attempted only if a session was started. Its own failure is
                    // logged but not rethrown, so the loop can move on.
                    if (statusService != null && sessionId != Guid.Empty)
                    {
                        try { statusService.StopStatusSession(loginSettings.Token, sessionId); }
                        catch (Exception stopEx) { log.Log(LogLevel.Info, stopEx, "Unable to stop status session on recording server: " + recordingServer.Hostname + "."); }
                    }

                    if (recordingServer.Enabled)
                    {
                        recordingServer.Status = RecordingServerStatus.Warning;
                        recordingServer.StatusMessage = "No status was returned from the recording server";
                    }
                    else
                    {
                        recordingServer.Status = RecordingServerStatus.Disabled;
                        recordingServer.StatusMessage = null;
                    }
                }
            }
        }

        #endregion

        #region ................................................ TriggerFromAlertAsync ., SendAsEvent, SendAsAlarm, GetAlarmPriority, LogEvent
              
        /// <summary>
        /// Sends a batch without a known switch IP; the overload below looks it up once.
        /// </summary>
        public async Task TriggerFromAlertsAsync(IList<Alert> alerts, CancellationToken cancelToken = default(CancellationToken))
        {
            await TriggerFromAlertsAsync(alerts, null, cancelToken);
        }
        /// <summary>
        /// Resolves the switch IP at most once for the whole batch and passes it to each alert,
        /// processing the alerts one at a time in list order. Does nothing while the configuration
        /// is disabled.
        /// </summary>
        public async Task TriggerFromAlertsAsync(IList<Alert> alerts, IPAddress switchIP, CancellationToken cancelToken = default(CancellationToken))
        {
            if (!config.Enabled)
                return;

            switchIP = switchIP ?? await SwitchClient.GetSwitchIPAddress(cancelToken);

            foreach (var alert in alerts)
                await TriggerFromAlertAsync(alert, switchIP, cancelToken);
        }
        /// <summary>
        /// Turns one alert into an analytics event, triggers the matching user defined event and
        /// writes a CSV log line. InitializeConfiguration must have run, since the user defined
        /// event comes from the userDefinedEvents map by AlertTypeId.
        /// </summary>
        public async Task TriggerFromAlertAsync(Alert alert, IPAddress switchIP = null, CancellationToken cancelToken = default(CancellationToken))
        {
            if (!config.Enabled)
                return;

            // The message is split on " :: ". The first part heads the description, and the second
            // has each " - " turned into a line break. For example, "Port down :: Link lost -
            // Speed 0" gives the heading "Port down" and the details "Link lost\nSpeed 0\n"; with
            // no " :: " the details are just "\n". The message must contain some text, since the
            // first part is indexed directly.
            var messageParts = alert.Message.Split(new string[] { " :: " }, StringSplitOptions.RemoveEmptyEntries);
            var messageDetails = messageParts.Skip(1).FirstOrDefault()?.Replace(" - ", "\n") + "\n";

            // Looks for a source and a port: "... switch port 12 ..." gives source "switch" and
            // port "12", and "PortExtender (A) port Uplink 1" gives that source and "Uplink 1".
            // The leading .* is greedy, so when there are several matches the last one wins.
            Match alertPortMatch = Regex.Match(alert.Message, ".*(?<source>switch|PortExtender \\(.+\\)|EndpointDefender \\(.+\\)) port (?<port>[0-9]{1,2}|Uplink 1).*");

            string source = null;
            string port = null;

            string description = messageParts[0] + "\n\n";
            description += String.Format("Valrator Monitor IP: {0}\n", valratorIP);
            description += messageDetails;

            if (alertPortMatch.Success)
            {
                source = alertPortMatch.Groups["source"].Value;
                port = alertPortMatch.Groups["port"].Value;

                // The switch IP is looked up here only if none was passed in.
                if (source.Contains("switch"))
                    description += String.Format("Switch IP: {0}\n", switchIP ?? await SwitchClient.GetSwitchIPAddress(cancelToken));

                // For example, source "switch" and port "12" add "Switch Port: 12".
                description += source.Replace("switch", "Switch") + " Port: " + port + "\n";
            }

            // Whitelist violations also record the alert's own timestamp.
            if (alert.AlertTypeId == AlertType.WhitelistViolation.AlertTypeId)
                description += String.Format("Violation Time: {0}\n", alert.Timestamp);

            //
            // Trigger the Milestone User Defined Event linked to the alert's AlertTypeId (generates Milestone alarms and events)
            //
            var     udeEvent    = userDefinedEvents[alert.AlertTypeId];
            // The header ties the event to the user defined event and the shared analytics event,
            // and the description built above travels with it through the alarm client.
            EventHeader eventHeader = CreateEventHeader(analyticsEvent, udeEvent, source, port);
            SendAsEvent(eventHeader, description);

            // Triggering goes through a separate management connection and is matched by name. If
            // no event of that name exists, nothing is triggered and no error is raised.
            GetUserDefinedEventsVmo().FirstOrDefault(e => e.Name == udeEvent.Name)?.Trigger();

            LogEvent(alert.AlertTypeName, alert.SourceKey, alert.Message, description);
        }

        /// <summary>
        /// Builds the header for an outgoing event: a new ID, local time, the analytics event name
        /// as message, and an event source whose FQID points at the user defined event on this
        /// server. When both source and port are given, CustomTag names the port: "switch" and "7"
        /// give "Switch Port #7", and port "Uplink 1" gives "Switch Uplink Port" whatever the
        /// source.
        /// </summary>
        private EventHeader CreateEventHeader(AnalyticsEvent analyticsEvent, UserDefinedEvent udeSource, string source = null, string switchPort = null)
        {
            var eventSource = new EventSource
            {
                FQID = new FQID(serverId, Guid.Empty, new Guid(udeSource.Id), FolderType.No, Kind.TriggerEvent),
                Name = udeSource.Name,                
            };
            var eventHeader = new EventHeader
            {
                ID = Guid.NewGuid(),
                Timestamp = DateTime.Now,                
                Message = analyticsEvent.Name,
                Source = eventSource,
                Name = udeSource.Name,
                Type = udeSource.Name
            };

            if (!string.IsNullOrEmpty(source) && !string.IsNullOrEmpty(switchPort))
                eventHeader.CustomTag = switchPort == "Uplink 1" ? "Switch Uplink Port" : source.Replace("switch", "Switch") + " Port #" + switchPort;

            return eventHeader;
        }
        /// <summary>
        /// Wraps the header and description in an SDK analytics event located at this machine's
        /// host name with a fixed vendor name. The event is added through the alarm client for
        /// serverId.
        /// </summary>
        private void SendAsEvent(EventHeader eventHeader, string description)
        {
            var analyticsEvent = new VideoOS.Platform.Data.AnalyticsEvent
            {
                EventHeader = eventHeader,
                Location = Dns.GetHostName(),
                Description = description,
                Vendor = new Vendor { Name = "Valrator Technologies, Inc." }
            };

            alarmClientManager.GetAlarmClient(serverId).AddEvent(analyticsEvent);
        }
        /// <summary>
        /// Builds an Alarm in state New from the same header, location and vendor, and adds it
        /// through the alarm client for serverId with Add rather than AddEvent.
        /// </summary>
        private void SendAsAlarm(EventHeader eventHeader, string description)
        {
            var alarm = new Alarm
            {
                EventHeader = eventHeader,
                StateName = "New",
                State = 1, //Set the state to active.
                Location = Dns.GetHostName(),
                Description = description,
                Vendor = new Vendor { Name = "Valrator Technologies, Inc." }
            };

            alarmClientManager.GetAlarmClient(serverId).Add(alarm);
        }

        /// <summary>
        /// Maps an alert severity to one of the priority GUIDs stored on alarm definitions.
        /// </summary>
        private Guid GetAlarmPriority(AlertSeverity severity)
        {
            switch (severity)
            {
                // Critical, Serious and Error all map to high priority.
                case AlertSeverity.Critical:
                case AlertSeverity.Serious:
                case AlertSeverity.Error:
                    return Constants.PriorityHigh;
                // Warning and any severity not listed map to medium priority.
                case AlertSeverity.Warning:
                default:
                    return Constants.PriorityMedium;
                // Notice and Informational map to low priority.
                case AlertSeverity.Notice:
                case AlertSeverity.Informational:
                    return Constants.PriorityLow;
            }
        }
        /// <summary>
        /// Opens a management connection with the same credentials, prefixing Basic users, so
        /// "operator" becomes "[BASIC]\operator". The list is materialized before the connection is
        /// disposed at the end of the using block, and every call makes a new connection.
        /// </summary>
        private List<VideoOS.Management.VmoClient.UserDefinedEvent> GetUserDefinedEventsVmo()
        {
            var username = config.IsBasicUser ? "[BASIC]\\" + credentials.UserName : credentials.UserName;
            using (var vmo = new VmoClient(new ServerConnection(serverUri.Host, username, credentials.Password)))
            {
                return vmo.ManagementServer.UserDefinedEvents.ToList();
            }
        }

        /// <summary>
        /// A logger separate from log, used only by LogEvent.
        /// </summary>
        private static readonly Logger msLog = Logger.GetLogger("Milestone");
        /// <summary>
        /// Joins the four values with commas and no quoting, so commas or line breaks inside the
        /// message or details appear as they are in the line.
        /// </summary>
        public  static void LogEvent(string eventName, string eventSource, string message, string details)
        {
            // CSV format used for Milestone Event Logging
            // Event Name, Event Source, Message, Details
            msLog.Log(LogLevel.Info, eventName + "," + eventSource + "," + message + "," + details);
        }
        #endregion        

        /// <summary>
        /// Returns the first non-null value for name across the dictionaries, taken in order, or
        /// defaultValue when none has it.
        /// </summary>
        private static string GetFirstPropertyValue(IEnumerable<Dictionary<string, string>> props, string name, string defaultValue)
        {
            return props.Select(dict => GetPropertyValue(dict, name, null)).FirstOrDefault(val => val != null) ?? defaultValue;
        }
        /// <summary>
        /// A missing key yields defaultValue; a present key returns its stored value even when that
        /// value is null.
        /// </summary>
        private static string GetPropertyValue(Dictionary<string, string> props, string name, string defaultValue)
        {
            if (!props.ContainsKey(name))
                return defaultValue;
            return props[name];
        }
        /// <summary>
        /// Reverse lookup that finds the key whose value equals the item's StreamReferenceId. First
        /// throws InvalidOperationException when no entry matches.
        /// </summary>
        private static string GetStreamReferenceName(StreamUsageChildItem suci)
        {
            return suci.StreamReferenceIdValues.First(kvp => kvp.Value == suci.StreamReferenceId).Key;
        }
        /// <summary>
        /// Returns the first IPv4 address for the host name, or null when there is none or
        /// resolution throws for any reason, such as a null or unknown name.
        /// </summary>
        private static string ResolveIPv4Address(string hostname)
        {
            try
            { 
                return Dns.GetHostAddresses(hostname).FirstOrDefault(ip => ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)?.ToString();
            }
            catch { return null; }
        }
    }
}
