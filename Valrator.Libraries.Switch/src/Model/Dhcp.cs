namespace Valrator.Libraries.Switch.Model
{
    using Newtonsoft.Json;

    /// <summary>
    /// DHCP configuration settings from Atrium configuration
    /// </summary>
    [JsonObject]
    public class Dhcp
    {
        /// <summary>
        /// Gets or sets the dns1.
        /// </summary>
        /// <value>
        /// The dns1.
        /// </value>
        [JsonProperty("dns1")]
        public string Dns1
        {
            // Null when the reply omits "dns1"; the value is kept as text and never parsed as an
            // address here.
            get
            {
                return this.dns1;
            }

            set
            {
                this.dns1 = value;
            }
        }

        /// <summary>
        /// Gets or sets the dns2.
        /// </summary>
        /// <value>
        /// The dns2.
        /// </value>
        [JsonProperty("dns2")]
        public string Dns2
        {
            // Null when the reply omits "dns2"; no check ties it to Dns1, so either may be set
            // alone.
            get
            {
                return this.dns2;
            }

            set
            {
                this.dns2 = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="Dhcp"/> is enabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if enabled; otherwise, <c>false</c>.
        /// </value>
        [JsonProperty("enabled")]
        public bool Enabled
        {
            // Plain bool, so a reply without "enabled" deserializes as false rather than unknown.
            get
            {
                return this.enabled;
            }

            set
            {
                this.enabled = value;
            }
        }

        /// <summary>
        /// Gets or sets the end ip.
        /// </summary>
        /// <value>
        /// The end ip.
        /// </value>
        [JsonProperty("endIP")]
        public string EndIP
        {
            // Kept as text; nothing here checks that EndIP is not below StartIP or lies in Subnet.
            get
            {
                return this.endIP;
            }

            set
            {
                this.endIP = value;
            }
        }

        /// <summary>
        /// Gets or sets the gateway.
        /// </summary>
        /// <value>
        /// The gateway.
        /// </value>
        [JsonProperty("gateway")]
        public string Gateway
        {
            get
            {
                return this.gateway;
            }

            set
            {
                this.gateway = value;
            }
        }

        /// <summary>
        /// Gets or sets the leases.
        /// </summary>
        /// <value>
        /// The leases.
        /// </value>
        [JsonProperty("leases")]
        public int? Leases
        {
            // Nullable so an absent "leases" stays distinct from zero leases.
            get
            {
                return this.leases;
            }

            set
            {
                this.leases = value;
            }
        }

        /// <summary>
        /// Gets or sets the length.
        /// </summary>
        /// <value>
        /// The length.
        /// </value>
        [JsonProperty("length")]
        public int? Length
        {
            // Nullable so an absent "length" stays distinct from zero; it is carried as received.
            get
            {
                return this.length;
            }

            set
            {
                this.length = value;
            }
        }

        /// <summary>
        /// Gets or sets the start ip.
        /// </summary>
        /// <value>
        /// The start ip.
        /// </value>
        [JsonProperty("startIP")]
        public string StartIP
        {
            // Kept as text; a malformed address passes through unchanged until the switch rejects
            // it.
            get
            {
                return this.startIP;
            }

            set
            {
                this.startIP = value;
            }
        }

        /// <summary>
        /// Gets or sets the subnet.
        /// </summary>
        /// <value>
        /// The subnet.
        /// </value>
        [JsonProperty("subnet")]
        public string Subnet
        {
            // Kept as text; its form is whatever the switch sends and is not parsed here.
            get
            {
                return this.subnet;
            }

            set
            {
                this.subnet = value;
            }
        }

        /// <summary>
        /// The dns1
        /// </summary>
        string dns1;

        /// <summary>
        /// The dns2
        /// </summary>
        string dns2;

        /// <summary>
        /// The enabled
        /// </summary>
        bool enabled;

        /// <summary>
        /// The end IP
        /// </summary>
        string endIP;

        /// <summary>
        /// The gateway
        /// </summary>
        string gateway;

        /// <summary>
        /// The leases
        /// </summary>
        int? leases;

        /// <summary>
        /// The length
        /// </summary>
        int? length;

        /// <summary>
        /// The start IP
        /// </summary>
        string startIP;

        /// <summary>
        /// The subnet
        /// </summary>
        string subnet;
    }
}
