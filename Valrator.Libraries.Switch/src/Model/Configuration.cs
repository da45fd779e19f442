/*
 * Holds one network address setup as strings from JSON: two DNS servers, a gateway, an IP address,
 * a subnet and a type field. No value is parsed or validated, so a malformed address passes
 * through unchanged until something converts it, for example with IPAddress.Parse.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace Valrator.Libraries.Switch.Model
{
    [JsonObject]
    public class Configuration
    {
        private string dns1;

        [JsonProperty("dns1")]
        public string Dns1
        {
            get { return dns1; }
            set { dns1 = value; }
        }

        private string dns2;

        [JsonProperty("dns2")]
        public string Dns2
        {
            get { return dns2; }
            set { dns2 = value; }
        }

        private string gateway;

        [JsonProperty("gateway")]
        public string Gateway
        {
            get { return gateway; }
            set { gateway = value; }
        }

        /// <summary>
        /// The JSON key is lower-case "ip", while the property is named IP.
        /// </summary>
        private string ip;

        [JsonProperty("ip")]
        public string IP
        {
            get { return ip; }
            set { ip = value; }
        }

        private string subnet;

        [JsonProperty("subnet")]
        public string Subnet
        {
            get { return subnet; }
            set { subnet = value; }
        }

        /// <summary>
        /// Free text; no set of allowed values is defined here.
        /// </summary>
        private string type;

        [JsonProperty("type")]
        public string Type
        {
            get { return type; }
            set { type = value; }
        }


    }

}
