// Stand-in for the VideoOS.Platform.ConfigurationItems namespace of the video management server's SDK
// (see VmsServers.cs): the configuration of the site logged in to. A folder copies its list from the
// stand-in state when it is made (so, as with the server, a folder made before a change does not show
// it); adding or removing an item changes the state and answers with a ServerTask.
using System;
using System.Collections.Generic;
using System.Linq;
using VideoOS.StandIn;

namespace VideoOS.Platform.ConfigurationItems
{
    public enum StateEnum
    {
        Success,
        Error,
    }

    /// <summary>The result of a change made on the server.</summary>
    public class ServerTask
    {
        internal ServerTask(StateEnum state) => State = state;

        /// <summary>
        /// Only the outcome is kept here, whereas the SDK's ServerTask also carries an ErrorText
        /// saying why a change failed.
        /// </summary>
        public StateEnum State { get; }

        internal static ServerTask Of(bool done) => new ServerTask(done ? StateEnum.Success : StateEnum.Error);
    }

    public class AnalyticsEvent
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
    }

    public class UserDefinedEvent
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
    }

    public class AlarmDefinition
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public string Description { get; set; }
        public string EventTypeGroup { get; set; }
        public string EventType { get; set; }
        public string SourceList { get; set; }
        public string Priority { get; set; }
    }

    public class AnalyticsEventFolder
    {
        public AnalyticsEventFolder() => AnalyticsEvents = Folders.Copy(s => s.AnalyticsEvents);

        public List<AnalyticsEvent> AnalyticsEvents { get; }

        /// <summary>Creates an analytics event; a name already in use is refused.</summary>
        public ServerTask AddAnalyticsEvent(string name) => Folders.Add(s => s.AnalyticsEvents, e => e.Name == name, id =>
            new AnalyticsEvent { Id = id.ToString(), Name = name, Path = $"AnalyticsEvent[{id}]" });

        public ServerTask RemoveAnalyticsEvent(string path) => Folders.Remove(s => s.AnalyticsEvents, e => e.Path == path);
    }

    public class UserDefinedEventFolder
    {
        public UserDefinedEventFolder() => UserDefinedEvents = Folders.Copy(s => s.UserDefinedEvents);

        public List<UserDefinedEvent> UserDefinedEvents { get; }

        /// <summary>Creates a user-defined event; a name already in use is refused.</summary>
        public ServerTask AddUserDefinedEvent(string name) => Folders.Add(s => s.UserDefinedEvents, e => e.Name == name, id =>
            new UserDefinedEvent { Id = id.ToString(), Name = name, Path = $"UserDefinedEvent[{id}]" });

        public ServerTask RemoveUserDefinedEvent(string path) => Folders.Remove(s => s.UserDefinedEvents, e => e.Path == path);
    }

    public class AlarmDefinitionFolder
    {
        public AlarmDefinitionFolder() => AlarmDefinitions = Folders.Copy(s => s.AlarmDefinitions);

        public List<AlarmDefinition> AlarmDefinitions { get; }

        /// <summary>A new alarm definition, made on the server when its Execute is called.</summary>
        public AddAlarmDefinitionServerTask AddAlarmDefinition() => new AddAlarmDefinitionServerTask();

        public ServerTask RemoveAlarmDefinition(string path) => Folders.Remove(s => s.AlarmDefinitions, d => d.Path == path);
    }

    public class AddAlarmDefinitionServerTask
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string EventTypeGroup { get; set; }
        public string EventType { get; set; }
        public string SourceList { get; set; }
        public string Priority { get; set; }

        /// <summary>Creates the alarm definition; one without a name or event type, or with a name in use, is refused.</summary>
        public ServerTask Execute()
        {
            if (string.IsNullOrEmpty(Name) || string.IsNullOrEmpty(EventType))
                return ServerTask.Of(false);
            return Folders.Add(s => s.AlarmDefinitions, d => d.Name == Name, id => new AlarmDefinition
            {
                Name = Name,
                Path = $"AlarmDefinition[{id}]",
                Description = Description,
                EventTypeGroup = EventTypeGroup,
                EventType = EventType,
                SourceList = SourceList,
                Priority = Priority,
            });
        }
    }

    public class RecordingServerFolder
    {
        public RecordingServerFolder() => RecordingServers = Folders.Copy(s => s.RecordingServers).ToArray();

        public RecordingServer[] RecordingServers { get; }
    }

    public class RecordingServer
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string HostName { get; set; }
        public string ActiveWebServerUri { get; set; }
        public string WebServerUri { get; set; }
        public bool Enabled { get; set; }
        public string TimeZoneName { get; set; }
        public HardwareFolder HardwareFolder { get; set; } = new HardwareFolder();
        public StorageFolder StorageFolder { get; set; } = new StorageFolder();
    }

    public class HardwareFolder
    {
        public List<Hardware> Hardwares { get; set; } = new List<Hardware>();
    }

    public class Hardware
    {
        public string Id { get; set; }
        public string Model { get; set; }
        public string Address { get; set; }
        public string UserName { get; set; }
        public HardwareDriverSettingsFolder HardwareDriverSettingsFolder { get; set; } = new HardwareDriverSettingsFolder();
        public CameraFolder CameraFolder { get; set; } = new CameraFolder();
    }

    public class HardwareDriverSettingsFolder
    {
        public List<HardwareDriverSettings> HardwareDriverSettings { get; set; } = new List<HardwareDriverSettings>();
    }

    public class HardwareDriverSettings
    {
        public List<HardwareDriverSettingsChildItem> HardwareDriverSettingsChildItems { get; set; } = new List<HardwareDriverSettingsChildItem>();
    }

    public class HardwareDriverSettingsChildItem
    {
        public ChildItemProperties Properties { get; set; } = new ChildItemProperties();
    }

    /// <summary>Driver settings of an item, keyed by their full names (e.g. "device/MacAddress/...").</summary>
    public class ChildItemProperties
    {
        /// <summary>The stand-in's data: full key name to value.</summary>
        public Dictionary<string, string> Values { get; set; } = new Dictionary<string, string>();

        public List<string> KeysFullName => Values.Keys.ToList();

        public string GetValue(string key) => Values.TryGetValue(key, out string value) ? value : null;
    }

    public class CameraFolder
    {
        public List<Camera> Cameras { get; set; } = new List<Camera>();
    }

    public class Camera
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public int Channel { get; set; }
        public bool Enabled { get; set; }
        public bool RecordingEnabled { get; set; }
        public double RecordingFramerate { get; set; }
        public DeviceDriverSettingsFolder DeviceDriverSettingsFolder { get; set; } = new DeviceDriverSettingsFolder();
        public StreamFolder StreamFolder { get; set; } = new StreamFolder();
    }

    public class DeviceDriverSettingsFolder
    {
        public List<DeviceDriverSettings> DeviceDriverSettings { get; set; } = new List<DeviceDriverSettings>();
    }

    public class DeviceDriverSettings
    {
        public DeviceDriverSettingsChildItem DeviceDriverSettingsChildItem { get; set; } = new DeviceDriverSettingsChildItem();
        public List<StreamChildItem> StreamChildItems { get; set; } = new List<StreamChildItem>();
    }

    public class DeviceDriverSettingsChildItem
    {
        public ChildItemProperties Properties { get; set; } = new ChildItemProperties();
    }

    public class StreamChildItem
    {
        public string DisplayName { get; set; }
        public ChildItemProperties Properties { get; set; } = new ChildItemProperties();
    }

    public class StreamFolder
    {
        public List<Stream> Streams { get; set; } = new List<Stream>();
    }

    public class Stream
    {
        public List<StreamUsageChildItem> StreamUsageChildItems { get; set; } = new List<StreamUsageChildItem>();
    }

    /// <summary>How a camera uses one of its streams; StreamReferenceIdValues maps stream names to ids.</summary>
    public class StreamUsageChildItem
    {
        public string StreamReferenceId { get; set; }
        public Dictionary<string, string> StreamReferenceIdValues { get; set; } = new Dictionary<string, string>();
        public bool Record { get; set; }
        public bool LiveDefault { get; set; }
        public string LiveMode { get; set; }
    }

    public class StorageFolder
    {
        public List<Storage> Storages { get; set; } = new List<Storage>();
    }

    public class Storage
    {
        public string Name { get; set; }
        public string DiskPath { get; set; }
        /// <summary>Capacity in MB.</summary>
        public int MaxSize { get; set; }
        /// <summary>The stand-in's data behind ReadStorageInformation, e.g. "UsedSpace" in MB.</summary>
        public Dictionary<string, string> Information { get; set; } = new Dictionary<string, string>();

        public StorageInformation ReadStorageInformation() => new StorageInformation(new Dictionary<string, string>(Information));
    }

    public class StorageInformation
    {
        private readonly Dictionary<string, string> properties;

        internal StorageInformation(Dictionary<string, string> properties) => this.properties = properties;

        public string GetProperty(string key) => properties.TryGetValue(key, out string value) ? value : null;
    }

    /// <summary>The site: name, description, version and its properties.</summary>
    public class Site
    {
        private readonly VmsServer server;

        public Site(FQID fqid)
        {
            ServerId = fqid.ServerId;
            server = VmsServers.Read(servers => servers.FirstOrDefault(s => s.ServerId == fqid.ObjectId))
                ?? throw new ArgumentException("No site has the id " + fqid.ObjectId + ".", nameof(fqid));
        }

        public ServerId ServerId { get; }
        public string Name => server.Name;
        public string Description => server.Description;
        public string Version => server.Version;

        public IEnumerable<string> GetPropertyKeys() => server.SiteProperties.Keys.ToList();

        public string GetProperty(string key) => server.SiteProperties.TryGetValue(key, out string value) ? value : null;
    }

    /// <summary>Reads and changes the configuration lists of the site logged in to.</summary>
    internal static class Folders
    {
        public static List<T> Copy<T>(Func<VmsServer, List<T>> list)
        {
            var server = SDK.Environment.CurrentServer();
            return VmsServers.Read(_ => list(server).ToList());
        }

        public static ServerTask Add<T>(Func<VmsServer, List<T>> list, Func<T, bool> sameName, Func<Guid, T> create)
        {
            var server = SDK.Environment.CurrentServer();
            return VmsServers.Change(() =>
            {
                if (list(server).Any(sameName))
                    return ServerTask.Of(false);
                list(server).Add(create(Guid.NewGuid()));
                return ServerTask.Of(true);
            });
        }

        public static ServerTask Remove<T>(Func<VmsServer, List<T>> list, Func<T, bool> match)
        {
            var server = SDK.Environment.CurrentServer();
            return VmsServers.Change(() => ServerTask.Of(list(server).RemoveAll(item => match(item)) > 0));
        }
    }
}
