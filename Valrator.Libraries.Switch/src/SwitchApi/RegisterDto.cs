/*
 * Identifies a machine when it registers with or unregisters from the switch. Only Id is required;
 * the other four properties are dropped from the JSON when null, so a body can be as small as
 * {"id": ...}.
 */
using Newtonsoft.Json;

namespace Valrator.Libraries.Switch.SwitchApi
{
    [JsonObject]
    public class RegisterDto
    {
        private string id;
        private string machineName;
        private string macAddress;
        private string ipAddress;
        private string serialNumber;

        [JsonProperty("id")]
        [JsonRequired]
        public string Id
        {
            get => id;
            set => id = value;
        }

        /// <summary>
        /// Ignore leaves the property out entirely instead of writing null; an empty string is
        /// still sent.
        /// </summary>
        [JsonProperty("machineName", NullValueHandling = NullValueHandling.Ignore)]
        public string MachineName
        {
            get => machineName;
            set => machineName = value;
        }

        /// <summary>
        /// The JSON names here are shortened to mac, ip and serial.
        /// </summary>
        [JsonProperty("mac", NullValueHandling = NullValueHandling.Ignore)]
        public string MacAddress
        {
            get => macAddress;
            set => macAddress = value;
        }

        [JsonProperty("ip", NullValueHandling = NullValueHandling.Ignore)]
        public string IPAddress
        {
            get => ipAddress;
            set => ipAddress = value;
        }

        [JsonProperty("serial", NullValueHandling = NullValueHandling.Ignore)]
        public string SerialNumber
        {
            get => serialNumber;
            set => serialNumber = value;
        }
    }
}
