/*
 * Carries the target of a syslog test, which SolarWindsApiClient.TestSyslog sends to
 * api/solarwinds/testSyslog.
 */
using Newtonsoft.Json;

namespace Valrator.Libraries.WebApi.MonitorApi
{
    [JsonObject]
    public class TestSyslogDto
    {
        private string hostname;
        private bool useTls;
        private bool ignoreCertErrors;

        /// <summary>
        /// Only hostname is required, so a missing or null hostname fails in Json.NET. The two
        /// flags may be left out, and they then read as false.
        /// </summary>
        [JsonProperty("hostname")]
        [JsonRequired]
        public string Hostname
        {
            get
            {
                return hostname;
            }
            set
            {
                hostname = value;
            }
        }

        /// <summary>
        /// Being bools, these are always serialized despite NullValueHandling.Ignore.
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
