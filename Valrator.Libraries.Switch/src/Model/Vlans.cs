/*
 * Wraps the VLAN list from the JSON key "vlans", exposed as VlanDefinitions, alongside a top-level
 * string member list; each list element becomes a Vlan.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Valrator.Libraries.Switch.Model
{
    [JsonObject]
    public class Vlans
    {
        [Newtonsoft.Json.JsonProperty("members")]
        public List<string> Members { get => members; set => members = value; }
        [Newtonsoft.Json.JsonProperty("vlans")]
        public List<Vlan> VlanDefinitions { get => vlanDefinitions; set => vlanDefinitions = value; }
        private List<string> members;
        private List<Vlan> vlanDefinitions;
    }
}
