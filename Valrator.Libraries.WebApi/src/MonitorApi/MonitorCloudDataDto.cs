/*
 * Describes the cloud monitoring state: account, provisioning flag, reporting and updating
 * switches, proxy and logs.
 */
using Newtonsoft.Json;
using Valrator.Libraries.Model;
using System.Collections.Generic;

namespace Valrator.Libraries.WebApi.MonitorApi
{
    [JsonObject]
    public class MonitorCloudDataDto
    {
        [JsonProperty("account")]
        public Account Account { get; set; }

        [JsonProperty("isPendingProvisioning")]
        public bool IsPendingProvisioning { get; set; }

        /// <summary>
        /// Required.Always on a bool means the key must appear in the input; a missing key throws
        /// instead of defaulting to false. UpdatingEnabled follows the same rule.
        /// </summary>
        [JsonProperty("reportingEnabled", Required = Required.Always)]
        public bool ReportingEnabled { get; set; }

        [JsonProperty("updatingEnabled", Required = Required.Always)]
        public bool UpdatingEnabled { get; set; }

        [JsonProperty("proxy")]
        public string Proxy { get; set; }

        [JsonProperty("logs")]
        public List<AlertLogEntryDto> Logs { get; set; }
    }
}
