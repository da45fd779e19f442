using System;
using System.Linq;
using Newtonsoft.Json;

namespace Valrator.Libraries.Model
{
    /// <summary>
    /// A registered SNMP device (a third-party switch) as last polled.
    /// </summary>
    [JsonObject]
    public class SnmpDevice : ICloneable
    {
        /// <summary>
        /// "{sysObjectID}-{MAC}" of the device.
        /// </summary>
        [JsonProperty("endpointDefenderKey"), JsonRequired]
        public string EndpointDefenderKey { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Attention when the last poll failed; StatusMessage then holds the error.
        /// </summary>
        [JsonProperty("status"), JsonRequired]
        public EndpointDefenderStatus Status { get; set; }

        [JsonProperty("statusMessage", NullValueHandling = NullValueHandling.Include)]
        public string StatusMessage { get; set; }

        [JsonProperty("manufacturer")]
        public string Manufacturer { get; set; }

        [JsonProperty("modelName")]
        public string ModelName { get; set; }

        [JsonProperty("serialNumber")]
        public string SerialNumber { get; set; }

        [JsonProperty("firmware")]
        public string Firmware { get; set; }

        /// <summary>
        /// Number of Ethernet ports in the device's port table.
        /// </summary>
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

        [JsonProperty("dnsServer")]
        public string DnsServer { get; set; }

        [JsonProperty("connectionType")]
        public string ConnectionType { get; set; }

        [JsonProperty("location")]
        public string Location { get; set; }

        /// <summary>
        /// PoE budget in watts; null when the device does not report it.
        /// </summary>
        [JsonProperty("maximumPoEPower")]
        public uint? MaximumPoEPower { get; set; }

        [JsonProperty("poeConsumptionPower")]
        public uint? PoeConsumptionPower { get; set; }

        [JsonProperty("dhcpServerEnabled")]
        public bool? DhcpServerEnabled { get; set; }

        /// <summary>
        /// sysServices: the sum of the SnmpServiceType layers the device offers.
        /// </summary>
        [JsonProperty("snmpServices")]
        public int? SnmpServices { get; set; }

        /// <summary>
        /// lldpStatsRemTablesLastChangeTime of the poll that read LldpNeighborsTable; an unchanged
        /// value lets the next poll reuse the table.
        /// </summary>
        [JsonProperty("lastNeighborTableChange")]
        public uint? LastNeighborTableChange { get; set; }

        [JsonProperty("registerTimestamp")]
        public DateTime? RegisterTimestamp { get; set; }

        [JsonProperty("cameraDefenseStatus")]
        public CameraDefenseStatus CameraDefenseStatus { get; set; }

        [JsonProperty("portTable")]
        public BridgePortEntry[] PortTable { get; set; }

        [JsonProperty("macTable")]
        public BridgeMacTableEntry[] MacTable { get; set; }

        [JsonProperty("lldpNeighborsTable")]
        public LldpNeighborsTableEntry[] LldpNeighborsTable { get; set; }

        /// <summary>
        /// The camera defense status is cloned and the tables are new arrays, but the table rows
        /// are shared with the source.
        /// </summary>
        public SnmpDevice Clone()
        {
            return new SnmpDevice
            {
                EndpointDefenderKey = EndpointDefenderKey,
                Name = Name,
                Status = Status,
                StatusMessage = StatusMessage,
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
                SnmpServices = SnmpServices,
                LastNeighborTableChange = LastNeighborTableChange,
                RegisterTimestamp = RegisterTimestamp,
                CameraDefenseStatus = CameraDefenseStatus?.Clone(),
                PortTable = PortTable?.ToArray(),
                MacTable = MacTable?.ToArray(),
                LldpNeighborsTable = LldpNeighborsTable?.ToArray(),
            };
        }

        object ICloneable.Clone()
        {
            return Clone();
        }
    }
}
