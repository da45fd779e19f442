using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.Switch.Bridge;
using Valrator.Libraries.Switch.Model;
using PacketDotNet;
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;

namespace Valrator.Libraries.Switch.Lldp
{
    /// <summary>
    /// Listens for LLDP frames on the capture, reads each one into an LldpDiscoveredDevice and
    /// raises DeviceAvailable; it can also advertise this machine to a neighbour.
    /// </summary>
    public class LldpDeviceLocator : IDisposable
    {
        /// <summary>
        /// An org-specific TLV counts as Valrator's only when its first three bytes match these;
        /// TLVs with any other OUI are skipped.
        /// </summary>
        private static readonly byte[] ouiValrator = { 0x24, 0x60, 0x81 };

        private readonly Logger _logger;
        private readonly BasePacketCapture _capture;
        private bool _listening;
        private bool _disposed;

        public event EventHandler<DeviceAvailableEventArgs> DeviceAvailable;

        public sealed class DeviceAvailableEventArgs : EventArgs
        {
            public LldpDiscoveredDevice DiscoveredDevice { get; set; }

            /// <summary>
            /// The local NIC the frame arrived on.
            /// </summary>
            public PhysicalAddress IncomingInterfaceAddress { get; set; }
        }

        /// <summary>
        /// Only this NIC is listened on; null listens on all of them.
        /// </summary>
        public PhysicalAddress SpecificInterface
        {
            get { return _capture.InterfaceToMonitor; }
            set { _capture.InterfaceToMonitor = value; }
        }

        public LldpDeviceLocator()
            : this(new WinPcapLldpCapture())
        {
        }

        public LldpDeviceLocator(BasePacketCapture capture)
        {
            _logger = Logger.GetLogger(GetType());
            _capture = capture ?? throw new ArgumentNullException(nameof(capture));
        }

        public void StartListeningForNotifications()
        {
            // Without this guard, a second start would attach the handler twice and raise
            // DeviceAvailable twice for each frame.
            if (_listening)
            {
                return;
            }
            _capture.OnLldpPacketEvent += OnLldpPacket;
            // _listening is set even when no interface opens. A later Stop then still calls
            // StopCapture and detaches the handler, and Start does nothing until it has.
            _listening = true;
            if (!_capture.StartCapture())
            {
                _logger.Log(LogLevel.Error, "No network interface could be opened for LLDP capture.");
            }
        }

        public void StopListeningForNotifications()
        {
            if (!_listening)
            {
                return;
            }
            _capture.StopCapture();
            _capture.OnLldpPacketEvent -= OnLldpPacket;
            _listening = false;
        }

        /// <summary>
        /// Sends this machine's advertisement to the target on the interfaces listened on.
        /// </summary>
        public void SendLldpAdvertise(PhysicalAddress targetAddress)
        {
            (_capture as WinPcapLldpCapture)?.SendLldpAdvertise(targetAddress);
        }

        private void OnLldpPacket(object sender, LldpPacketEventArgs e)
        {
            LldpDiscoveredDevice device;
            try
            {
                device = ParseLldpFrame(e.Packet);
            }
            catch (Exception ex)
            {
                // A malformed frame is logged and dropped here, so the exception does not reach
                // whoever raised the capture event.
                _logger.Log(LogLevel.Error, ex, "Unable to read an LLDP frame.");
                return;
            }

            if (device != null)
            {
                // Handlers run on whichever thread raises OnLldpPacketEvent.
                DeviceAvailable?.Invoke(this, new DeviceAvailableEventArgs { DiscoveredDevice = device, IncomingInterfaceAddress = e.IncomingInterfaceAddress });
            }
        }

