/*
 * Holds one registration record as a JSON object, each property reading and writing its private
 * backing field under the key in its JsonProperty attribute.
 */
using Newtonsoft.Json;

namespace Valrator.Libraries.Switch.Model
{
    [Newtonsoft.Json.JsonObject]
    public class Register
    {
        [Newtonsoft.Json.JsonProperty("id")]
        public string Id { get => id; set => id = value; }
        [Newtonsoft.Json.JsonProperty("machineName")]
        public string MachineName { get => machineName; set => machineName = value; }
        /// <summary>
        /// The key is "mac" although the property is MacAddress, and the same holds for "ip" and
        /// "serial" below, so renaming a property leaves the JSON unchanged; values are kept as the
        /// given strings.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("mac")]
        public string MacAddress { get => macAddress; set => macAddress = value; }
        [Newtonsoft.Json.JsonProperty("ip")]
        public string IPAddress { get => ipAddress; set => ipAddress = value; }
        [Newtonsoft.Json.JsonProperty("serial")]
        public string SerialNumber { get => serialNumber; set => serialNumber = value; }
        private string id;
        private string machineName;
        private string macAddress;
        private string ipAddress;
        private string serialNumber;
    }
}
