/*
 * Carries the same SNMP fields as SnmpRegisterDeviceDto minus the register flag. Its eight keys
 * (mac, ip, credential1 to credential3, hashMethod, privacyMethod and snmpVersion) serialize
 * identically.
 */
using Newtonsoft.Json;

namespace Valrator.Libraries.WebApi.MonitorApi
{
    [JsonObject]
    public class SnmpVerifyCredentialsDto
    {
        [JsonProperty("mac")]
        [JsonRequired]
        public string MacAddress { get; set; }

        [JsonProperty("ip")]
        [JsonRequired]
        public string IPAddress { get; set; }

        /// <summary>
        /// Every one of the eight keys is required, yet an empty string still passes because
        /// nothing checks the content.
        /// </summary>
        [JsonProperty("credential1")]
        [JsonRequired]
        public string Credential1 { get; set; }

        [JsonProperty("credential2")]
        [JsonRequired]
        public string Credential2 { get; set; }

        [JsonProperty("credential3")]
        [JsonRequired]
        public string Credential3 { get; set; }

        [JsonProperty("hashMethod")]
        [JsonRequired]
        public string HashMethod { get; set; }

        [JsonProperty("privacyMethod")]
        [JsonRequired]
        public string PrivacyMethod { get; set; }

        [JsonProperty("snmpVersion")]
        [JsonRequired]
        public string SnmpVersion { get; set; }
    }
}
