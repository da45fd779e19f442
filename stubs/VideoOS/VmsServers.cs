// Stand-in state for the VideoOS SDK (the SDK of a video management server, a host program that cannot
// be had here). The SDK's calls in this assembly act on this state instead of on a server:
// - VmsServers holds the management servers that "exist": their address, the one user that may log in,
//   site details, licence, configuration items (analytics events, user-defined events, alarm
//   definitions, recording servers with hardware, cameras, streams and storages) and the status each
//   recording server reports.
// - What the client sends (events, alarms, triggered user-defined events) is appended to the server's
//   Received list, and created/removed configuration items change its lists, so a test can read it back.
// A test fills the state with VmsServers.Add; a run points the environment variable VIDEOOS_STATE at a
// JSON file holding a list of VmsServer objects, which is read on first use and written back after
// every change.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using VideoOS.Platform.ConfigurationItems;
using VideoOS.Platform.SDK.Proxy.Status2;

namespace VideoOS.StandIn
{
    /// <summary>One management server (site) of the stand-in.</summary>
    public class VmsServer
    {
        /// <summary>The address the client is configured with, e.g. http://127.0.0.1/.</summary>
        public string Uri { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        /// <summary>A basic user signs in with Basic authentication, any other with Negotiate (Windows).</summary>
        public bool IsBasicUser { get; set; }

        public Guid ServerId { get; set; } = Guid.NewGuid();
        public string ServerType { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Version { get; set; }
        /// <summary>The site's properties, e.g. DomainName, ComputerName, TimeZone.</summary>
        public Dictionary<string, string> SiteProperties { get; set; } = new Dictionary<string, string>();
        /// <summary>The site item's properties, e.g. ConnectionState, ProductName.</summary>
        public Dictionary<string, string> SiteItemProperties { get; set; } = new Dictionary<string, string>();
        public string LicenseSlc { get; set; }
        public DateTime LicenseExpire { get; set; }

        public List<AnalyticsEvent> AnalyticsEvents { get; set; } = new List<AnalyticsEvent>();
        public List<UserDefinedEvent> UserDefinedEvents { get; set; } = new List<UserDefinedEvent>();
        public List<AlarmDefinition> AlarmDefinitions { get; set; } = new List<AlarmDefinition>();
        public List<RecordingServer> RecordingServers { get; set; } = new List<RecordingServer>();
        public List<RecorderStatus> RecorderStatuses { get; set; } = new List<RecorderStatus>();

        /// <summary>Events, alarms and triggered user-defined events the clients sent, oldest first.</summary>
        public List<ReceivedMessage> Received { get; set; } = new List<ReceivedMessage>();

        /// <summary>Tokens of the current logins.</summary>
        [JsonIgnore]
        internal HashSet<string> Tokens { get; } = new HashSet<string>();

        internal string Host => new Uri(Uri).Host;
    }

    /// <summary>What one recording server reports through its status service.</summary>
    public class RecorderStatus
    {
        /// <summary>The recording server's web server address, which the status service is opened on.</summary>
        public string WebServerUri { get; set; }
        public string AttachState { get; set; }
        public string ConnectionState { get; set; }
        public List<StorageStatus> Storages { get; set; } = new List<StorageStatus>();
        public List<HardwareStatus> Hardware { get; set; } = new List<HardwareStatus>();
        public List<CameraDeviceStatus> Devices { get; set; } = new List<CameraDeviceStatus>();
        public List<VideoDeviceStatistics> Statistics { get; set; } = new List<VideoDeviceStatistics>();

        [JsonIgnore]
        internal HashSet<Guid> Sessions { get; } = new HashSet<Guid>();
    }

    /// <summary>An event, alarm or user-defined event trigger that reached the server.</summary>
    public class ReceivedMessage
    {
        /// <summary>"Event", "Alarm" or "UserDefinedEvent".</summary>
        public string Kind { get; set; }
        public Guid Id { get; set; }
        public DateTime Timestamp { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string Message { get; set; }
        public string SourceName { get; set; }
        public Guid SourceObjectId { get; set; }
        public string CustomTag { get; set; }
        public string Location { get; set; }
        public string Description { get; set; }
        public string VendorName { get; set; }
        public string StateName { get; set; }
        public int State { get; set; }
    }

    public static class VmsServers
    {
        public const string StateFileVariable = "VIDEOOS_STATE";

        private static readonly object gate = new object();
        private static List<VmsServer> servers;

        /// <summary>Adds a server to the state (and to the state file, if one is set).</summary>
        public static void Add(VmsServer server)
        {
            lock (gate)
            {
                Servers.Add(server);
                Save();
            }
        }

        /// <summary>Empties the in-memory state, so the next use starts again from the state file (or from nothing).</summary>
        public static void Clear()
        {
            lock (gate)
                servers = null;
        }

        /// <summary>The server with this host name, or null.</summary>
        public static VmsServer Find(string host)
        {
            lock (gate)
                return Servers.FirstOrDefault(s => string.Equals(s.Host, host, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Runs a change of the state under the state's lock and writes the state file after it.</summary>
        internal static T Change<T>(Func<T> change)
        {
            lock (gate)
            {
                T result = change();
                Save();
                return result;
            }
        }

        internal static T Read<T>(Func<List<VmsServer>, T> read)
        {
            lock (gate)
                return read(Servers);
        }

        private static List<VmsServer> Servers
        {
            get
            {
                if (servers == null)
                {
                    string path = StateFile;
                    servers = path != null && File.Exists(path)
                        ? JsonConvert.DeserializeObject<List<VmsServer>>(File.ReadAllText(path)) ?? new List<VmsServer>()
                        : new List<VmsServer>();
                }
                return servers;
            }
        }

        private static string StateFile
        {
            get
            {
                string path = System.Environment.GetEnvironmentVariable(StateFileVariable);
                return string.IsNullOrEmpty(path) ? null : path;
            }
        }

        private static void Save()
        {
            string path = StateFile;
            if (path != null)
                File.WriteAllText(path, JsonConvert.SerializeObject(servers, Formatting.Indented));
        }
    }
}
