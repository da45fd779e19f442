/*
 * Holds device settings as a JSON object: naming and network identity strings, three feature
 * switches and time configuration, each property a plain wrapper over its private field under its
 * JsonProperty key.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Valrator.Libraries.Switch.Model
{
    [Newtonsoft.Json.JsonObject]
    public class Settings
    {
        [Newtonsoft.Json.JsonProperty("name")]
        public string Name { get => name; set => name = value; }
        [Newtonsoft.Json.JsonProperty("location")]
        public string Location { get => location; set => location = value; }
        [Newtonsoft.Json.JsonProperty("hostname")]
        public string Hostname { get => hostname; set => hostname = value; }
        [Newtonsoft.Json.JsonProperty("domain")]
        public string Domain { get => domain; set => domain = value; }
        /// <summary>
        /// Each switch defaults to false when its key is missing, so an omitted flag reads as
        /// disabled.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("enableCameraCredentialChecks")]
        public bool EnableCameraCredentialChecks { get => enableCameraCredentialChecks; set => enableCameraCredentialChecks = value; }
        [Newtonsoft.Json.JsonProperty("enableFirewall")]
        public bool EnableFirewall { get => enableFirewall; set => enableFirewall = value; }
        [Newtonsoft.Json.JsonProperty("enableNtpProxy")]
        public bool EnableNtpProxy { get => enableNtpProxy; set => enableNtpProxy = value; }
        /// <summary>
        /// Kept as an unparsed string; its date or time format is left to whatever produces or
        /// reads the JSON.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("time")]
        public string Time { get => time; set => time = value; }
        /// <summary>
        /// Null when "ntpServers" is absent and empty when the payload sends an empty array, so
        /// callers that loop over it must handle both.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("ntpServers")]
        public List<string> NtpServers { get => ntpServers; set => ntpServers = value; }
        private string name;
        private string location;
        private string hostname;
        private string domain;
        private bool enableCameraCredentialChecks;
        private bool enableFirewall;
        private bool enableNtpProxy;
        private string time;
        private List<string> ntpServers;
    }
}
