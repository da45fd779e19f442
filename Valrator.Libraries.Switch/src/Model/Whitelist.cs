/*
 * JSON model of one numbered whitelist with separate source and destination address lists. Each
 * side has a flag for tracking violations and its own violation history. All three lists default
 * to null, so a key missing from the JSON leaves its list null rather than empty.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Valrator.Libraries.Switch.Model
{
    [JsonObject]
    public class Whitelist
    {
        /// <summary>
        /// Stays 0 when the JSON has no "number" key.
        /// </summary>
        [JsonProperty("number")]
        public int Number { get; set; } = 0;

        [JsonProperty("sourceAddressWhitelist")]
        public List<string> SourceWhitelist { get; set; } = null;

        [JsonProperty("sourceAddressTrackViolations")]
        public bool SourceTrackViolations { get; set; } = false;

        [JsonProperty("sourceViolationHistory")]
        public List<WhitelistViolation> SourceViolationHistory { get; set; } = null;

        /// <summary>
        /// Like the source list, this is null rather than empty when absent.
        /// </summary>
        [JsonProperty("destinationAddressWhitelist")]
        public List<string> DestinationWhitelist { get; set; } = null;

        [JsonProperty("destinationAddressTrackViolations")]
        public bool DestinationTrackViolations { get; set; } = false;

        [JsonProperty("destinationViolationHistory")]
        public List<WhitelistViolation> DestinationViolationHistory { get; set; } = null;
    }
}
