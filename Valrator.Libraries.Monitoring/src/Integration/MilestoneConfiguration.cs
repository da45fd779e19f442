/*
 * Persists the Milestone connection settings as JSON in Milestone.json under the application's
 * base directory. Load reads that file back and Save writes or removes it. ToString gives a
 * one-line summary for display.
 */
using Newtonsoft.Json;
using Valrator.Libraries.Core;
using System;
using System.IO;

namespace Valrator.Libraries.Monitoring.Integration
{
    [JsonObject()]
    public class MilestoneConfiguration
    {
        #region Properties

        [JsonProperty("enabled", NullValueHandling = NullValueHandling.Ignore)]
        public bool Enabled { get; set; }

        [JsonProperty("serverUri", NullValueHandling = NullValueHandling.Ignore)]
        public string ServerUri { get; set; }

        [JsonProperty("username", NullValueHandling = NullValueHandling.Ignore)]
        public string Username { get; set; }

        [JsonProperty("password", NullValueHandling = NullValueHandling.Ignore)]
        public string Password { get; set; }

        [JsonProperty("isBasicUser", NullValueHandling = NullValueHandling.Ignore)]
        public bool IsBasicUser { get; set; }

        #endregion Properties

        #region Methods

        public override string ToString()
        {
            // A disabled configuration prints only Disabled and hides the server and user,
            // whatever they hold.
            if (!Enabled)
                return "Disabled";
            return $"[{ServerUri}] {Username}";
        }

        /// <summary>
        /// Returns null rather than a default configuration when the file does not exist, so
        /// callers must handle the missing case themselves.
        /// </summary>
        public static MilestoneConfiguration Load()
        {
            string configFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Milestone.json");
            if (!File.Exists(configFile))
                return null;

            return Utils.DeserializeObject<MilestoneConfiguration>(File.ReadAllText(configFile));
        }

        public static void Save(MilestoneConfiguration configuration)
        {
            string configFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Milestone.json");
            // Passing null clears the stored settings by deleting the file, so a later Load
            // returns null.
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
