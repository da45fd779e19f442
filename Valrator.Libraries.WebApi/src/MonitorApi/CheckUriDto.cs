using Newtonsoft.Json;
using Valrator.Libraries.Model;

namespace Valrator.Libraries.WebApi.MonitorApi
{
    /// <summary>
    /// URI to check, with an optional certificate.
    /// </summary>
    [JsonObject]
    public class CheckUriDto
    {
        [JsonProperty("uri"), JsonRequired]
        public string Uri { get; set; }

        /// <summary>
        /// Certificate model from the monitor agent
        /// </summary>
        [JsonProperty("certificate")]
        public Certificate Certificate { get; set; }
    }
}
