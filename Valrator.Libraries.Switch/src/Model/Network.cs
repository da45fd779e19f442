/*
 * JSON model that groups a switch's network configuration and DHCP objects under the keys
 * "configuration" and "dhcp"; either one is null when its key is missing.
 */
namespace Valrator.Libraries.Switch.Model
{
    using Newtonsoft.Json;
    

    [JsonObject]
    public class Network
    {
        private Configuration configuration;
        private Dhcp dhcp;

        [JsonProperty("configuration")]
        public Configuration Configuration
        {
            get { return this.configuration; }
            set { this.configuration = value; }
        }

        [JsonProperty("dhcp")]
        public Dhcp Dhcp
        {
            get
            {
                return this.dhcp;
            }
            set
            {
                this.dhcp = value;
            }
        }
    }
}
