/*
 * Carries the MAC, IP, subnet mask, gateway and two DNS servers, all as strings. All six
 * properties are Required.Always: input missing any key or holding a null fails to deserialize,
 * and a null property makes serialization throw, so Dns2 needs a non-null value, though an empty
 * string passes. Nothing here checks address formats.
 */
using Newtonsoft.Json;

namespace Valrator.Libraries.WebApi.MonitorApi 
{
    [JsonObject]
    public class NetworkConfigurationDto 
    {
        private string macAddress;
        private string ipAddress;
        private string subnetMask;
        private string gateway;
        private string dns1;
        private string dns2;

        [JsonProperty("mac", Required = Required.Always)]
        public string MacAddress { get { return macAddress; } set { macAddress = value; } }

        [JsonProperty("ip", Required = Required.Always)]
        public string IPAddress { get { return ipAddress; } set { ipAddress = value; } }

        [JsonProperty("subnetMask", Required = Required.Always)]
        public string SubnetMask { get { return subnetMask; } set { subnetMask = value; } }

        [JsonProperty("gateway", Required = Required.Always)]
        public string Gateway { get { return gateway; } set { gateway = value; } }

        [JsonProperty("dns1", Required = Required.Always)]
        public string Dns1 { get { return dns1; } set { dns1 = value; } }

        [JsonProperty("dns2", Required = Required.Always)]
        public string Dns2 { get { return dns2; } set { dns2 = value; } }
    }
}
