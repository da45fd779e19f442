using System;

namespace Valrator.Libraries.Switch.Ssdp
{
    /// <summary>
    /// Descriptive details read back from a device after it was found, as distinct from what the
    /// discovery announcement carried.
    /// </summary>
    public class SsdpQueriedDevice
    {
        /// <summary>
        /// The friendly name of the device
        /// </summary>
        public string FriendlyName { get; set; }

        /// <summary>
        /// The manufacturer of the device
        /// </summary>
        public string Manufacturer { get; set; }

        /// <summary>
        /// The ModelNumber of the device
        /// </summary>
        public string ModelNumber { get; set; }

        /// <summary>
        /// The SerialNumber of the device
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// Any other custom properties specific to the vendor of the device
        /// </summary>
        public SsdpDevicePropertiesCollection CustomProperties { get; set; }

        /// <summary>
        /// Web UI Url
        /// </summary>
        public Uri PresentationUrl { get; set; }

        /// <summary>
        /// The device's unique identifier. It can be used to match this record to the
        /// SsdpDiscoveredDevice it came from.
        /// </summary>
        public string Uuid { get; set; }
    }
}
