using System;
using Newtonsoft.Json;

namespace Valrator.Libraries.Model
{
    /// <summary>
    /// An SNMP device registered to this unit, as kept in SnmpDevices.json. The three credentials
    /// are stored encrypted (base64); the key is derived from RegisteredTimestamp and MacAddress,
    /// so neither may change once stored.
    /// </summary>
    [JsonObject]
    public class RegisteredSnmpDevice : ICloneable
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("manufacturer")]
        public string Manufacturer { get; set; }

        [JsonProperty("model")]
        public string Model { get; set; }

        [JsonProperty("location")]
        public string Location { get; set; }

        [JsonProperty("macAddress")]
        public string MacAddress { get; set; }

        [JsonProperty("ipAddress")]
        public string IPAddress { get; set; }

        /// <summary>
        /// The device's sysObjectID in dotted form, e.g. "1.3.6.1.4.1.9.1.1208"; it selects the
        /// model definition used to read the device.
        /// </summary>
        [JsonProperty("rootOid")]
        public string RootOid { get; set; }

        [JsonProperty("snmpVersion")]
        public string SnmpVersion { get; set; }

        [JsonProperty("credential1")]
        public string Credential1 { get; set; }

        [JsonProperty("credential2")]
        public string Credential2 { get; set; }

        [JsonProperty("credential3")]
        public string Credential3 { get; set; }

        [JsonProperty("hashMethod")]
        public string HashMethod { get; set; }

        [JsonProperty("privacyMethod")]
        public string PrivacyMethod { get; set; }

        [JsonProperty("registeredTimestamp")]
        public DateTime RegisteredTimestamp { get; set; }

        /// <summary>
        /// Every field is a value or a string, so the copy shares nothing that can change.
        /// </summary>
        public RegisteredSnmpDevice Clone()
        {
            return (RegisteredSnmpDevice)MemberwiseClone();
        }

        object ICloneable.Clone()
        {
            return Clone();
        }
    }
}
