/*
 * Describes one network service for JSON exchange, giving its IP protocol number and holding a
 * single port and a start and end port range side by side without relating them.
 */
using Newtonsoft.Json;

namespace Valrator.Libraries.Switch.Model
{
    [Newtonsoft.Json.JsonObject]
    public class Service
    {
        [Newtonsoft.Json.JsonProperty("name")]
        public string Name { get => name; set => name = value; }
        [Newtonsoft.Json.JsonProperty("ipProtocol")]
        public int IPProtocol { get => ipProtocol; set => ipProtocol = value; }
        [Newtonsoft.Json.JsonProperty("ipPort")]
        public int IPPort { get => ipPort; set => ipPort = value; }
        /// <summary>
        /// Port keys absent from the payload read back as 0.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("ipPortStart")]
        public int IPPortStart { get => ipPortStart; set => ipPortStart = value; }
        [Newtonsoft.Json.JsonProperty("ipPortEnd")]
        public int IPPortEnd { get => ipPortEnd; set => ipPortEnd = value; }
        private string name;
        private int ipProtocol; // 6=TCP | 17=UDP
        private int ipPort;
        private int ipPortStart;
        private int ipPortEnd;
    }
}
