// Stand-in for the VideoOS.Platform.Login namespace of the video management server's SDK (see
// VmsServers.cs): building the credentials the SDK logs in with, and the login token of a site.
using System;
using System.Net;

namespace VideoOS.Platform.Login
{
    public static class Util
    {
        /// <summary>Credentials for the server, for the given sign-in kind ("Basic" or "Negotiate").</summary>
        public static CredentialCache BuildCredentialCache(Uri uri, string username, string password, string authType)
        {
            var cache = new CredentialCache();
            cache.Add(uri, authType, new NetworkCredential(username, password));
            return cache;
        }
    }

    public static class LoginSettingsCache
    {
        /// <summary>The login to the server with this host name, or null when the SDK is not logged in to it.</summary>
        public static LoginSettings GetLoginSettings(string host) => SDK.Environment.FindLoginSettings(host);
    }

    /// <summary>One login: its token (for the status services) and the user name it was made with.</summary>
    public class LoginSettings
    {
        internal LoginSettings(string token, string fullyQualifiedUserName)
        {
            Token = token;
            FullyQualifiedUserName = fullyQualifiedUserName;
        }

        public string Token { get; }
        public string FullyQualifiedUserName { get; }
    }
}
