/*
 * Maps one switch port from JSON and converts it to a BridgePortEntry. Almost every field is
 * nullable, so a key the switch omits stays null instead of reading as false or zero, and
 * ToBridgePortEntry chooses a default wherever it reads one. Only Number is a plain int, so a
 * missing "number" key becomes 0.
 */
namespace Valrator.Libraries.Switch.Model
{
    using Newtonsoft.Json;
    using Valrator.Libraries.Model;
    using global::System.Collections.Generic;

    [JsonObject]
    public class Port
    {
        private bool? aclEnabled;
        private bool? lockedPoeStateMismatch;
        private bool? enabled;
        /// <summary>
        /// MAC addresses are kept as plain strings with no format check, and each list is null when
        /// its key is absent.
        /// </summary>
        private List<string> macsBound;
        private List<string> macsDiscovered;
        private List<DiscoveredDevice> devicesDiscovered;
        private int number;
        private int? poeClass;
        private bool? poeEnabled;
        private string poeMode;
        private double? powerDraw;
        private double? powerLimit;
        private int? receiveCableLength;
        private string receiveCableStatus;
        private double? receiveRate;
        private int? speed;
        private bool? state;
        private int? transmitCableLength;
        private string transmitCableStatus;
        private double? transmitRate;
        private int? overloadCount;

        [JsonProperty("aclEnabled")]
        public bool? AclEnabled
        {
            get { return this.aclEnabled; }
            set { this.aclEnabled = value; }
        }

        [JsonProperty("lockedPoeStateMismatch")]
        public bool? LockedPoeStateMismatch
        {
            get { return this.lockedPoeStateMismatch; }
            set { this.lockedPoeStateMismatch = value; }
        }

        [JsonProperty("enabled")]
        public bool? Enabled
        {
            get { return this.enabled; }
            set { this.enabled = value; }
        }

        [JsonProperty("macsBound")]
        public List<string> MacsBound
        {
            get
            {
                return this.macsBound;
            }
            set
            {
                this.macsBound = value;
            }
        }

        [JsonProperty("macsDiscovered")]
        public List<string> MacsDiscovered
        {
            get
            {
                return this.macsDiscovered;
            }
            set
            {
                this.macsDiscovered = value;
            }
        }

        [JsonProperty("devicesDiscovered")]
        public List<DiscoveredDevice> DevicesDiscovered
        {
            get
            {
                return this.devicesDiscovered;
            }

            set
            {
                this.devicesDiscovered = value;
            }
        }

        [JsonProperty("number")]
        public int Number
        {
            get { return this.number; }
            set { this.number = value; }
        }

        [JsonProperty("poeClass")]
        public int? PoEClass
        {
            get { return this.poeClass; }
            set { this.poeClass = value; }
        }

        [JsonProperty("poeEnabled")]
        public bool? PoEEnabled
        {
            get { return this.poeEnabled; }
            set { this.poeEnabled = value; }
        }

        [JsonProperty("poeMode")]
        public string PoEMode
        {
            get { return this.poeMode; }
            set { this.poeMode = value; }
        }

        [JsonProperty("powerDraw")]
        public double? PowerDraw
        {
            get { return this.powerDraw; }
            set { this.powerDraw = value; }
        }

        [JsonProperty("powerLimit")]
        public double? PowerLimit
        {
            get { return this.powerLimit; }
            set { this.powerLimit = value; }
        }

        [JsonProperty("receiveCableLength")]
        public int? ReceiveCableLength
        {
            get { return this.receiveCableLength; }
            set { this.receiveCableLength = value; }
        }

        [JsonProperty("receiveCableStatus")]
        public string ReceiveCableStatus
        {
            get { return this.receiveCableStatus; }
            set { this.receiveCableStatus = value; }
        }

        [JsonProperty("receiveRate")]
        public double? ReceiveRate
        {
            get { return this.receiveRate; }
            set { this.receiveRate = value; }
        }

        [JsonProperty("speed")]
        public int? Speed
        {
            get { return this.speed; }
            set { this.speed = value; }
        }

        [JsonProperty("state")]
        public bool? State
        {
            get { return this.state; }
            set { this.state = value; }
        }

        [JsonProperty("transmitCableLength")]
        public int? TransmitCableLength
        {
            get { return this.transmitCableLength; }
            set { this.transmitCableLength = value; }
        }

        [JsonProperty("transmitCableStatus")]
        public string TransmitCableStatus
        {
            get { return this.transmitCableStatus; }
            set { this.transmitCableStatus = value; }
        }

        [JsonProperty("transmitRate")]
        public double? TransmitRate
        {
            get { return this.transmitRate; }
            set { this.transmitRate = value; }
        }

        [JsonProperty("overloadCount")]
        public int? OverloadCount
        {
            get { return this.overloadCount; }
            set { this.overloadCount = value; }
        }

        /// <summary>
        /// Builds the bridge-port entry for this port; descriptionPrefix and ifIndex come from the
        /// caller, so the index does not have to match Number.
        /// </summary>
        public BridgePortEntry ToBridgePortEntry(string descriptionPrefix, int ifIndex)
        {
            // IfType is fixed at 6 for every port, and a null Speed becomes an IfSpeed of 0 before
            // the cast to uint.
            var bridgePortEntry = new BridgePortEntry { IfType = 6, IfIndex = ifIndex, IfSpeed = (uint)(Speed ?? 0) };

            // With prefix "Port" and Number 3 the description is "Port 3"; a null prefix gives "
            // 3" with a leading space.
            bridgePortEntry.IfDescription = $"{descriptionPrefix} {Number}";
            // Only a State of true gives 1; false and null both give 2, so an unreported state
            // cannot be told apart from false. Enabled is mapped to IfAdminStatus by the same
            // rule.
            bridgePortEntry.IfOperStatus = (State ?? false) ? 1 : 2;
            bridgePortEntry.IfAdminStatus = (Enabled ?? false) ? 1 : 2;
            // The rates are passed on as nullable values, so unlike speed and status, a missing
            // rate stays null in the entry.
            bridgePortEntry.TransmitRate = TransmitRate;
            bridgePortEntry.ReceiveRate = ReceiveRate;

            return bridgePortEntry;
        }
    }
}
