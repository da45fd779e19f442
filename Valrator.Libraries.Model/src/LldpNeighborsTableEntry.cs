using Newtonsoft.Json;

namespace Valrator.Libraries.Model
{
    /// <summary>
    /// One row of a device's LLDP remote table: a neighbour seen on one of its ports.
    /// </summary>
    [JsonObject]
    public class LldpNeighborsTableEntry
    {
        /// <summary>
        /// The local port the neighbour's advertisement arrived on.
        /// </summary>
        [JsonProperty("arrivalPortIndex")]
        public uint ArrivalPortIndex { get; set; }

        /// <summary>
        /// LLDP chassis id subtype; 4 (macAddress) means MacAddress holds the chassis id.
        /// </summary>
        [JsonProperty("chassisIdSubtype")]
        public int ChassisIdSubtype { get; set; }

        [JsonProperty("macAddress")]
        public string MacAddress { get; set; }

        [JsonProperty("sysName")]
        public string SysName { get; set; }

        [JsonProperty("sysDesc")]
        public string SysDesc { get; set; }

        /// <summary>
        /// First byte of the enabled system capabilities bit set.
        /// </summary>
        [JsonProperty("sysCapEnabled")]
        public byte SysCapEnabled { get; set; }
    }
}
