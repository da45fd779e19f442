/*
 * Carries two optional request values; a null Days is written as JSON null, not omitted.
 */
using Newtonsoft.Json;

namespace Valrator.Libraries.WebApi.MonitorApi
{
    public class DashboardRequestDto
    {
        [JsonProperty("days")]
        public int? Days { get; set; }

        [JsonProperty("logfilter")]
        public string LogFilter { get; set; }
    }
}
