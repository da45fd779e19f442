/*
 * JSON model of a port extender: its name, MAC, port count, firmware, serial, model, uplink speed,
 * a pending-upgrade flag, a master string and its license. Unlike Port, its numbers and flags are
 * not nullable, so a missing key reads as 0 or false and cannot be told apart from a reported zero
 * or false. Mac and Master stay plain strings with no parsing, unlike the PhysicalAddress fields
 * in MediaWatcher.
 */
namespace Valrator.Libraries.Switch.Model
{
    using Newtonsoft.Json;

    [JsonObject]
    public class PortExtender
    {
        private string name;
        private string mac;
        /// <summary>
        /// Ports is a count here, not a list of Port objects as in Overview.
        /// </summary>
        private int ports;
        private string firmware;
        private string serial;
        private string model;
        private int uplinkSpeed;
        private bool upgradePending;
        private string master;
        private License license;

        [JsonProperty("name")]
        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        [JsonProperty("mac")]
        public string Mac
        {
            get { return this.mac; }
            set { this.mac = value; }
        }

        [JsonProperty("ports")]
        public int Ports
        {
            get { return this.ports; }
            set { this.ports = value; }
        }

        [JsonProperty("firmware")]
        public string Firmware
        {
            get { return this.firmware; }
            set { this.firmware = value; }
        }

        [JsonProperty("serial")]
        public string Serial
        {
            get { return this.serial; }
            set { this.serial = value; }
        }

        [JsonProperty("model")]
        public string Model
        {
            get { return this.model; }
            set { this.model = value; }
        }

        [JsonProperty("uplinkSpeed")]
        public int UplinkSpeed
        {
            get { return this.uplinkSpeed; }
            set { this.uplinkSpeed = value; }
        }

        [JsonProperty("upgradePending")]
        public bool UpgradePending
        {
            get { return this.upgradePending; }
            set { this.upgradePending = value; }
        }

        [JsonProperty("master")]
        public string Master
        {
            get { return this.master; }
            set { this.master = value; }
        }

        [JsonProperty("license")]
        public License License
        {
            get { return this.license; }
            set { this.license = value; }
        }
    }
}
