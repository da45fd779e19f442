/*
 * Event data carrying one discovered SSDP device, set by whoever raises the event.
 */
using System;

namespace Valrator.Libraries.Switch.Ssdp {
    public sealed class DeviceAvailableEventArgs : EventArgs {
        public SsdpDiscoveredDevice DiscoveredDevice { get; set; }
    }
}
