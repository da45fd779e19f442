// Stand-in for the VideoOS.Platform.SDK namespaces of the video management server's SDK (see
// VmsServers.cs): initialising the SDK, adding a server, logging in with the credentials it was added
// with (checked against the stand-in state's user), logging out, and the login exceptions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using VideoOS.Platform.Login;
using VideoOS.Platform.SDK.Platform;
using VideoOS.StandIn;

namespace VideoOS.Platform.SDK.Platform
{
    public class ServerNotFoundMIPException : Exception
    {
        public ServerNotFoundMIPException(string message) : base(message)
        {
        }
    }

    public class InvalidCredentialsMIPException : Exception
    {
        public InvalidCredentialsMIPException(string message) : base(message)
        {
        }
    }
}

namespace VideoOS.Platform.SDK
{
    public static class Environment
    {
        internal class SiteLogin
        {
            public VmsServer Server;
            public Uri Uri;
            public LoginSettings Settings;
            public FQID FQID;
        }

        private static readonly object gate = new object();
        private static readonly Dictionary<string, CredentialCache> addedServers = new Dictionary<string, CredentialCache>();
        private static readonly Dictionary<string, SiteLogin> logins = new Dictionary<string, SiteLogin>();

        /// <summary>The login made last (the site the configuration refers to), or null.</summary>
        internal static SiteLogin CurrentLogin { get; private set; }

        public static void Initialize()
        {
            lock (gate)
                EnvironmentManager.Instance = EnvironmentManager.Instance ?? new EnvironmentManager();
        }

        public static void UnInitialize()
        {
            lock (gate)
            {
                foreach (var login in logins.Values)
                    login.Server.Tokens.Remove(login.Settings.Token);
                logins.Clear();
                addedServers.Clear();
                CurrentLogin = null;
                EnvironmentManager.Instance = null;
            }
        }

        /// <summary>Registers a server and the credentials to log in to it with (masterOnly is not used here).</summary>
        public static void AddServer(Uri uri, CredentialCache credentialCache, bool masterOnly)
        {
            lock (gate)
            {
                if (EnvironmentManager.Instance == null)
                    throw new InvalidOperationException("The SDK is not initialized.");
                addedServers[Key(uri)] = credentialCache;
            }
        }

        public static void RemoveServer(Uri uri)
        {
            lock (gate)
            {
                Logout(uri);
                addedServers.Remove(Key(uri));
            }
        }

        /// <summary>Logs in to an added server (the flag is not used here).</summary>
        public static void Login(Uri uri, bool secureOnly)
        {
            lock (gate)
            {
                if (!addedServers.TryGetValue(Key(uri), out CredentialCache credentialCache))
                    throw new ServerNotFoundMIPException($"The server {uri} has not been added.");
                var server = Authenticate(uri, credentialCache);
                var settings = new LoginSettings(Guid.NewGuid().ToString(),
                    server.IsBasicUser ? "[BASIC]\\" + server.Username : server.Username);
                server.Tokens.Add(settings.Token);
                var serverId = new ServerId(server.ServerId, uri, server.ServerType, new UserContext(new[] { settings }));
                var login = new SiteLogin
                {
                    Server = server,
                    Uri = uri,
                    Settings = settings,
                    FQID = new FQID(serverId, Guid.Empty, server.ServerId, FolderType.No, Guid.Empty),
                };
                logins[Key(uri)] = login;
                CurrentLogin = login;
            }
        }

        public static bool IsLoggedIn(Uri uri)
        {
            lock (gate)
                return logins.ContainsKey(Key(uri));
        }

        public static void Logout(Uri uri)
        {
            lock (gate)
            {
                if (!logins.TryGetValue(Key(uri), out SiteLogin login))
                    return;
                login.Server.Tokens.Remove(login.Settings.Token);
                logins.Remove(Key(uri));
                if (CurrentLogin == login)
                    CurrentLogin = logins.Values.LastOrDefault();
            }
        }

        /// <summary>Reads the site item of the server, signing in with the given credentials.</summary>
        public static Item LoadSiteItem(Uri uri, CredentialCache credentialCache)
        {
            var server = Authenticate(uri, credentialCache);
            return VmsServers.Read(_ => new Item(new Dictionary<string, string>(server.SiteItemProperties)));
        }

        internal static VmsServer CurrentServer() =>
            CurrentLogin?.Server ?? throw new InvalidOperationException("The SDK is not logged in to a server.");

        internal static LoginSettings FindLoginSettings(string host)
        {
            lock (gate)
                return logins.Values.FirstOrDefault(l => string.Equals(l.Uri.Host, host, StringComparison.OrdinalIgnoreCase))?.Settings;
        }

        /// <summary>The server at this address, if the credentials name its user with its password and sign-in kind.</summary>
        private static VmsServer Authenticate(Uri uri, CredentialCache credentialCache)
        {
            var server = VmsServers.Find(uri.Host) ?? throw new ServerNotFoundMIPException($"No management server answers at {uri}.");
            var credential = credentialCache?.GetCredential(uri, server.IsBasicUser ? "Basic" : "Negotiate");
            if (credential == null
                || !string.Equals(credential.UserName, server.Username, StringComparison.OrdinalIgnoreCase)
                || credential.Password != server.Password)
                throw new InvalidCredentialsMIPException($"The server {uri} refused the credentials.");
            return server;
        }

        private static string Key(Uri uri) => uri.GetLeftPart(UriPartial.Authority).ToLowerInvariant();
    }
}
