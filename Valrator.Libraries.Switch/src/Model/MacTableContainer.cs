namespace Valrator.Libraries.Switch.Model
{
    using global::System.Collections.Generic;
    using Newtonsoft.Json;

    /// <summary>
    /// Wraps the hardware address table reply under "macTable".
    /// </summary>
    [JsonObject]
    public class MacTableContainer
    {
        /// <summary>
        /// One table row; Mac and Ports are text as sent, while a missing "vlanId" reads as 0.
        /// </summary>
        public class Entry
        {
            /// <summary>
            /// Gets or sets the type.
            /// </summary>
            /// <value>
            /// The type.
            /// </value>
            [JsonProperty("type")]
            public string Type { get; set; }

            /// <summary>
            /// Gets or sets the vlan identifier.
            /// </summary>
            /// <value>
            /// The vlan identifier.
            /// </value>
            [JsonProperty("vlanId")]
            public int VlanId { get; set; }

            /// <summary>
            /// Gets or sets the mac.
            /// </summary>
            /// <value>
            /// The mac.
            /// </value>
            [JsonProperty("mac")]
            public string Mac { get; set; }

            /// <summary>
            /// Gets or sets the ports.
            /// </summary>
            /// <value>
            /// The ports.
            /// </value>
            [JsonProperty("ports")]
            public string Ports { get; set; }
        }

        /// <summary>
        /// Gets or sets the mac table.
        /// </summary>
        /// <value>
        /// The mac table.
        /// </value>
        [JsonProperty("macTable")]
        public List<Entry> MacTable { get; set; }
    }
}
