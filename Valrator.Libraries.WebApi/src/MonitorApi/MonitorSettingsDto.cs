/*
 * Both settings are nullable and dropped from the JSON when null, so a payload carries only the
 * values that were set; an empty instance serializes to an empty object.
 */
using Newtonsoft.Json;

namespace Valrator.Libraries.WebApi.MonitorApi
{
    [JsonObject]
    public class MonitorSettingsDto
    {
        private bool? reportingEnabled;
        private string proxy;

        [JsonProperty("reportingEnabled", NullValueHandling = NullValueHandling.Ignore)]
        public bool? ReportingEnabled { get { return reportingEnabled; } set { reportingEnabled = value; } }

        [JsonProperty("proxy", NullValueHandling = NullValueHandling.Ignore)]
        public string Proxy { get { return proxy; } set { proxy = value; } }   
    }
}
