namespace Valrator.Libraries.Switch.Model
{
    using Newtonsoft.Json;
    using global::System.Collections.Generic;

    /// <summary>
    /// Firewall allow-list settings: one list for firewalled ports plus a separate rule set for the
    /// uplink.
    /// </summary>
    [JsonObject]
    public class Firewall
    {
        /// <summary>
        /// Gets or sets the ports.
        /// </summary>
        /// <value>
        /// The ports.
        /// </value>
        [JsonProperty("ports")]
        public List<Whitelist> Ports
        {
            // Null when the reply omits "ports"; callers must check before iterating.
            get
            {
                return this.ports;
            }

            set
            {
                this.ports = value;
            }
        }

        /// <summary>
        /// Gets or sets the uplink.
        /// </summary>
        /// <value>
        /// The uplink.
        /// </value>
        [JsonProperty("uplink")]
        public Whitelist Uplink
        {
            // Null when the reply omits "uplink".
            get
            {
                return this.uplink;
            }

            set
            {
                this.uplink = value;
            }
        }

        /// <summary>
        /// List of whitelisted ports applicable to firewalled ports.
        /// </summary>
        List<Whitelist> ports;

        /// <summary>
        /// Whitelist rules applicable to uplinked connections through firewalled ports.
        /// </summary>
        Whitelist uplink;
    }
}
