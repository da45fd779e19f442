namespace Valrator.Libraries.Switch.Model
{
    using Newtonsoft.Json;

    /// <summary>
    /// Discovered Device containing information about the connected Edge Device.
    /// </summary>
    [JsonObject]
    public class DiscoveredDevice
    {
        /// <summary>
        /// The MAC (hardware) address of the network device.
        /// </summary>
        [JsonProperty("mac")]
        public string MacAddress
        {
            // Held as plain text rather than PhysicalAddress, so MacConverter does not apply and
            // the separator style is whatever the switch sent.
            get
            {
                return this.mac;
            }

            set
            {
                this.mac = value;
            }
        }

        /// <summary>
        /// The IPv4 network address of the network device.
        /// </summary>
        [JsonProperty("ipv4Address")]
        public string Ipv4Address
        {
            // Text as received; null when the reply omits "ipv4Address".
            get
            {
                return this.ipv4Address;
            }

            set
            {
                this.ipv4Address = value;
            }
        }

        /// <summary>
        /// The IPv6 network address of the network device.
        /// </summary>
        [JsonProperty("ipv6Address")]
        public string Ipv6Address
        {
            // Text as received; null when the device reports no IPv6 address.
            get
            {
                return this.ipv6Address;
            }

            set
            {
                this.ipv6Address = value;
            }
        }

        /// <summary>
        /// Vendor of the device.
        /// </summary>
        [JsonProperty("vendor")]
        public string Vendor
        {
            get
            {
                return this.vendor;
            }
            set
            {
                this.vendor = value;
            }
        }

        /// <summary>
        /// Basic Authentication Mode of the device (whether or not the device has Authentication enabled.)
        /// </summary>
        [JsonProperty("authenticationMode")]
        public string AuthenticationMode
        {
            // A free-form string, not an enum, so new modes from the switch deserialize without
            // failing.
            get
            {
                return this.authMode;
            }
            set
            {
                this.authMode = value;
            }
        }

        /// <summary>
        /// Password strength of the device.
        /// </summary>
        [JsonProperty("passwordStatus")]
        public string PasswordStatus
        {
            // A free-form string, so comparisons against expected status words must match the
            // switch's exact spelling.
            get
            {
                return this.passwordStatus;
            }
            set
            {
                this.passwordStatus = value;
            }
        }

        /// <summary>
        /// TCP Connect Rate that the device is operating at.
        /// </summary>
        [JsonProperty("tcpConnectRate")]
        public string TcpConnectRate
        {
            // Kept as text rather than a number, so unit and format are carried exactly as sent.
            get
            {
                return this.tcpConnectRate;
            }
            set
            {
                this.tcpConnectRate = value;
            }
        }

        /// <summary>
        /// Rate of Auth attempts that the device is operating at.
        /// </summary>
        [JsonProperty("authAttemptRate")]
        public string AuthAttemptRate
        {
            get
            {
                return this.authAttemptRate;
            }
            set
            {
                this.authAttemptRate = value;
            }
        }
        /// <summary>
        /// Time that the TCP Connection rate started at.
        /// </summary>
        [JsonProperty("tcpConnectRateTime")]
        public string TcpConnectRateTime
        {
            // Kept as text rather than DateTime, so no time-zone or format conversion is applied.
            get
            {
                return this.tcpConnectRateTime;
            }
            set
            {
                this.tcpConnectRateTime = value;
            }
        }

        /// <summary>
        /// Time that the Auth Attempt rate started at.
        /// </summary>
        [JsonProperty("authAttemptRateTime")]
        public string AuthAttemptRateTime
        {
            // Kept as text rather than DateTime; callers parsing it must handle whatever format
            // arrives.
            get
            {
                return this.authAttemptRateTime;
            }
            set
            {
                this.authAttemptRateTime = value;
            }
        }

        /// <summary>
        /// The MAC address
        /// </summary>
        string mac;

        /// <summary>
        /// The IPv4 address
        /// </summary>
        string ipv4Address;

        /// <summary>
        /// The IPv6 address
        /// </summary>
        string ipv6Address;

        /// <summary>
        /// The vendor
        /// </summary>
        string vendor;

        /// <summary>
        /// The authentication mode
        /// </summary>
        string authMode;

        /// <summary>
        /// The password status
        /// </summary>
        string passwordStatus;

        /// <summary>
        /// The TCP connect rate
        /// </summary>
        string tcpConnectRate;

        /// <summary>
        /// The authentication attempt rate
        /// </summary>
        string authAttemptRate;

        /// <summary>
        /// The TCP connect rate time
        /// </summary>
        string tcpConnectRateTime;
        /// <summary>
        /// The authentication attempt rate time
        /// </summary>
        string authAttemptRateTime;
    }
}
