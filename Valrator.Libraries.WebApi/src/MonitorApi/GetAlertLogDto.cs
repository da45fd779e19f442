/*
 * Wraps alert log entries; a null list is omitted from written JSON and an absent key leaves it
 * null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Valrator.Libraries.WebApi.MonitorApi
{
    [JsonObject]
    public class GetAlertLogDto
    {
        private List<AlertLogEntryDto> logs;

        [JsonProperty("logs", NullValueHandling = NullValueHandling.Ignore)]
        public List<AlertLogEntryDto> Logs { get { return logs; } set { logs = value; } }
    }
}
