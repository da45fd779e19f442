// Stand-in for the VideoOS.Platform.Data and VideoOS.Platform.Proxy.AlarmClient namespaces of the video
// management server's SDK (see VmsServers.cs): events and alarms, and the alarm client that delivers
// them to the server, which here appends them to the server's Received list in the stand-in state.
using System;
using System.Collections.Generic;
using System.Linq;
using VideoOS.Platform.Data;
using VideoOS.StandIn;

namespace VideoOS.Platform.Data
{
    public class EventSource
    {
        public FQID FQID { get; set; }
        public string Name { get; set; }
    }

    public class EventHeader
    {
        public Guid ID { get; set; }
        public DateTime Timestamp { get; set; }
        public string Message { get; set; }
        public EventSource Source { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string CustomTag { get; set; }
    }

    public class Vendor
    {
        public string Name { get; set; }
    }

    public class AnalyticsEvent
    {
        public EventHeader EventHeader { get; set; }
        public string Location { get; set; }
        public string Description { get; set; }
        public Vendor Vendor { get; set; }
    }

    public class Alarm
    {
        public EventHeader EventHeader { get; set; }
        public string StateName { get; set; }
        public int State { get; set; }
        public string Location { get; set; }
        public string Description { get; set; }
        public Vendor Vendor { get; set; }
    }
}

namespace VideoOS.Platform.Proxy.AlarmClient
{
    public class AlarmClientManager
    {
        private readonly Dictionary<Guid, AlarmClient> clients = new Dictionary<Guid, AlarmClient>();

        /// <summary>The alarm client of a server the SDK is logged in to.</summary>
        public AlarmClient GetAlarmClient(ServerId serverId)
        {
            lock (clients)
            {
                if (!clients.TryGetValue(serverId.Id, out AlarmClient client))
                {
                    var server = VmsServers.Read(servers => servers.FirstOrDefault(s => s.ServerId == serverId.Id))
                        ?? throw new InvalidOperationException("No server has the id " + serverId.Id + ".");
                    clients[serverId.Id] = client = new AlarmClient(server);
                }
                return client;
            }
        }

        public void Clear()
        {
            lock (clients)
                clients.Clear();
        }
    }

    /// <summary>Sends events and alarms to the server's event server.</summary>
    public class AlarmClient
    {
        private readonly VmsServer server;

        internal AlarmClient(VmsServer server) => this.server = server;

        public void AddEvent(AnalyticsEvent analyticsEvent) =>
            Deliver("Event", analyticsEvent.EventHeader, analyticsEvent.Location, analyticsEvent.Description, analyticsEvent.Vendor, null, 0);

        public void Add(Alarm alarm) =>
            Deliver("Alarm", alarm.EventHeader, alarm.Location, alarm.Description, alarm.Vendor, alarm.StateName, alarm.State);

        private void Deliver(string kind, EventHeader header, string location, string description, Vendor vendor, string stateName, int state)
        {
            if (header == null)
                throw new ArgumentException("An event needs an event header.");
            VmsServers.Change(() =>
            {
                server.Received.Add(new ReceivedMessage
                {
                    Kind = kind,
                    Id = header.ID,
                    Timestamp = header.Timestamp,
                    Name = header.Name,
                    Type = header.Type,
                    Message = header.Message,
                    SourceName = header.Source?.Name,
                    SourceObjectId = header.Source?.FQID?.ObjectId ?? Guid.Empty,
                    CustomTag = header.CustomTag,
                    Location = location,
                    Description = description,
                    VendorName = vendor?.Name,
                    StateName = stateName,
                    State = state,
                });
                return true;
            });
        }
    }
}
