/*
 * Captures LLDP frames on local network adapters through SharpPcap and sends LLDP advertisements
 * out of those same adapters. StartCapture opens each matching adapter, filters it, starts capture
 * and records it in a shared device list, and each arriving frame is copied and passed to the base
 * class as an event. SendLldpAdvertise works from that list, so it sends nothing until
 * StartCapture has opened an adapter, and StopCapture or Dispose closes and empties it.
 */
using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.Switch.Bridge;
using Valrator.Libraries.Switch.Lldp;
using PacketDotNet;
using SharpPcap;
using SharpPcap.LibPcap;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text;

namespace Valrator.Libraries.Switch.Lldp
{
    public class WinPcapLldpCapture : BasePacketCapture, IDisposable
    {
        private bool disposedValue;
        readonly Logger _logger;
        private readonly List<LibPcapLiveDevice> _liveDevices;

        /// <summary>
        /// Three bytes written at the head of the organization-specific TLV; their Count also
        /// enters that TLV's length.
        /// </summary>
        private static readonly IReadOnlyList<byte> ouiValrator = new byte[] { 0x24, 0x60, 0x81 };

        public WinPcapLldpCapture() : base()
        {
            _logger = Logger.GetLogger(GetType());
            _liveDevices = new List<LibPcapLiveDevice>();
        }

        public override bool StartCapture()
        {
            // Retrieve the device list
            var allDevices = LibPcapLiveDeviceList.Instance;

            foreach (LibPcapLiveDevice device in allDevices)
            {
                if (device.MacAddress == null)
                    continue;

                // A null InterfaceToMonitor opens every adapter that has a MAC address; otherwise
                // only the adapter whose MAC it equals is opened.
                if (InterfaceToMonitor == null || InterfaceToMonitor.Equals(device.MacAddress))
                {
                    // The adapter is opened promiscuous with a 1000 ms read timeout, and the
                    // handler and filter are set before StartCapture, so capture begins only once
                    // frames can be filtered and handled.
                    device.Open(DeviceModes.Promiscuous, 1000);
                    device.OnPacketArrival += new PacketArrivalEventHandler(OnPacketArrival);
                    device.Filter = "ether proto 35020"; //only LLDP packets
                    device.StartCapture();

                    _liveDevices.Add(device);
                }
            }

            return _liveDevices.Count > 0;
        }

        private void OnPacketArrival(object sender, PacketCapture e)
        {
            var sourceDevice = (PcapDevice)e.Device;
            var eArgs = new LldpPacketEventArgs(e.Data.ToArray(), sourceDevice.MacAddress);

            OnLldpPacket(eArgs);
        }

        public void SendLldpAdvertise(PhysicalAddress targetAddress)
        {
            foreach (var liveDevice in _liveDevices)
            {
                sendLldpAdvertise(liveDevice, targetAddress);
            }            
        }

        private void sendLldpAdvertise(LibPcapLiveDevice dev, PhysicalAddress targetAddress)
        {
            _logger.Log(LogLevel.Info, "Sending LLDP advertisement...");
            // Sends an lldp frame with device information encoded in an organization specific TLV
            using (var ms = new System.IO.MemoryStream())
            {
                //tlv - 7b type / 9b len
                var bytes = dev.MacAddress.GetAddressBytes();
                // Each LLDP TLV header packs a 7-bit type and a 9-bit length into 16 bits in
                // network order. For a 6-byte MAC the length is 6 plus the subtype byte, 7, so the
                // header is (1<<9)|7 = 0x0207, sent as 02 07.
                var tlvDesc = IPAddress.HostToNetworkOrder(unchecked((short)((1 << 9) | (bytes.Length + 1)))); //type/length
                var arr = BitConverter.GetBytes(tlvDesc);
                ms.Write(arr, 0, arr.Length);
                ms.WriteByte(4); // chassisId subtype
                arr = bytes;
                ms.Write(arr, 0, arr.Length);
                var friendlyName = dev.Interface.FriendlyName;
                // The length is the name's UTF-8 byte count plus the subtype byte, and the 9-bit
                // field holds at most 511, so the name must stay within 510 bytes.
                tlvDesc = IPAddress.HostToNetworkOrder(unchecked((short)((2 << 9) | (Encoding.UTF8.GetByteCount(friendlyName) + 1)))); //type/length
                arr = BitConverter.GetBytes(tlvDesc);                
                ms.Write(arr, 0, arr.Length);
                ms.WriteByte(5); // portId subtype
                arr = Encoding.UTF8.GetBytes(friendlyName);
                ms.Write(arr, 0, arr.Length);


                // TTL TLV: header (3<<9)|2 = 0x0602, then the 16-bit value 5, giving the bytes 06
                // 02 00 05.
                tlvDesc = IPAddress.HostToNetworkOrder(unchecked((short)((3 << 9) | 2)));
                arr = BitConverter.GetBytes(tlvDesc);
                ms.Write(arr, 0, arr.Length);
                tlvDesc = IPAddress.HostToNetworkOrder(unchecked((short)(5)));
                arr = BitConverter.GetBytes(tlvDesc); //TTL
                ms.Write(arr, 0, arr.Length);

                var deviceInfo = new ValratorDeviceInfo { OperatingMode = 3, PortCount = 0, UplinkCount = 0 };

                // The length counts the three identifier bytes, the subtype byte and the
                // marshalled struct size, matching the writes below in that order.
                tlvDesc = IPAddress.HostToNetworkOrder(unchecked((short)((127 << 9) | (ouiValrator.Count + 1 + Marshal.SizeOf(deviceInfo))))); //type/length
                arr = BitConverter.GetBytes(tlvDesc);
                ms.Write(arr, 0, arr.Length);
                arr = ouiValrator.ToArray();
                ms.Write(arr, 0, arr.Length);
                ms.WriteByte(0x00); //subtype
                // The struct is marshalled into unmanaged memory and copied out, so these bytes
                // follow its marshalled layout in host byte order, without the network-order
                // conversion used for the headers.
                var size = Marshal.SizeOf(deviceInfo);
                arr = new byte[size];
                IntPtr ptr = Marshal.AllocHGlobal(size);
                Marshal.StructureToPtr(deviceInfo, ptr, true);
                Marshal.Copy(ptr, arr, 0, size);
                Marshal.FreeHGlobal(ptr);
                ms.Write(arr, 0, arr.Length);

                // Two zero bytes form the end-of-LLDPDU TLV, type 0 and length 0, which closes the
                // sequence.
                tlvDesc = IPAddress.HostToNetworkOrder(unchecked((short)(0)));
                arr = BitConverter.GetBytes(tlvDesc);
                ms.Write(arr, 0, arr.Length);


                var ethernetPacket = new EthernetPacket(dev.MacAddress, targetAddress, EthernetType.Lldp);
                ethernetPacket.PayloadData = ms.ToArray();


                // Inject the packet into the device
                dev.SendPacket(ethernetPacket);
            }


        }

        public override bool StopCapture()
        {
            foreach (LibPcapLiveDevice device in _liveDevices)
            {
                // Removing a new delegate works because delegates for the same method and target
                // compare equal, so the handler added in StartCapture is detached before the
                // device closes.
                device.OnPacketArrival -= new PacketArrivalEventHandler(OnPacketArrival);
                device.StopCapture();
                device.Close();
            }
            _liveDevices.Clear();
            return true;
        }


        #region IDisposable Support

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls stop capture only once; with disposing false
            // only the flag is set.
            if (!disposedValue)
            {
                if (disposing)
                    StopCapture();
                disposedValue = true;
            }
        }


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
