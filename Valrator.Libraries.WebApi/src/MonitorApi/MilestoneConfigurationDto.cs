using Newtonsoft.Json;
using System;
using System.Text;

namespace Valrator.Libraries.WebApi.MonitorApi 
{
    /// <summary>
    /// Milestone connection settings as sent to and read from the service.
    /// </summary>
    [JsonObject]
    public class MilestoneConfigurationDto
    {
        private bool enabled;
        private string serverUri;
        private string username;
        private string password;
        private bool isBasicUser;

        /// <summary>
        /// Value types are never null, so the ignore setting has no effect on enabled or
        /// isBasicUser.
        /// </summary>
        [JsonProperty("enabled", NullValueHandling = NullValueHandling.Ignore)]
        public bool Enabled { get { return enabled; } set { enabled = value; } }

        [JsonProperty("serverUri", NullValueHandling = NullValueHandling.Ignore)]
        public string ServerUri { get { return serverUri; } set { serverUri = value; } }

        [JsonProperty("username", NullValueHandling = NullValueHandling.Ignore)]
        public string Username { get { return username; } set { username = value; } }

        [JsonProperty("password", NullValueHandling = NullValueHandling.Ignore)]
        public string Password {
            get { return password; }
			// The setter Base64-encodes the UTF-8 bytes, so the getter returns the encoded form,
			// and reading and setting again encodes twice. For example, "ab" is stored as "YWI=".
			// Deserializing also passes through the setter. A null value stays null.
			set { password = value == null ? null : Convert.ToBase64String(UTF8Encoding.UTF8.GetBytes(value)); } }

        [JsonProperty("isBasicUser", NullValueHandling = NullValueHandling.Ignore)]
        public bool IsBasicUser { get { return isBasicUser; } set { isBasicUser = value; } }
    }
}
