using System;
using Newtonsoft.Json;

namespace Valrator.Libraries.Model
{
    /// <summary>
    /// An EndpointDefender registered to this unit, as kept in EndpointDefenders.json.
    /// </summary>
    [JsonObject]
    public class RegisteredEndpointDefender
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("model")]
        public string Model { get; set; }

        [JsonProperty("serial")]
        public string Serial { get; set; }

        [JsonProperty("macAddress")]
        public string MacAddress { get; set; }

        [JsonProperty("ipAddress")]
        public string IPAddress { get; set; }

        [JsonProperty("location")]
        public string Location { get; set; }

        [JsonProperty("registeredTimestamp")]
        public DateTime RegisteredTimestamp { get; set; }
    }
}
