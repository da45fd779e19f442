/*
 * Represents one VLAN entry as a JSON object, with its number, name, member list and flags for
 * enabled, DHCP and whether it may be deleted.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Valrator.Libraries.Switch.Model
{
    [JsonObject]
    public class Vlan
    {
        [Newtonsoft.Json.JsonProperty("canDelete")]
        public bool CanDelete { get => canDelete; set => canDelete = value; }
        [Newtonsoft.Json.JsonProperty("dhcp")]
        public bool Dhcp { get => dhcp; set => dhcp = value; }
        [Newtonsoft.Json.JsonProperty("enabled")]
        public bool Enabled { get => enabled; set => enabled = value; }
        /// <summary>
        /// Member entries are plain strings taken as given, and the list is null when "members" is
        /// absent.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("members")]
        public List<string> Members { get => members; set => members = value; }
        [Newtonsoft.Json.JsonProperty("name")]
        public string Name { get => name; set => name = value; }
        [Newtonsoft.Json.JsonProperty("number")]
        public int Number { get => number; set => number = value; }
        private bool canDelete;
        private bool dhcp;
        private bool enabled;
        private List<string> members;
        private string name;
        private int number;
    }
}
