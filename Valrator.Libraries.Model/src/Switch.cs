using System;
using System.Linq;
using Newtonsoft.Json;

namespace Valrator.Libraries.Model
{
    /// <summary>
    /// The unit's own managed switch, with its port, address and neighbour tables.
    /// </summary>
    [JsonObject]
    public class Switch : ICloneable
    {
        /// <summary>
        /// JsonRequired: reading fails if switchKey, name or status is missing or null.
        /// </summary>
        [JsonProperty("switchKey"), JsonRequired]
        public string SwitchKey { get; set; }

        [JsonProperty("name"), JsonRequired]
        public string Name { get; set; }

        [JsonProperty("status"), JsonRequired]
        public SwitchStatus Status { get; set; }

        /// <summary>
        /// Written as an explicit null instead of being left out.
        /// </summary>
        [JsonProperty("statusMessage", NullValueHandling = NullValueHandling.Include)]
        public string StatusMessage { get; set; }

        [JsonProperty("type")]
        public SwitchType Type { get; set; }

        [JsonProperty("manufacturer")]
        public string Manufacturer { get; set; }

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

        [JsonProperty("gateway")]
        public string Gateway { get; set; }

        /// <summary>
        /// DNS servers, comma separated.
        /// </summary>
        [JsonProperty("dnsServer")]
        public string DnsServer { get; set; }

        /// <summary>
        /// How the switch gets its address, as the switch names it ("static" or "dhcp").
        /// </summary>
        [JsonProperty("connectionType")]
        public string ConnectionType { get; set; }

        [JsonProperty("location")]
        public string Location { get; set; }

        /// <summary>
        /// PoE budget in watts.
        /// </summary>
        [JsonProperty("maximumPoEPower")]
        public int MaximumPoEPower { get; set; }

        /// <summary>
        /// PoE power drawn now, in watts.
        /// </summary>
        [JsonProperty("poeConsumptionPower")]
        public uint PoeConsumptionPower { get; set; }

        [JsonProperty("dhcpServerEnabled")]
        public bool DhcpServerEnabled { get; set; }

        /// <summary>
        /// Set when the unit's licence is applied: null until then, which counts as not licensed.
        /// </summary>
        [JsonProperty("isLicensed")]
        public bool? IsLicensed { get; set; }

        [JsonProperty("firmwareLicenseName")]
        public string FirmwareLicenseName { get; set; }

        [JsonProperty("firmwareLicenseCustomer")]
        public string FirmwareLicenseCustomer { get; set; }

        [JsonProperty("firmwareLicenseDate")]
        public DateTime? FirmwareLicenseDate { get; set; }

        [JsonProperty("firmwareLicenseExpiration")]
        public DateTime? FirmwareLicenseExpiration { get; set; }

        /// <summary>
        /// Licence features, comma separated.
        /// </summary>
        [JsonProperty("firmwareLicenseFeatures")]
        public string FirmwareLicenseFeatures { get; set; }

        /// <summary>
        /// Nullable, unlike CameraHealthEnabled, so a missing key stays null rather than false.
        /// </summary>
        [JsonProperty("cameraDefenseEnabled")]
        public bool? CameraDefenseEnabled { get; set; }

        [JsonProperty("cameraDefenseStatus")]
        public CameraDefenseStatus CameraDefenseStatus { get; set; }

        [JsonProperty("cameraHealthEnabled")]
        public bool CameraHealthEnabled { get; set; }

        [JsonProperty("cameraHealthStatus")]
        public CameraHealthStatus CameraHealthStatus { get; set; }

        /// <summary>
        /// A table is null when its key is absent; Clone keeps it null.
        /// </summary>
        [JsonProperty("portTable")]
        public BridgePortEntry[] PortTable { get; set; }

        [JsonProperty("macTable")]
        public BridgeMacTableEntry[] MacTable { get; set; }

        [JsonProperty("lldpNeighborsTable")]
        public LldpNeighborsTableEntry[] LldpNeighborsTable { get; set; }

        /// <summary>
        /// The camera defense and health statuses are cloned and the tables are new arrays, but
        /// the table rows are shared with the source.
        /// </summary>
        public Switch Clone()
        {
            // Every property must be listed here. One left out comes back at its default in the
            // clone, and only the statuses get their own Clone.
            return new Switch
            {
                SwitchKey = SwitchKey,
                Name = Name,
                Status = Status,
                StatusMessage = StatusMessage,
                Type = Type,
                Manufacturer = Manufacturer,
                ModelName = ModelName,
                SerialNumber = SerialNumber,
                Firmware = Firmware,
                Ports = Ports,
                MacAddress = MacAddress,
                IPAddress = IPAddress,
                SubnetMask = SubnetMask,
                Gateway = Gateway,
                DnsServer = DnsServer,
                ConnectionType = ConnectionType,
                Location = Location,
                MaximumPoEPower = MaximumPoEPower,
                PoeConsumptionPower = PoeConsumptionPower,
                DhcpServerEnabled = DhcpServerEnabled,
                IsLicensed = IsLicensed,
                FirmwareLicenseName = FirmwareLicenseName,
                FirmwareLicenseCustomer = FirmwareLicenseCustomer,
                FirmwareLicenseDate = FirmwareLicenseDate,
                FirmwareLicenseExpiration = FirmwareLicenseExpiration,
                FirmwareLicenseFeatures = FirmwareLicenseFeatures,
                CameraDefenseEnabled = CameraDefenseEnabled,
                CameraDefenseStatus = CameraDefenseStatus?.Clone(),
                CameraHealthEnabled = CameraHealthEnabled,
                CameraHealthStatus = CameraHealthStatus?.Clone(),
                PortTable = PortTable?.ToArray(),
                MacTable = MacTable?.ToArray(),
                LldpNeighborsTable = LldpNeighborsTable?.ToArray(),
            };
        }

        /// <summary>
        /// Returns the same typed copy as the public Clone.
        /// </summary>
        object ICloneable.Clone()
        {
            return Clone();
        }
    }
}
