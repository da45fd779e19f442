// Stand-in for the VideoOS.Management.VmoClient namespace of the video management server's SDK (see
// VmsServers.cs): the management client, used to trigger user-defined events. It signs in with a user
// name and password ("[BASIC]\" before the name for a basic user) checked against the stand-in state,
// and a trigger is recorded in the server's Received list.
using System;
using System.Collections.Generic;
using System.Linq;
using VideoOS.StandIn;

namespace VideoOS.Management.VmoClient
{
    public class ServerConnection
    {
        public ServerConnection(string host, string username, string password)
        {
            Host = host;
            Username = username;
            Password = password;
        }

        internal string Host { get; }
        internal string Username { get; }
        internal string Password { get; }
    }

    public class VmoClient : IDisposable
    {
        private const string BasicPrefix = "[BASIC]\\";

        public VmoClient(ServerConnection connection)
        {
            var server = VmsServers.Find(connection.Host)
                ?? throw new System.Net.WebException($"No management server answers at {connection.Host}.", System.Net.WebExceptionStatus.ConnectFailure);
            bool basic = connection.Username?.StartsWith(BasicPrefix, StringComparison.OrdinalIgnoreCase) == true;
            string username = basic ? connection.Username.Substring(BasicPrefix.Length) : connection.Username;
            if (basic != server.IsBasicUser
                || !string.Equals(username, server.Username, StringComparison.OrdinalIgnoreCase)
                || connection.Password != server.Password)
                throw new UnauthorizedAccessException($"The server {connection.Host} refused the credentials.");
            ManagementServer = new ManagementServer(server);
        }

        public ManagementServer ManagementServer { get; }

        public void Dispose()
        {
        }
    }

    public class ManagementServer
    {
        private readonly VmsServer server;

        internal ManagementServer(VmsServer server) => this.server = server;

        public IEnumerable<UserDefinedEvent> UserDefinedEvents =>
            VmsServers.Read(_ => server.UserDefinedEvents.Select(e => new UserDefinedEvent(server, e.Name)).ToList());
    }

    public class UserDefinedEvent
    {
        private readonly VmsServer server;

        internal UserDefinedEvent(VmsServer server, string name)
        {
            this.server = server;
            Name = name;
        }

        public string Name { get; }

        public void Trigger() => VmsServers.Change(() =>
        {
            server.Received.Add(new ReceivedMessage { Kind = "UserDefinedEvent", Name = Name, Timestamp = DateTime.Now });
            return true;
        });
    }
}
