using System;
using System.Net.NetworkInformation;

namespace Valrator.Libraries.Switch.Lldp
{
    public partial class LldpPacketEventArgs : EventArgs
    {
        /// <summary>
        /// Get the entire packet associated with the incoming event
        /// </summary>
        public byte[] Packet { get; set; }

        /// <summary>
        /// Gets the physical address of the incomming NIC attached to switch
        /// </summary>
        public PhysicalAddress IncomingInterfaceAddress { get; set; }

        public LldpPacketEventArgs(byte[] packet, PhysicalAddress physicalAddress)
        {
            Packet = packet;
            IncomingInterfaceAddress = physicalAddress;
        }
    }

    /// <summary>
    /// Subclasses capture on InterfaceToMonitor and report each received packet through
    /// OnLldpPacket.
    /// </summary>
    public abstract class BasePacketCapture
    {
        /// <summary>
        /// Returns a bool success result rather than throwing.
        /// </summary>
        public abstract bool StartCapture();
        public abstract bool StopCapture();
        public event LldpPacketEventHandler OnLldpPacketEvent;

        public PhysicalAddress InterfaceToMonitor { get; set; }

        /// <summary>
        /// Copies the delegate before the null check, so an unsubscribe on another thread cannot
        /// cause a null call.
        /// </summary>
        protected virtual void OnLldpPacket(LldpPacketEventArgs e) => OnLldpPacketEvent?.Invoke(this, e);

    }
}
