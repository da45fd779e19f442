/*
 * JSON wrapper for a single list of IP address violations, null if absent.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Valrator.Libraries.Switch.Model
{
    [JsonObject]
    public class WhitelistViolations
    {
        [JsonProperty("ipAddressViolations")]
        public List<WhitelistViolation> IPAddressViolations { get; set; }
    }
}
