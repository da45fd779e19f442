/*
 * Same shape as the other integration results: a mandatory status string plus an optional
 * configuration object and log list. A null Status fails both serialization and deserialization; a
 * null Configuration or Logs is simply dropped from the output.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Valrator.Libraries.WebApi.MonitorApi
{
    [JsonObject]
    public class GetSyslogDto
    {
        private string status;
        private SyslogConfigurationDto configuration;
        private List<AlertLogEntryDto> logs;

        [JsonProperty("status", Required = Required.Always)]
        public string Status { get { return status; } set { status = value; } }

        [JsonProperty("configuration", NullValueHandling = NullValueHandling.Ignore)]
        public SyslogConfigurationDto Configuration { get { return configuration; } set { configuration = value; } }

        [JsonProperty("logs", NullValueHandling = NullValueHandling.Ignore)]
        public List<AlertLogEntryDto> Logs { get { return logs; } set { logs = value; } }
    }
}
