/*
 * Models a JSON payload that Newtonsoft.Json maps onto three nested sections, ports, resources and
 * system, each under its own lower-case key.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;

namespace Valrator.Libraries.Switch.Model
{
    [JsonObject]
    public class Acl
    {
        /// <summary>
        /// Stays null, not empty, when the JSON has no "ports" key, so callers must check before
        /// iterating.
        /// </summary>
        private List<Port> ports;

        [JsonProperty("ports")]
        public List<Port> Ports
        {
            get { return ports; }
            set { ports = value; }
        }

        private Resources resources;

        [JsonProperty("resources")]
        public Resources Resources
        {
            get { return resources; }
            set { resources = value; }
        }

        private System system;

        [JsonProperty("system")]
        public System System
        {
            get { return system; }
            set { system = value; }
        }
    }

}
