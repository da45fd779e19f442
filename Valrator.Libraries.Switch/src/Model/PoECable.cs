/*
 * JSON model holding the port list and the resource and system objects under "ports", "resources"
 * and "system"; it uses the same Port, Resources and System types as Overview, so the same entries
 * deserialize into either.
 */
namespace Valrator.Libraries.Switch.Model
{
    using Newtonsoft.Json;
    using global::System.Collections.Generic;

    [JsonObject]
    public class PoECable
    {
        private List<Port> ports;
        private Resources resources;
        private System system;

        [JsonProperty("ports")]
        public List<Port> Ports
        {
            get { return this.ports; }
            set { this.ports = value; }
        }

        [JsonProperty("resources")]
        public Resources Resources
        {
            get { return this.resources; }
            set { this.resources = value; }
        }

        [JsonProperty("system")]
        public System System
        {
            get { return this.system; }
            set { this.system = value; }
        }
    }
}
