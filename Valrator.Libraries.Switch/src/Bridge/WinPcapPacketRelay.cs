/*
 * Captures UDP packets with source port 4 on every suitable network adapter through pcap and
 * resends each payload through an ordinary UDP socket to the packet's original destination address
 * and port. A static subscriber list controls a shared instance: the first registered endpoint
 * creates it, and removing the last one disposes it. Network address changes trigger a delayed
 * rebuild of the capture devices. SendPacket lets other code inject an Ethernet frame through the
 * open device whose MAC matches the frame's source. The _listeners list is the lock for the open
 * devices, the pending refresh task and the disposal flag.
 */
using PacketDotNet;
using Valrator.Libraries.CoreFramework;
using SharpPcap;
using SharpPcap.LibPcap;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Valrator.Libraries.Switch.Bridge
{
    public class WinPcapPacketRelay : IDisposable
    {
        private readonly static object _registerLock = new object();
        /// <summary>
        /// Registered endpoints, with duplicates ignored; only their count matters here, because it
        /// decides when the shared instance is created or disposed.
        /// </summary>
        private readonly static List<IPEndPoint> _subscribers = new List<IPEndPoint>();

        /// <summary>
        /// Open capture devices, one per matched adapter; every read and write locks this list.
        /// </summary>
        private readonly List<LibPcapLiveDevice> _listeners = new List<LibPcapLiveDevice>();
        private readonly Valrator.Libraries.CoreFramework.Logger _logger;
        /// <summary>
        /// Assigned when the subscriber count goes from zero to one; SendPacket uses it whenever it
        /// is non-null.
        /// </summary>
        private static WinPcapPacketRelay _singleton;
        /// <summary>
        /// Non-null only while a delayed refresh is pending; the continuation resets it under the
        /// lock.
        /// </summary>
        private Task _refreshListenersTask;
        private readonly UdpClient _udpRelaySocket;
        private bool _disposedValue;

        /// <summary>
        /// Runs on capture threads and peels the frame layer by layer (Ethernet, IPv4, UDP). It
        /// returns silently at the first mismatch, so only well-formed IPv4 UDP frames are
        /// forwarded.
        /// </summary>
        private void OnPacketArrival(object sender, PacketCapture e)
        {
            // Read without the lock, so frames that arrive during teardown are dropped rather than
            // sent on a closing socket.
            if (_disposedValue)
            {
                return;
            }

            var rawPacket = e.GetPacket();
            if (rawPacket.LinkLayerType != LinkLayers.Ethernet)
            {
                return;
            }

            var packet = Packet.ParsePacket(rawPacket.LinkLayerType, e.Data.ToArray());
            if (!(packet is EthernetPacket ethPacket))
            {
                return;
            }

            if (ethPacket.Type != EthernetType.IPv4)
            {
                return;
            }

            if (!(packet.PayloadPacket is IPv4Packet ipPacket))
            {
                return;
            }

            if (ipPacket.Protocol != PacketDotNet.ProtocolType.Udp)
            {
                return;
            }

            if (!(ipPacket.PayloadPacket is UdpPacket udpPacket))
            {
                return;
            }

            // The capture filter already limits capture to source port 4; this check repeats the
            // rule on the parsed packet.
            if (udpPacket.SourcePort != 0x04)  //only pass through ubiquiti layer 2 comm packets
            {
                return;
            }

            // Only the UDP payload is resent, addressed to the captured destination, and it leaves
            // from the relay socket's own local port rather than from port 4.
            var destEndpoint = new IPEndPoint(ipPacket.DestinationAddress, udpPacket.DestinationPort);
            try
            {
                _udpRelaySocket.Send(udpPacket.PayloadData, udpPacket.PayloadData.Length, destEndpoint);
            }
            catch (Exception ex)
            {
                // A failed send drops that packet and is logged at debug level only.
                _logger.Log(LogLevel.DebugOnly, ex, "Unable to correct and forward udp switch packet");
            }
        }

        /// <summary>
        /// Opens a capture device for each adapter that is up, is not loopback, supports multicast
        /// and has at least one multicast address. It is called under the list lock; the lock is
        /// re-entrant, so callers that already hold it are fine.
        /// </summary>
        private void CreateListeners()
        {
            lock (_listeners)
            {
                var networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
                foreach (var adapter in networkInterfaces)
                {
                    if (adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                        adapter.GetIPProperties().MulticastAddresses.Any() &&
                        adapter.SupportsMulticast &&
                        adapter.OperationalStatus == OperationalStatus.Up)
                    {
                        try
                        {
                            // The pcap device is matched by its name containing the adapter's Id;
                            // if no device matches, that adapter is skipped and the failure is
                            // logged.
                            var dev = LibPcapLiveDeviceList.Instance.FirstOrDefault(d => d.Name.Contains(adapter.Id));
                            if (dev == null)
                            {
                                throw new InvalidOperationException($"WinPcap device does not exist for adapter: {adapter.Description}.");
                            }
                            // Promiscuous mode with a 1000 ms read timeout.
                            dev.Open(DeviceModes.Promiscuous, 1000);
                            // The handler is attached and the filter set before StartCapture, so
                            // no packet is delivered without both in place.
                            dev.OnPacketArrival += OnPacketArrival;
                            dev.Filter = "udp src port 4";
                            dev.StartCapture();
                            _listeners.Add(dev);
                            _logger.Log(LogLevel.System, $"Started winpcap packet relay on adapter: {adapter.Description}");
                        }
                        catch (DllNotFoundException)
                        {
                            //this means that the winpcap driver is not installed
                        }
                        catch (Exception ex)
                        {
                            _logger.Log(LogLevel.DebugOnly, ex, $"Unable to start  winpcap packet relay on adapter: {adapter.Description}");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each device is stopped and disposed on its own, so one failure does not stop the others
        /// from closing. The list is cleared afterwards in every case.
        /// </summary>
        private void CloseAllListeners()
        {
            lock (_listeners)
            {
                foreach (var listener in _listeners)
                {
                    try
                    {
                        listener.OnPacketArrival -= OnPacketArrival;
                        listener.StopCapture();
                        listener.Dispose();
                    }
                    catch (Exception ex)
                    {
                        _logger.Log(LogLevel.DebugOnly, ex, "Unable to remove Lldp Listener.");
                    }
                }
                _listeners.Clear();
            }
        }

        /// <summary>
        /// Debounces bursts of address-change events into one rebuild of all listeners.
        /// </summary>
        private void AddressChangedCallback(object sender, EventArgs e)
        {
            _logger.Log(LogLevel.System, "System notified network address changed");

            lock (_listeners)
            {
                if (_refreshListenersTask != null)
                {  //only allow for one delayed task at a time
                    return;
                }

                //delay to allow all network address changes to complete before refreshing listeners
                _refreshListenersTask = Task.Delay(5000)
                                            .ContinueWith(t =>
                                            {
                                                _logger.Log(LogLevel.System, "Refreshing lldp listeners");
                                                lock (_listeners)
                                                {
                                                    // The disposal flag is rechecked here because
                                                    // Dispose may have run during the 5000 ms delay. The
                                                    // task field is still reset in that case.
                                                    if (!_disposedValue)
                                                    {
                                                        CloseAllListeners();
                                                        CreateListeners();
                                                    }
                                                    _refreshListenersTask = null;
                                                }
                                            });
            }
        }

        /// <summary>
        /// True only when the device list loads and contains at least one device. A missing native
        /// library yields false, while any other exception propagates.
        /// </summary>
        public static bool WinPcapInstalled
        {
            get
            {
                try
                {
                    if (CaptureDeviceList.Instance != null &&
                        CaptureDeviceList.Instance.Count > 0)
                    {
                        return true;
                    }
                }
                catch (DllNotFoundException)
                {
                    //this means that the winpcap driver is not installed
                }
                return false;
            }
        }

        /// <summary>
        /// Registering the same endpoint twice is a no-op, so it does not create a second instance.
        /// </summary>
        public static void RegisterPacketRelay(IPEndPoint ipEndpoint)
        {
            lock (_subscribers)
            {
                if (_subscribers.Contains(ipEndpoint))
                {
                    return;
                }
                _subscribers.Add(ipEndpoint);
                if (_subscribers.Count == 1)
                {
                    _singleton = new WinPcapPacketRelay();
                }
            }
        }

        /// <summary>
        /// Unknown endpoints are ignored. The instance is disposed only when this removal brings
        /// the count to zero, and a later registration creates a fresh one.
        /// </summary>
        public static void UnregisterPacketRelay(IPEndPoint ipEndpoint)
        {
            lock (_subscribers)
            {
                if (_subscribers.Remove(ipEndpoint))
                {
                    if (_subscribers.Count == 0)
                    {
                        _singleton.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// The logger and socket are created before CreateListeners, because both that method and
        /// the packet handler use them. The address-change subscription is added last.
        /// </summary>
        public WinPcapPacketRelay()
        {
            _logger = Logger.GetLogger(GetType());
            _udpRelaySocket = new UdpClient();

            CreateListeners();

            NetworkChange.NetworkAddressChanged += AddressChangedCallback;
        }

        /// <summary>
        /// The event is unsubscribed first so no new refresh is scheduled. The flag is set inside
        /// the lock so a pending refresh sees it. The socket is closed only after capture has
        /// stopped.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    NetworkChange.NetworkAddressChanged -= AddressChangedCallback;
                    lock (_listeners)
                    {
                        _disposedValue = true;
                        CloseAllListeners();
                    }
                    _udpRelaySocket.Close();
                }

                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        internal static void SendPacket(EthernetPacket packet)
        {
            // Does nothing until the first registration has created an instance.
            _singleton?.InternalSendPacket(packet);
        }

        private void InternalSendPacket(EthernetPacket packet)
        {
            LibPcapLiveDevice device = null;

            lock (_listeners)
            {
                // SingleOrDefault throws if two open devices share the source MAC. The send itself
                // happens outside the lock.
                device = _listeners.SingleOrDefault(dev => dev.MacAddress.Equals(packet.SourceHardwareAddress));
            }

            if (device != null)
            {
                try
                {
                    // Send errors are logged at debug level and the frame is dropped.
                    device.SendPacket(packet);
                }
                catch (Exception ex)
                {
                    _logger.Log(LogLevel.DebugOnly, ex, "Unable to remove Lldp Listener.");
                }
            }
        }
    }
}
