/*
 * JSON record of one whitelist violation: when it happened, the switch port, its type, the source
 * and destination addresses, and the IP protocol and port involved.
 */
using Newtonsoft.Json;
using System;

namespace Valrator.Libraries.Switch.Model
{
    [JsonObject]
    public class WhitelistViolation
    {
        [JsonProperty("time")]
        public DateTime Time { get; set; }

        [JsonProperty("switchPort")]
        public string SwitchPort { get; set; }

        [JsonProperty("violationType")]
        public string ViolationType { get; set; }

        [JsonProperty("sourceAddress")]
        public string SourceAddress { get; set; }

        [JsonProperty("destinationAddress")]
        public string DestinationAddress { get; set; }

        [JsonProperty("ipProtocol")]
        public int IPProtocol { get; set; }

        /// <summary>
        /// Being ushort, values outside 0–65535 cannot deserialize here.
        /// </summary>
        [JsonProperty("ipPort")]
        public ushort IPPort { get; set; }
    }
}
