/*
 * Bundles an integration's status string with its optional configuration and log entries. Status
 * must be present and non-null on both read and write; the other two are omitted from output when
 * null and stay null when absent.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Valrator.Libraries.WebApi.MonitorApi
{
    [JsonObject]
    public class GetMilestoneDto
    {
        private string status;
        private MilestoneConfigurationDto configuration;
        private List<AlertLogEntryDto> logs;

        [JsonProperty("status", Required = Required.Always)]
        public string Status { get { return status; } set { status = value; } }

        [JsonProperty("configuration", NullValueHandling = NullValueHandling.Ignore)]
        public MilestoneConfigurationDto Configuration { get { return configuration; } set { configuration = value; } }

        [JsonProperty("logs", NullValueHandling = NullValueHandling.Ignore)]
        public List<AlertLogEntryDto> Logs { get { return logs; } set { logs = value; } }
    }
}
