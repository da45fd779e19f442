using Newtonsoft.Json;

namespace Valrator.Libraries.Model
{
    /// <summary>
    /// A registered EndpointDefender (a remote managed switch) as last read from the device.
    /// </summary>
    [JsonObject]
    public class EndpointDefender
    {
        [JsonProperty("name"), JsonRequired]
        public string Name { get; set; }

        /// <summary>
        /// Untrusted devices never take licensed ports.
        /// </summary>
        [JsonProperty("status"), JsonRequired]
        public EndpointDefenderStatus Status { get; set; }

        [JsonProperty("modelName")]
        public string ModelName { get; set; }

        [JsonProperty("serialNumber")]
        public string SerialNumber { get; set; }

        [JsonProperty("firmware")]
        public string Firmware { get; set; }

        [JsonProperty("ports")]
        public int Ports { get; set; }

        [JsonProperty("macAddress")]
        public string MacAddress { get; set; }

        [JsonProperty("ipAddress")]
        public string IPAddress { get; set; }

        [JsonProperty("subnetMask")]
        public string SubnetMask { get; set; }

        [JsonProperty("location")]
        public string Location { get; set; }

        /// <summary>
        /// PoE budget in watts.
        /// </summary>
        [JsonProperty("maximumPoEPower")]
        public int MaximumPoEPower { get; set; }

        /// <summary>
        /// Set when the unit's licence is applied: null until then, which counts as not licensed.
        /// </summary>
        [JsonProperty("isLicensed")]
        public bool? IsLicensed { get; set; }

        /// <summary>
        /// Licence features, comma separated.
        /// </summary>
        [JsonProperty("firmwareLicenseFeatures")]
        public string FirmwareLicenseFeatures { get; set; }

        [JsonProperty("cameraDefenseEnabled")]
        public bool? CameraDefenseEnabled { get; set; }

        [JsonProperty("cameraDefenseStatus")]
        public CameraDefenseStatus CameraDefenseStatus { get; set; }

        [JsonProperty("portTable")]
        public BridgePortEntry[] PortTable { get; set; }

        [JsonProperty("macTable")]
        public BridgeMacTableEntry[] MacTable { get; set; }

        [JsonProperty("lldpNeighborsTable")]
        public LldpNeighborsTableEntry[] LldpNeighborsTable { get; set; }
    }
}
