/*
 * Maps a JSON description of the switch system itself: hardware identity, firmware, port and PoE
 * counts, partition count and operating mode, each property forwarding to a private field under
 * its JsonProperty key.
 */
using Newtonsoft.Json;

namespace Valrator.Libraries.Switch.Model
{
    /// <summary>
    /// Inside namespace Valrator.Libraries.Switch.Model the simple name System binds to this class
    /// before the framework namespace, so code in that namespace that names framework types by
    /// qualified name must write global::System.
    /// </summary>
    [Newtonsoft.Json.JsonObject]
    public class System
    {

        [Newtonsoft.Json.JsonProperty("defaultPassword")]
        public bool DefaultPassword { get => defaultPassword; set => defaultPassword = value; }
        [Newtonsoft.Json.JsonProperty("firmware")]
        public string Firmware { get => firmware; set => firmware = value; }
        [Newtonsoft.Json.JsonProperty("firmwareFlavor")]
        public string FirmwareFlavor { get => firmwareFlavor; set => firmwareFlavor = value; }
        [Newtonsoft.Json.JsonProperty("mac")]
        public string Mac { get => mac; set => mac = value; }
        [Newtonsoft.Json.JsonProperty("manufacturer")]
        public string Manufacturer { get => manufacturer; set => manufacturer = value; }
        [Newtonsoft.Json.JsonProperty("model")]
        public string Model { get => model; set => model = value; }
        [Newtonsoft.Json.JsonProperty("operatingMode")]
        public OperatingMode OperatingMode { get => operatingMode; set => operatingMode = value; }
        [Newtonsoft.Json.JsonProperty("partitionCount")]
        public int PartitionCount { get => partitionCount; set => partitionCount = value; }
        /// <summary>
        /// PoE is an int here, while Resources carries its "poe" key as a double, so the same key
        /// name maps to different numeric types in the two classes.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("poe")]
        public int PoE { get => poe; set => poe = value; }
        [Newtonsoft.Json.JsonProperty("ports")]
        public int Ports { get => ports; set => ports = value; }
        [Newtonsoft.Json.JsonProperty("serial")]
        public string Serial { get => serial; set => serial = value; }
        [Newtonsoft.Json.JsonProperty("processor")]
        public string Processor { get => processor; set => processor = value; }
        private bool defaultPassword;
        private string firmware;
        private string firmwareFlavor;
        private string mac;
        private string manufacturer;
        private string model;
        private OperatingMode operatingMode;
        private int partitionCount;
        private int poe;
        private int ports;
        private string serial;
        private string processor;
    }
}
