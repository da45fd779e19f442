using Newtonsoft.Json;
using Valrator.Libraries.Core;
using System;
using System.IO;

namespace Valrator.Libraries.Monitoring.Integration
{
    /// <summary>
    /// Contains all properties relating to the Syslog integration, persisted as Syslog.json in the
    /// application directory. ServerUri is a host name or address, optionally with ":port".
    /// </summary>
    [JsonObject()]
    public class SyslogConfiguration
    {
        #region Properties

        [JsonProperty("enabled", NullValueHandling = NullValueHandling.Ignore)]
        public bool Enabled { get; set; }

        [JsonProperty("serverUri", NullValueHandling = NullValueHandling.Ignore)]
        public string ServerUri { get; set; }

        [JsonProperty("useTls", NullValueHandling = NullValueHandling.Ignore)]
        public bool UseTls { get; set; }

        [JsonProperty("ignoreCertErrors", NullValueHandling = NullValueHandling.Ignore)]
        public bool IgnoreCertErrors { get; set; }

        #endregion Properties

        #region Methods

        public override string ToString()
        {
            if (!Enabled)
                return "Disabled";
            return $"[{ServerUri}] TLS: {UseTls} - Ignore certificate errors: {IgnoreCertErrors}";
        }

        /// <summary>
        /// Returns null when no file exists. The client then falls back to a new, disabled
        /// configuration.
        /// </summary>
        public static SyslogConfiguration Load()
        {
            string configFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Syslog.json");
            if (!File.Exists(configFile))
                return null;

            return Utils.DeserializeObject<SyslogConfiguration>(File.ReadAllText(configFile));
        }

        /// <summary>
        /// Passing null deletes the stored file, so the next client built without arguments starts
        /// disabled.
        /// </summary>
        public static void Save(SyslogConfiguration configuration)
        {
            string configFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Syslog.json");
            if (configuration == null)
            {
                if (File.Exists(configFile))
                    File.Delete(configFile);
            }
            else
                File.WriteAllText(configFile, Utils.SerializeObject(configuration));
        }

        #endregion Methods
    }
}
