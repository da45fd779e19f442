/*
 * JSON model for a switch overview: the port list, a separate uplink list, resource and system
 * objects, and a single uplink port and internal port. The "uplinks" list and the "uplink" port
 * are independent keys, so nothing keeps them consistent.
 */
namespace Valrator.Libraries.Switch.Model
{
    using Newtonsoft.Json;
    using global::System.Collections.Generic;

    [JsonObject]
    public class Overview
    {
        [JsonProperty("ports")]
        public List<Port> Ports
        {
            get;
            set;
        }

        [JsonProperty("uplinks")]
        public List<Port> Uplinks
        {
            get;
            set;
        }

        [JsonProperty("resources")]
        public Resources Resources
        {
            get;
            set;
        }

        [JsonProperty("system")]
        public System System
        {
            get;
            set;
        }

        [JsonProperty("uplink")]
        public Port Uplink
        {
            get;
            set;
        }

        [JsonProperty("internal")]
        public Port Internal
        {
            get;
            set;
        }
    }
}