        /// <summary>
        /// Returns null for anything but an Ethernet LLDP frame. A TLV that repeats overwrites the
        /// earlier value, so the last one wins.
        /// </summary>
        private static LldpDiscoveredDevice ParseLldpFrame(byte[] frame)
        {
            var ethernet = Packet.ParsePacket(LinkLayers.Ethernet, frame) as EthernetPacket;
            if (ethernet == null || ethernet.Type != EthernetType.Lldp)
            {
                return null;
            }

            // A chassis ID that is not a MAC address leaves the sender's MAC as the device's.
            var device = new LldpDiscoveredDevice
            {
                MacAddress = ethernet.SourceHardwareAddress,
                DiscoveredAt = DateTimeOffset.UtcNow,
                LastRefresh = DateTime.UtcNow
            };

            // PacketDotNet reads an LLDP payload into a packet of its own, so the PDU is taken from the frame.
            byte[] pdu = frame.Skip(ethernet.HeaderData.Length).ToArray();
            int offset = 0;
            // Each TLV has a 2-byte header. For example, 0x03 0x10 gives type 1 and length 256 +
            // 16 = 272. Parsing stops at EndOfPdu or at a length that runs past the PDU, and keeps
            // the fields read so far.
            while (offset + 2 <= pdu.Length)
            {
                // 7-bit type, 9-bit length, big-endian.
                var type = (LldpTlvType)(pdu[offset] >> 1);
                int length = ((pdu[offset] & 0x01) << 8) | pdu[offset + 1];
                offset += 2;
                if (type == LldpTlvType.EndOfPdu || offset + length > pdu.Length)
                {
                    break;
                }
                byte[] value = new byte[length];
                Array.Copy(pdu, offset, value, 0, length);
                offset += length;

                switch (type)
                {
                    case LldpTlvType.ChassisId:
                        // A chassis ID TLV with no bytes throws here, and OnLldpPacket then drops
                        // the whole frame.
                        device.ChassisIdSubType = value[0];
                        // A length of 7 is the subtype byte plus a 6-byte MAC. Any other subtype
                        // or length keeps the source MAC.
                        if (value[0] == (byte)LldpChassisIdType.MacAddress && length == 7)
                        {
                            device.MacAddress = new PhysicalAddress(value.Skip(1).ToArray());
                        }
                        break;
                    case LldpTlvType.PortId:
                        // The first byte is the subtype, so a text port ID is decoded from the
                        // second byte on.
                        device.PortName = value[0] == (byte)LldpPortIdType.MacAddress
                            ? new PhysicalAddress(value.Skip(1).ToArray()).ToString()
                            : Encoding.UTF8.GetString(value, 1, length - 1);
                        break;
                    case LldpTlvType.PortDescription:
                        device.PortDescription = Encoding.UTF8.GetString(value);
                        break;
                    case LldpTlvType.SystemName:
                        device.SystemName = Encoding.UTF8.GetString(value);
                        break;
                    case LldpTlvType.SystemDescription:
                        device.SystemDescription = Encoding.UTF8.GetString(value);
                        break;
                    case LldpTlvType.SystemCapabilities:
                        // Supported capabilities, then enabled ones; bridge is bit 2, telephone bit 5.
                        int enabled = (value[2] << 8) | value[3];
                        device.IsNetworkBridge = (enabled & 0x04) != 0;
                        device.IsTelephone = (enabled & 0x20) != 0;
                        break;
                    case LldpTlvType.ManagementAddress:
                        // Address string length (subtype included), address subtype (1 IPv4, 2 IPv6), address.
                        byte[] address = value.Skip(2).Take(value[0] - 1).ToArray();
                        if (value[1] == 1 && address.Length == 4)
                        {
                            device.ManagementAddress = new IPAddress(address);
                        }
                        else if (value[1] == 2 && address.Length == 16)
                        {
                            device.ManagementAddressV6 = new IPAddress(address);
                        }
                        break;
                    case LldpTlvType.OrgSpecific:
                        // The OUI takes 3 bytes and the subtype 1, so a shorter value is skipped.
                        if (length >= 4 && value.Take(3).SequenceEqual(ouiValrator))
                        {
                            ReadValratorTlv(device, (ValratorTlvSubtype)value[3], value.Skip(4).ToArray());
                        }
                        break;
                }
            }

            return device;
        }

        private static void ReadValratorTlv(LldpDiscoveredDevice device, ValratorTlvSubtype subtype, byte[] data)
        {
            switch (subtype)
            {
                case ValratorTlvSubtype.DeviceInfo:
                    // An empty DeviceInfo leaves OperatingMode as it was.
                    if (data.Length > 0)
                    {
                        device.OperatingMode = (OperatingMode)data[0];
                    }
                    break;
                case ValratorTlvSubtype.FirmwareVersion:
                    device.FirmwareVersion = Encoding.UTF8.GetString(data);
                    break;
                case ValratorTlvSubtype.RsaPublicKey:
                    device.RsaPublicKey = data;
                    break;
                case ValratorTlvSubtype.Serial:
                    device.Serial = Encoding.UTF8.GetString(data);
                    break;
                case ValratorTlvSubtype.Model:
                    device.Model = Encoding.UTF8.GetString(data);
                    break;
            }
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            // The capture is stopped and the handler detached before the capture is disposed. A
            // second Dispose does nothing.
            StopListeningForNotifications();
            (_capture as IDisposable)?.Dispose();
            _disposed = true;
        }
    }
}
