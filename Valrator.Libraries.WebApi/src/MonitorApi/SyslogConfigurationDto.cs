/*
 * Holds syslog forwarding settings: an enabled flag, a server URI, and whether to use TLS and
 * ignore certificate errors. No key is required, so missing flags read as false and a missing URI
 * reads as null.
 */
using Newtonsoft.Json;


namespace Valrator.Libraries.WebApi.MonitorApi
{
    [JsonObject]
    public class SyslogConfigurationDto
    {
        private bool enabled;
        private string serverUri;
        private bool useTls;
        private bool ignoreCertErrors;

        /// <summary>
        /// NullValueHandling.Ignore can only ever drop a null ServerUri. The three bools cannot be
        /// null, so they are always written, false included.
        /// </summary>
        [JsonProperty("enabled", NullValueHandling = NullValueHandling.Ignore)]
        public bool Enabled
        {
            get
            {
                return enabled;
            }
            set
            {
                enabled = value;
            }
        }


        [JsonProperty("serverUri", NullValueHandling = NullValueHandling.Ignore)]
        public string ServerUri
        {
            get
            {
                return serverUri;
            }
            set
            {
                serverUri = value;
            }
        }

        /// <summary>
        /// UseTls and IgnoreCertErrors are independent flags, and nothing here ties them to each
        /// other or to Enabled.
        /// </summary>
        [JsonProperty("useTls", NullValueHandling = NullValueHandling.Ignore)]
        public bool UseTls
        {
            get
            {
                return useTls;
            }
            set
            {
                useTls = value;
            }
        }

        [JsonProperty("ignoreCertErrors", NullValueHandling = NullValueHandling.Ignore)]
        public bool IgnoreCertErrors
        {
            get
            {
                return ignoreCertErrors;
            }
            set
            {
                ignoreCertErrors = value;
            }
        }
    }
}
