/*
 * Returns one integration's status, configuration and logs. Required.Always makes a null or
 * missing Status throw a JsonSerializationException, while Configuration and Logs are optional:
 * left out of the JSON when null and null when the key is missing.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Valrator.Libraries.WebApi.MonitorApi
{
    [JsonObject]
    public class GetSolarWindsDto
    {
        private string status;
        private SolarWindsConfigurationDto configuration;
        private List<AlertLogEntryDto> logs;

        [JsonProperty("status", Required = Required.Always)]
        public string Status { get { return status; } set { status = value; } }

        [JsonProperty("configuration", NullValueHandling = NullValueHandling.Ignore)]
        public SolarWindsConfigurationDto Configuration { get { return configuration; } set { configuration = value; } }

        [JsonProperty("logs", NullValueHandling = NullValueHandling.Ignore)]
        public List<AlertLogEntryDto> Logs { get { return logs; } set { logs = value; } }
    }
}
