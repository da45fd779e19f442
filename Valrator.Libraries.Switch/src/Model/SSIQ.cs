/*
 * Binds a JSON object describing one SSIQ unit: identity strings, port count, uplink speed, an
 * upgrade flag and a nested license, each property passing straight through to its private field.
 */
using Newtonsoft.Json;

namespace Valrator.Libraries.Switch.Model
{
    [Newtonsoft.Json.JsonObject]
    public class SSIQ
    {
        [Newtonsoft.Json.JsonProperty("name")]
        public string Name { get => name; set => name = value; }
        [Newtonsoft.Json.JsonProperty("mac")]
        public string Mac { get => mac; set => mac = value; }
        [Newtonsoft.Json.JsonProperty("ports")]
        public int Ports { get => ports; set => ports = value; }
        [Newtonsoft.Json.JsonProperty("firmware")]
        public string Firmware { get => firmware; set => firmware = value; }
        [Newtonsoft.Json.JsonProperty("serial")]
        public string Serial { get => serial; set => serial = value; }
        [Newtonsoft.Json.JsonProperty("model")]
        public string Model { get => model; set => model = value; }
        [Newtonsoft.Json.JsonProperty("uplinkSpeed")]
        public int UplinkSpeed { get => uplinkSpeed; set => uplinkSpeed = value; }
        /// <summary>
        /// Reads false both when the payload says false and when the key is missing.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("upgradePending")]
        public bool UpgradePending { get => upgradePending; set => upgradePending = value; }
        /// <summary>
        /// Newtonsoft.Json builds the nested "license" object into a License instance; a missing or
        /// null key leaves this null, so callers must check it before use.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("license")]
        public License License { get => license; set => license = value; }
        private string name;
        private string mac;
        private int ports;
        private string firmware;
        private string serial;
        private string model;
        private int uplinkSpeed;
        private bool upgradePending;
        private License license;
    }
}
