using System;
using System.Net;
using System.Net.NetworkInformation;
using Valrator.Libraries.Switch.Model;

namespace Valrator.Libraries.Switch.Discovery
{
    /// <summary>
    /// What every discovery protocol (SSDP, LLDP) learns about a network device.
    /// </summary>
    public abstract class BaseDiscoveredDevice
    {
        public PhysicalAddress MacAddress { get; set; }
        public IPAddress ManagementAddress { get; set; }
        public IPAddress ManagementAddressV6 { get; set; }
        public string SystemName { get; set; }
        public string Model { get; set; }
        public string Serial { get; set; }
        public string FirmwareVersion { get; set; }
        public string RegisteredToId { get; set; }
        public string RegisteredToName { get; set; }
        public string RegisteredToIp { get; set; }
        public OperatingMode OperatingMode { get; set; }
        public DateTimeOffset DiscoveredAt { get; set; }

        /// <summary>
        /// When the device was last heard from, in UTC.
        /// </summary>
        public DateTime LastRefresh { get; set; }

        /// <summary>
        /// The discovery services sweep their caches every five minutes; a device not heard from
        /// for that long is gone.
        /// </summary>
        public virtual bool IsExpired
        {
            get { return LastRefresh + TimeSpan.FromMinutes(5) <= DateTime.UtcNow; }
        }
    }
}
