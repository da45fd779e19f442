/*
 * Holds registration data where Email and Password must be present and non-null; the premise URI
 * and thumbprint are optional and written as JSON null when unset.
 */
using Newtonsoft.Json;

namespace Valrator.Libraries.WebApi.MonitorApi
{
    [JsonObject]
    public class GetRegisterDataDto
    {
        [JsonProperty("monitorPremiseUri")]
        public string MonitorPremiseUri { get; set; }

        [JsonProperty("thumbprint")]
        public string Thumbprint { get; set; }

        [JsonProperty("email", Required = Required.Always)]
        public string Email { get; set; }

        [JsonProperty("password", Required = Required.Always)]
        public string Password { get; set; } 
    }
}
