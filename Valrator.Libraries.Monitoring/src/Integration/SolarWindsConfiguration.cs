/*
 * Stores the SolarWinds connection settings as JSON in SolarWinds.json under the application's
 * base directory. When SolarWindsClient is given no configuration, it calls Load. If Load returns
 * null, the client uses a new instance, which is disabled. Save writes the settings or, given
 * null, deletes the file.
 */
using Newtonsoft.Json;
using Valrator.Libraries.Core;
using System;
using System.IO;

namespace Valrator.Libraries.Monitoring.Integration
{
    /// <summary>
    /// Contains all properties relating to connections to the SolarWinds Syslog integration.
    /// </summary>
    [JsonObject()]
    public class SolarWindsConfiguration
    {
        #region Properties

        [JsonProperty("enabled", NullValueHandling = NullValueHandling.Ignore)]
        public bool Enabled { get => enabled; set => enabled = value; }

        [JsonProperty("serverUri", NullValueHandling = NullValueHandling.Ignore)]
        public string ServerUri { get => serverUri; set => serverUri = value; }

        [JsonProperty("username", NullValueHandling = NullValueHandling.Ignore)]
        public string Username { get => username; set => username = value; }

        /// <summary>
        /// SolarWindsClient treats this value as Base64 of the UTF-8 password. It decodes the value
        /// in Initialize and encodes it when the client is built from plain credentials.
        /// </summary>
        [JsonProperty("password", NullValueHandling = NullValueHandling.Ignore)]
        public string Password { get => password; set => password = value; }

        #endregion Properties

        #region Methods

        public override string ToString()
        {
            // A new instance has enabled set to false, so it prints Disabled, and the client's
            // Initialize returns before connecting.
            if (!enabled)
                return "Disabled";
            return $"[{serverUri}] {username}";
        }

        public static SolarWindsConfiguration Load()
        {
            string configFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SolarWinds.json");
            if (!File.Exists(configFile))
                return null;

            return Utils.DeserializeObject<SolarWindsConfiguration>(File.ReadAllText(configFile));
        }

        public static void Save(SolarWindsConfiguration configuration)
        {
            string configFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SolarWinds.json");
            // Null means remove: the file is deleted if present, so the next Load returns null and
            // the client falls back to a disabled configuration.
            if (configuration == null)
            {
                if (File.Exists(configFile))
                    File.Delete(configFile);
            }
            else
                File.WriteAllText(configFile, Utils.SerializeObject(configuration));
        }

        #endregion Methods

        #region Declarations
        private bool enabled;
        private string serverUri;
        private string username;
        private string password;
        #endregion Declarations
    }
}
