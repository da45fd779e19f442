/*
 * Carries a port group's settings as a JSON object through Newtonsoft.Json. Each property is bound
 * to the camelCase key in its JsonProperty attribute, so the key string, not the C# name, fixes
 * the wire format.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Valrator.Libraries.Switch.Model
{
    [Newtonsoft.Json.JsonObject]
    public class PortGroup
    {
        [Newtonsoft.Json.JsonProperty("name")]
        public string Name { get; set; }
        [Newtonsoft.Json.JsonProperty("members")]
        public List<string> Members { get; set; }
        [Newtonsoft.Json.JsonProperty("trackDestinationAddressViolations")]
        public bool TrackDestinationAddressViolations { get; set; }
        [Newtonsoft.Json.JsonProperty("trackSourceAddressViolations")]
        public bool TrackSourceAddressViolations { get; set; }
        [Newtonsoft.Json.JsonProperty("enabled")]
        public bool Enabled { get; set; } = true;
        [Newtonsoft.Json.JsonProperty("allowedDestinationServices")]
        public List<Service> AllowedDestinationServices { get; set; }
        [Newtonsoft.Json.JsonProperty("blockedDestinationServices")]
        public List<Service> BlockedDestinationServices { get; set; }
        [Newtonsoft.Json.JsonProperty("allowedDestinationAddresses")]
        public List<string> AllowedDestinationAddresses { get; set; }
        [Newtonsoft.Json.JsonProperty("allowedSourceAddresses")]
        public List<string> AllowedSourceAddresses { get; set; }
    }
}
