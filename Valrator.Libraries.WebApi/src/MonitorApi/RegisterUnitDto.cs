/*
 * Models a unit registration request in which only email and password are required, so the other
 * keys may be absent on input.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Valrator.Libraries.WebApi.MonitorApi
{
    [JsonObject]
    public class RegisterUnitDto
    {
        [JsonProperty("monitorPremiseUri")]
        public string MonitorPremiseUri { get; set; }

        [JsonProperty("thumbprint")]
        public string Thumbprint { get; set; }
        
        [JsonProperty("email")]
        [JsonRequired]
        public string Email { get; set; }

        [JsonProperty("password")]
        [JsonRequired]
        public string Password { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// These nullable ids stay null when their key is absent. Json.NET then writes them as JSON
        /// null unless the serializer is set to ignore nulls.
        /// </summary>
        [JsonProperty("accountId")]
        public long? AccountId { get; set; }

        [JsonProperty("locationId")]
        public long? LocationId { get; set; }

        [JsonProperty("tagIds")]
        public List<long> TagIds { get; set; }
    }
}
