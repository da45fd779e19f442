/*
 * Lets the host send commands to a network switch over UDP and get their replies back as tasks,
 * after first finding a local adapter, a switch IP address and a way to reach it. The
 * parameterless Open picks the internal Intel adapter and derives the switch MAC from it. Open
 * then tries, in order: an IP address on the same subnet, a raw-frame relay built on WinPcap, or a
 * 192.0.2.x address it creates itself together with a static ARP entry. Each command gets a new
 * message sequence, may be wrapped in an RSA/AES envelope, and is split into datagrams sized to
 * fit the MTU. A TaskCompletionSource is registered under that sequence and completed by the
 * receive loop when all reply packets have arrived, or faulted by a timer. Static cleanup at type
 * load and at process exit removes 192.0.2.x addresses and static ARP entries that earlier runs
 * left behind.
 */
using Newtonsoft.Json;
using PacketDotNet;
using PacketDotNet.Utils;
using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.Core;
using Valrator.Libraries.Switch.Lldp;
using Valrator.Libraries.Switch.Model;
using Valrator.Libraries.Switch.Ssdp;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Vanara.PInvoke;
using static Vanara.PInvoke.IpHlpApi;
using static Vanara.PInvoke.Ws2_32;
using static Valrator.Libraries.Switch.Ssdp.SsdpDeviceLocator;

namespace Valrator.Libraries.Switch.Bridge
{
    public partial class SwitchBridgeClient : IDisposable
    {
        /// <summary>
        /// Holds the switch RSA public key. Its Modulus stays null until SetTargetPublicKey is
        /// called from DiscoverSwitchRsaKey, and while it is null SendSwitchCommand sends payloads
        /// unencrypted.
        /// </summary>
        private RSAParameters targetPublicKey;
        /// <summary>
        /// Seven bytes copied into every generated AES session key, starting at offset 21, so they
        /// take key bytes 21 through 27.
        /// </summary>
        private static readonly IReadOnlyList<byte> mangoSig = new byte[] { 0, 0, 0, 0, 0, 0, 0 };

        private static readonly Logger log = Logger.GetCurrentClassLogger();
        /// <summary>
        /// Seeded with random bytes so session ids differ between processes. The constructor
        /// increments it atomically, so every instance in the process gets a distinct value,
        /// wrapping through the unsigned cast.
        /// </summary>
        private static int nextSessionId = NewSessionSeed();
        private static readonly object _findIpLock = new object();

        /// <summary>
        /// Destination UDP port on the switch for every command datagram sent by SendSwitchCommand.
        /// </summary>
        private readonly int UdpConsolePort = 4;
        /// <summary>
        /// These three sizes are used only to work out MaxPayload in SendSwitchCommand, so that
        /// each command datagram plus its headers fits one 1500-byte frame.
        /// </summary>
        private readonly int UdpHeaderSize = 8;
        private readonly int IpHeaderSize = 20;
        private readonly int MtuSize = 1500;
        /// <summary>
        /// Used as the Socket.IOControl code with a four-byte zero input on each listener socket,
        /// so an ICMP port-unreachable reply does not make later receives fail with a
        /// connection-reset error.
        /// </summary>
        public const int SIO_UDP_CONNRESET = -1744830452;

        private IPAddress localIPAddress;
        private IPAddress switchIPAddress;

        private UdpClient _listener;

        /// <summary>
        /// Echoed by the switch in every reply. ProcessUdpPacket drops any packet whose session id
        /// is not this one.
        /// </summary>
        private readonly uint sessionId;
        /// <summary>
        /// Pending commands keyed by message sequence. An entry is removed by whichever comes
        /// first, the reply in SetCommandTaskResult or the timeout continuation, so each task
        /// completes only once.
        /// </summary>
        private readonly ConcurrentDictionary<uint, TaskCompletionSource<object>> commandTasks;
        /// <summary>
        /// Reply fragments of multi-packet responses, keyed first by message sequence and then by
        /// packet sequence.
        /// </summary>
        private readonly ConcurrentDictionary<uint, ConcurrentDictionary<uint, byte[]>> responseCollectors;
        /// <summary>
        /// Created on the first encrypted command and reused for all later commands and for
        /// decrypting their replies, so it must outlive every pending encrypted command.
        /// </summary>
        private byte[] targetAesKey;
        private bool opened;
        private bool disposed;
        private PhysicalAddress switchAddress;
        private PhysicalAddress localAddress;
        /// <summary>
        /// Seeded from the clock's tick count, truncated to 32 bits, and incremented once for each
        /// command sent.
        /// </summary>
        private uint messageSequence;
        private TimeSpan timeout;

        private static readonly Random rng = new Random();

        public bool Opened
        {
            get { return opened; }
        }

        public TimeSpan Timeout
        {
            get { return timeout; }
            set { timeout = value; }
        }

        public IPAddress LocalIPAddress
        {
            get { return localIPAddress; }
        }

        public IPAddress SwitchIPAddress
        {
            get { return switchIPAddress; }
        }

        /// <summary>
        /// Runs once, before the first use of the type. It removes 192.0.2.x addresses and static
        /// ARP entries left over from an earlier process, and it registers the same cleanup for
        /// process exit.
        /// </summary>
        static SwitchBridgeClient()
        {
            CleanUpAddresses();
            CleanUpStaticArpEntries();
            AppDomain.CurrentDomain.ProcessExit += CurrentDomain_ProcessExit;
        }

        private static void CurrentDomain_ProcessExit(object sender, EventArgs e)
        {
            CleanUpAddresses();
            CleanUpStaticArpEntries();
        }

        /// <summary>
        /// Reads four bytes from the cryptographic generator as an int, so the seed can be any
        /// value, negative ones included.
        /// </summary>
        private static int NewSessionSeed()
        {
            byte[] bytes = new byte[4];
            using (var r = RandomNumberGenerator.Create())
            {
                r.GetBytes(bytes);
            }
            return BitConverter.ToInt32(bytes, 0);
        }

        enum ConnectMethod
        {
            NotDetermined,
            NormalSubnet,
            WinPCap,
            TestSubnet
        }

        /// <summary>
        /// Remembers which way of reaching the switch last worked, and when. Open trusts it for
        /// five minutes, and a command timeout resets it to NotDetermined.
        /// </summary>
        private static Tuple<ConnectMethod, DateTime> _lastConnectMethodTuple = Tuple.Create(ConnectMethod.NotDetermined, DateTime.MinValue);

        /// <summary>
        /// Sets a 10 second default timeout. The instance is not connected until Open runs, either
        /// directly or through the first command.
        /// </summary>
        public SwitchBridgeClient()
        {
            sessionId = (uint)Interlocked.Increment(ref nextSessionId);
            commandTasks = new ConcurrentDictionary<uint, TaskCompletionSource<object>>();
            responseCollectors = new ConcurrentDictionary<uint, ConcurrentDictionary<uint, byte[]>>();
            timeout = TimeSpan.FromSeconds(10);
            messageSequence = (uint)DateTime.Now.Ticks;
        }

        public SwitchBridgeClient(TimeSpan timeout)
            : this()
        {
            this.timeout = timeout;
        }




        /// <summary>
        /// Chooses the internal adapter by its description text. SingleOrDefault throws if more
        /// than one adapter matches "Intel" and "Gigabit Network", and the I225-V search runs only
        /// when none match.
        /// </summary>
        public void Open()
        {
            var interfaces = NetworkInterface.GetAllNetworkInterfaces();

            NetworkInterface adapter = interfaces.SingleOrDefault(d => d.Description.Contains("Intel") && d.Description.Contains("Gigabit Network"));

            if (adapter == null)
            {
                IList<NetworkInterface> possibleI225 = interfaces.Where(d => d.Description.Contains("Intel") && d.Description.Contains("I225-V")).ToList();
                // If more than one I225-V adapter has a MAC beginning 246081, the one with the
                // lowest MAC string is used. Otherwise the one with the highest MAC string among
                // all I225-V adapters is used.
                if (possibleI225.Count(d => d.GetPhysicalAddress().ToString().StartsWith("246081")) > 1)
                {
                    adapter = possibleI225.OrderBy(d => d.GetPhysicalAddress().ToString()).FirstOrDefault();
                }
                else
                {
                    adapter = interfaces.Where(d => d.Description.Contains("Intel") && d.Description.Contains("I225-V")).OrderByDescending(d => d.GetPhysicalAddress().ToString()).FirstOrDefault();
                }
            }

            if (adapter == null)
            {
                throw new InvalidOperationException("Network interface for internal network adapter not found.");
            }

            localAddress = adapter.GetPhysicalAddress();

            // The switch MAC is derived from the local MAC. Because Open(local, switch) compares
            // against that same derivation, this path never runs LLDP key discovery.
            switchAddress = GetSwitchMac(localAddress);




            Open(localAddress, switchAddress);
        }

        /// <summary>
        /// Listens for LLDP on the given adapter, sends an LLDP advertisement towards edMac, and
        /// waits up to 35 seconds for an advertisement whose MAC equals edMac. On success it stores
        /// that device's RSA key; otherwise it throws InvalidOperationException.
        /// </summary>
        private void DiscoverSwitchRsaKey(PhysicalAddress nicMac, PhysicalAddress edMac)
        {
            using (LldpDeviceLocator locator = new LldpDeviceLocator())
            {
                log.Log(LogLevel.Info, "Waiting for switch encryption key");
                locator.SpecificInterface = nicMac;

                byte[] switchPublicKey = null;
                ManualResetEventSlim lldpFoundEvent = new ManualResetEventSlim(false);
                // Runs for every LLDP device seen. It only records the key and signals the event
                // when the sender MAC matches edMac, so other devices on the link are logged and
                // ignored.
                EventHandler<LldpDeviceLocator.DeviceAvailableEventArgs> deviceHandler = (sender, e) =>
                 {
                     var device = e.DiscoveredDevice;
                     log.Log(LogLevel.Info, "lldp device on {0} -- {1} - isBridge ? {2} - mac: {3} - ip: {4} - port name: {5}", e.IncomingInterfaceAddress, device.SystemName, device.IsNetworkBridge, device.MacAddress, device.ManagementAddress, device.PortName);
                     if (device.MacAddress.Equals(edMac))
                     {
                         log.Log(LogLevel.Info, "Switch lldp advertisment with encryption key acquired");
                         switchPublicKey = device.RsaPublicKey;
                         lldpFoundEvent.Set();
                     }
                 };
                locator.DeviceAvailable += deviceHandler;
                locator.StartListeningForNotifications();

                locator.SendLldpAdvertise(edMac);

                var result = lldpFoundEvent.Wait(35000);
                locator.DeviceAvailable -= deviceHandler;
                if (result)
                {
                    SetTargetPublicKey(switchPublicKey);
                    return;
                }
                else
                {
                    throw new InvalidOperationException(string.Format("Unable to discover switch with mac ID: {0}", edMac));
                }
            }

        
        }

        /// <summary>
        /// Calling it again while open does nothing. A failure in any step throws before opened is
        /// set, so the next command calls the parameterless Open again.
        /// </summary>
        public void Open(PhysicalAddress localAddress, PhysicalAddress switchAddress)
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("SwitchBridgeClient");
            }

            if (opened)
            {
                return;
            }


            this.switchAddress = switchAddress;
            this.localAddress = localAddress;

            // LLDP key discovery runs only for a switch MAC that differs from the one derived from
            // localAddress; otherwise no public key is set and commands go out in plain form.
            if (!switchAddress.Equals(GetSwitchMac(localAddress)))
            {
                DiscoverSwitchRsaKey(localAddress, switchAddress);
            }

            // The adapter is matched by the string form of its MAC. SingleOrDefault throws if two
            // adapters report the same address.
            var adapter = NetworkInterface.GetAllNetworkInterfaces().SingleOrDefault(d => d.GetPhysicalAddress().ToString() == localAddress.ToString());

            if (adapter == null)
            {
                throw new InvalidOperationException(string.Format("Network interface with physical address {0} not found.", localAddress));
            }

            var ipProperties = adapter.GetIPProperties();


            var connectMethod = _lastConnectMethodTuple;
            // A connect method recorded less than five minutes ago is trusted. For example, one
            // recorded at 10:00 is still used at 10:04 but is treated as NotDetermined at 10:06.
            ConnectMethod lastConnectMethod = (connectMethod.Item2.AddMinutes(5) > DateTime.Now) ? connectMethod.Item1 : ConnectMethod.NotDetermined;

            localIPAddress = IPAddress.None;
            switchIPAddress = FindSwitchIpAddressFromDynamicArp(switchAddress);
            // The SSDP search, which takes up to about 6.2 seconds, runs only when the ARP cache
            // has no dynamic entry for the switch and no recent connect method is cached.
            if (switchIPAddress == IPAddress.None && lastConnectMethod == ConnectMethod.NotDetermined)
            {
                switchIPAddress = SsdpPing(adapter);
            }

            if (switchIPAddress != IPAddress.None)
            {
                // Looks for an IPv4 address on the adapter whose subnet, under that address's own
                // mask, contains the switch IP. The first one that matches becomes the source
                // address.
                foreach (UnicastIPAddressInformation unicastIPAddress in ipProperties.UnicastAddresses)
                {
                    if (unicastIPAddress.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        byte[] mask = unicastIPAddress.IPv4Mask.GetAddressBytes();
                        byte[] local = unicastIPAddress.Address.GetAddressBytes();
                        byte[] target = switchIPAddress.GetAddressBytes();

                        int x;
                        for (x = 0; x < 4; x++)
                        {
                            if ((mask[x] & local[x]) != (mask[x] & target[x]))
                            {
                                break;
                            }
                        }

                        if (x == 4)
                        {
                            localIPAddress = unicastIPAddress.Address;
                            break;
                        }
                    }
                }
            }


            // Normal subnet route: plain UDP through the OS stack. Any 192.0.2.x addresses and
            // static ARP entries from the fallback route are removed because they are not needed
            // here.
            if (localIPAddress != IPAddress.None)
            {

                _listener = new UdpClient(new IPEndPoint(localIPAddress, 0));
                _listener.Client.IOControl((IOControlCode)SIO_UDP_CONNRESET, new byte[] { 0, 0, 0, 0 }, null);

                CleanUpAddresses();
                CleanUpStaticArpEntries();

                _lastConnectMethodTuple = Tuple.Create(ConnectMethod.NormalSubnet, DateTime.Now);
            }
            else if (WinPcapPacketRelay.WinPcapInstalled)
            {

                // WinPcap route: binds to the adapter's first IPv4 address, even one on another
                // subnet, and sends frames through the relay instead of through the OS stack.
                foreach (UnicastIPAddressInformation unicastIPAddress in ipProperties.UnicastAddresses)
                {
                    if (unicastIPAddress.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        localIPAddress = unicastIPAddress.Address;
                        break;
                    }
                }

                if (localIPAddress == IPAddress.None)
                {
                    throw new InvalidOperationException("Internal NIC has no ipv4 addresses.");

                }
                _listener = new UdpClient(new IPEndPoint(localIPAddress, 0));
                _listener.Client.IOControl((IOControlCode)SIO_UDP_CONNRESET, new byte[] { 0, 0, 0, 0 }, null);
                // A Ttl of 0 marks this listener as relay mode. SendPacket checks it to decide
                // between building raw Ethernet frames and calling UdpClient.Send.
                _listener.Ttl = 0;
                // Registers the listener's endpoint with the relay, and Close unregisters the same
                // endpoint.
                WinPcapPacketRelay.RegisterPacketRelay(_listener.Client.LocalEndPoint as IPEndPoint);

                CleanUpAddresses();
                CleanUpStaticArpEntries();
                // Dynamic ARP entries for the switch MAC are removed here, because in this mode
                // frames are addressed directly to the switch MAC.
                ClearDynamicSwitchArpEntries();

                _lastConnectMethodTuple = Tuple.Create(ConnectMethod.WinPCap, DateTime.Now);

            }
            else
            {

                // Last route: FindLocalIpAddress adds a 192.0.2.x address numbered 0 to 127 to the
                // adapter and returns a socket bound to it.
                _listener = FindLocalIpAddress(localAddress);
                if (_listener == null)
                {
                    throw new InvalidOperationException("Unable to find working local ipaddress for switch bridge");
                }
                localIPAddress = ((IPEndPoint)_listener.Client.LocalEndPoint).Address;

                switchIPAddress = IPAddress.Parse(string.Format("192.0.2.{0}", localIPAddress.GetAddressBytes()[3] | 0x80));

                // Adds a static ARP entry that maps the chosen switch IP to the switch MAC on this
                // adapter, so no ARP exchange is needed. The row's address field holds eight
                // bytes, of which only the first six are filled.
                MIB_IPNETROW arpEntry = new MIB_IPNETROW();
                arpEntry.bPhysAddr = new byte[8];
                Array.Copy(switchAddress.GetAddressBytes(), arpEntry.bPhysAddr, 6);
                arpEntry.dwAddr = (uint)SwitchIPAddress.Address;
                arpEntry.dwPhysAddrLen = 6;
                arpEntry.dwType = MIB_IPNET_TYPE.MIB_IPNET_TYPE_STATIC;
                arpEntry.dwIndex = (uint)adapter.GetIPProperties().GetIPv4Properties().Index;


                // If an entry already exists it is overwritten. A failure is only logged, so Open
                // still completes.
                var ret = IpHlpApi.CreateIpNetEntry(ref arpEntry);
                if (ret == Win32Error.ERROR_OBJECT_ALREADY_EXISTS)
                {
                    ret = IpHlpApi.SetIpNetEntry(ref arpEntry);
                }

                if (ret != Win32Error.ERROR_SUCCESS)
                {
                    log.Log(LogLevel.Error, string.Format("Unable to set static arp entry for switch on internal NIC: {0}", ret));
                }

                _lastConnectMethodTuple = Tuple.Create(ConnectMethod.TestSubnet, DateTime.Now);

                ClearDynamicSwitchArpEntries();
            }

            // Starts the receive loop on the chosen listener. OnPacketArrival re-arms it after
            // each datagram.
            _listener.BeginReceive(OnPacketArrival, _listener);


            opened = true;
        }

        /// <summary>
        /// Sends an SSDP search on the adapter and returns the management address of the root
        /// device whose USN ends in the switch MAC. It returns IPAddress.None if no such device
        /// answers.
        /// </summary>
        private IPAddress SsdpPing(NetworkInterface adapter)
        {
            using (SsdpDeviceLocator locator = new SsdpDeviceLocator(adapter))
            {
                locator.StartListeningForNotifications();
                locator.NotificationFilter = "upnp:rootdevice";

                ManualResetEventSlim eventSlim = new ManualResetEventSlim(false);
                IPAddress discoveredAddress = IPAddress.None;

                EventHandler<DeviceAvailableEventArgs> handler = (sender, e) =>
                {
                    var device = e.DiscoveredDevice;
                    log.Log(LogLevel.Debug, string.Format("SsdpPing found {0} at {1}", device.Usn, device.ManagementAddress));
                    // Takes the text after the last dash once the rootdevice suffix is removed.
                    // For example, "uuid:abc-def-001122334455::upnp:rootdevice" gives
                    // "001122334455". A USN whose tail does not parse as a MAC is skipped.
                    var tmp = device.Usn.Replace("::upnp:rootdevice", "").Split('-').Last();

                    PhysicalAddress mac;

                    try
                    {
                        mac = PhysicalAddress.Parse(tmp);
                    }
                    catch (FormatException)
                    {
                        return;
                    }
                    // switchAddress is the instance field assigned by Open before this runs, so
                    // only the switch being opened is accepted.
                    if (mac.Equals(switchAddress))
                    {
                        log.Log(LogLevel.Debug, "Ssdp from switch received");
                        discoveredAddress = device.ManagementAddress;
                        if (discoveredAddress.IsIPv4MappedToIPv6)
                        {
                            discoveredAddress = discoveredAddress.MapToIPv4();
                        }

                        //Client computer registers the mapping


                        MIB_IPNETROW arpEntry = new MIB_IPNETROW();
                        arpEntry.bPhysAddr = new byte[8];
                        Array.Copy(switchAddress.GetAddressBytes(), arpEntry.bPhysAddr, 6);
                        arpEntry.dwAddr = (uint)discoveredAddress.Address;
                        arpEntry.dwPhysAddrLen = 6;
                        // A dynamic ARP entry is added for the discovered address, so the OS can
                        // reach it at once. It is one of the entries that
                        // ClearDynamicSwitchArpEntries and the timeout path remove later.
                        arpEntry.dwType = MIB_IPNET_TYPE.MIB_IPNET_TYPE_DYNAMIC;
                        arpEntry.dwIndex = (uint)adapter.GetIPProperties().GetIPv4Properties().Index;


                        var ret = IpHlpApi.CreateIpNetEntry(ref arpEntry);
                        if (ret == Win32Error.ERROR_OBJECT_ALREADY_EXISTS)
                        {
                            ret = IpHlpApi.SetIpNetEntry(ref arpEntry);
                        }

                        if (ret != Win32Error.ERROR_SUCCESS)
                        {
                            log.Log(LogLevel.Error, string.Format("Unable to set dynamic arp entry for switch on internal NIC: {0}", ret));

                        }

                        eventSlim.Set();
                    }

                };

                locator.DeviceAvailable += handler;

                locator.SendSearch();
                // Sends a second search if no reply arrives within 3.1 seconds. The second wait
                // returns at once if the first one already succeeded.
                if (!eventSlim.Wait(3100))
                {
                    locator.SendSearch();
                }
                eventSlim.Wait(3100);
                locator.StopListeningForNotifications();
                locator.DeviceAvailable -= handler;

                return discoveredAddress;
            }
        }

        /// <summary>
        /// Sets opened to false and closes the socket. A pending BeginReceive then ends with
        /// ObjectDisposedException, which OnPacketArrival treats as the end of the loop.
        /// </summary>
        public void Close()
        {
            if (disposed)
            {
                throw new ObjectDisposedException("SwitchBridgeClient");
            }

            if (!opened)
            {
                return;
            }

            opened = false;

            if (_listener != null)
            {
                log.Log(LogLevel.Debug, string.Format("sw Close {0}", sessionId));
                WinPcapPacketRelay.UnregisterPacketRelay(_listener.Client.LocalEndPoint as IPEndPoint);
                _listener.Client.Close();
            }
        }

        /// <summary>
        /// The command text is sent as UTF-8 with a text MIME type, so it is eligible for
        /// encryption.
        /// </summary>
        public Task<object> SendCliCommand(string command)
        {
            return SendSwitchCommand(SwitchCommandType.Cli, Encoding.UTF8.GetBytes(command), "application/text");
        }

        /// <summary>
        /// These three JSON calls differ only in command type. All of them pack the path and body
        /// through SendJsonCommand.
        /// </summary>
        public Task<object> GetJsonObject(string objectPath, string json)
        {
            return SendJsonCommand(SwitchCommandType.GetJson, objectPath, json);
        }

        public Task<object> DeleteJsonObject(string objectPath, string json)
        {
            return SendJsonCommand(SwitchCommandType.DeleteJson, objectPath, json);
        }

        public Task<object> SetJsonObject(string objectPath, string json)
        {
            return SendJsonCommand(SwitchCommandType.SetJson, objectPath, json);
        }

        public Task<object> SetManufacturer(string manufacturer)
        {
            return SendSwitchCommand(SwitchCommandType.SetManufacturer, Encoding.UTF8.GetBytes(manufacturer));
        }

        public Task<object> SetMacAddress(string macAddress)
        {
            return SendSwitchCommand(SwitchCommandType.SetMacAddress, Encoding.UTF8.GetBytes(macAddress));
        }

        public Task<object> SetModelName(string modelName)
        {
            return SendSwitchCommand(SwitchCommandType.SetModelName, Encoding.UTF8.GetBytes(modelName));
        }

        public Task<object> SetSerialNumber(string serialNumber)
        {
            return SendSwitchCommand(SwitchCommandType.SetSerialNumber, Encoding.UTF8.GetBytes(serialNumber));
        }

        /// <summary>
        /// The number goes as decimal text. For example, 30 watts is sent as the two bytes "30".
        /// </summary>
        public Task<object> SetMaximumPoEPower(int watts)
        {
            return SendSwitchCommand(SwitchCommandType.SetMaximumPoEPower, Encoding.UTF8.GetBytes(watts.ToString()));
        }

        public Task<object> SetOperatingMode(OperatingMode operatingMode)
        {
            // Sends the enum's underlying byte as decimal text, for example "2" for a mode whose
            // value is 2.
            return SendSwitchCommand(SwitchCommandType.SetOperatingMode, Encoding.UTF8.GetBytes(((byte)operatingMode).ToString()));
        }

        public Task<object> GetLogs()
        {
            return SendSwitchCommand(SwitchCommandType.GetLogs);
        }
        /// <summary>
        /// Runs as a CLI command. For example, port 3 becomes "runVct 3".
        /// </summary>
        public Task<object> RunCableTest(int portNumber)
        {
            return SendCliCommand(string.Format("runVct {0}", portNumber));
        }

        /// <summary>
        /// Binary payloads use the octet-stream MIME type, which SendSwitchCommand never encrypts.
        /// </summary>
        public Task<object> RestoreSettings(byte[] backupArchive)
        {
            return SendSwitchCommand(SwitchCommandType.Restore, backupArchive, "application/octet-stream");
        }

        public Task<object> SetLicense(byte[] license)
        {
            return SendSwitchCommand(SwitchCommandType.SetLicense, license, "application/json");
        }

        /// <summary>
        /// Firmware upgrade and reformat wait 30 seconds for a reply, instead of the instance
        /// Timeout.
        /// </summary>
        public Task<object> UpgradeFirmware(byte[] firmware)
        {
            return SendSwitchCommand(SwitchCommandType.UpgradeFirmware, firmware, "application/octet-stream", TimeSpan.FromSeconds(30));
        }

        public Task<object> ReformatFirmware(byte[] firmware)
        {
            return SendSwitchCommand(SwitchCommandType.ReformatFirmware, firmware, "application/octet-stream", TimeSpan.FromSeconds(30));
        }

        public Task<object> ResetToFactoryDefault()
        {
            return SendSwitchCommand(SwitchCommandType.ResetToFactoryDefault);
        }

        public Task<object> Reboot()
        {
            return SendSwitchCommand(SwitchCommandType.Reboot);
        }

        /// <summary>
        /// Closes the connection once. Further calls are ignored, while Close and commands throw
        /// ObjectDisposedException afterwards.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    Close();
                }

                this.disposed = true;
            }
        }

        /// <summary>
        /// Walks the OS IPv4 ARP table and returns the IP of the first dynamic entry whose MAC
        /// equals mac, or IPAddress.None if there is none. Unlike the cleanup helpers, it throws on
        /// API errors.
        /// </summary>
        private static IPAddress FindSwitchIpAddressFromDynamicArp(PhysicalAddress mac)
        {
            uint dwSize = 0;
            Win32Error ret = IpHlpApi.GetIpNetTable(IntPtr.Zero, ref dwSize, false);

            // The first call passes no buffer only to learn the required size, so any result other
            // than insufficient-buffer counts as an error.
            if (ret != Win32Error.ERROR_INSUFFICIENT_BUFFER)
            {
                throw ret.GetException();
            }

            IntPtr buffer = IntPtr.Zero;

            try
            {
                buffer = Marshal.AllocCoTaskMem((int)dwSize);

                ret = IpHlpApi.GetIpNetTable(buffer, ref dwSize, false);
                if (ret != Win32Error.ERROR_SUCCESS)
                {
                    throw ret.GetException();
                }

                // The table buffer starts with a 32-bit entry count, followed by consecutive
                // MIB_IPNETROW structures that are read one by one at fixed offsets.
                int numEntries = Marshal.ReadInt32(buffer);
                IntPtr p = new IntPtr(buffer.ToInt64() + Marshal.SizeOf(typeof(int)));
                for (int index = 0; index < numEntries; ++index)
                {
                    var row = (MIB_IPNETROW)Marshal.PtrToStructure(new IntPtr(p.ToInt64() + (index * Marshal.SizeOf(typeof(MIB_IPNETROW)))), typeof(MIB_IPNETROW));

                    if (new PhysicalAddress(row.bPhysAddr.Take((int)row.dwPhysAddrLen).ToArray()).Equals(mac) && row.dwType == MIB_IPNET_TYPE.MIB_IPNET_TYPE_DYNAMIC)
                    {
                        return new IPAddress((uint)row.dwAddr);
                    }
                }

            }
            finally
            {
                Marshal.FreeCoTaskMem(buffer);
            }

            return IPAddress.None;
        }

        /// <summary>
        /// Holds a process-wide lock while it finds or creates a 192.0.2.x address on the adapter
        /// with this MAC. It returns a UDP socket bound to that address, or null.
        /// </summary>
        private static UdpClient FindLocalIpAddress(PhysicalAddress mac)
        {
            lock (_findIpLock)
            {

                var adapter = NetworkInterface.GetAllNetworkInterfaces().SingleOrDefault(d => d.GetPhysicalAddress().ToString() == mac.ToString());

                if (adapter == null)
                {
                    return null;
                }

                var ipProperties = adapter.GetIPProperties();

                var unicastIPs = ipProperties.UnicastAddresses;

                var ipv4Properties = ipProperties.GetIPv4Properties();


                foreach (UnicastIPAddressInformation unicastIP in unicastIPs)
                {
                    if (unicastIP.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        byte[] localBytes = unicastIP.Address.GetAddressBytes();
                        if (localBytes[0] == 192 && localBytes[1] == 0 && localBytes[2] == 2)
                        {
                            // An existing 192.0.2.x address is reused only if it is a /24 and its
                            // duplicate-detection state is Preferred, and a socket can be bound to
                            // it. Every other 192.0.2.x address, and one whose bind fails, is
                            // deleted.
                            if (unicastIP.IPv4Mask.Equals(IPAddress.Parse("255.255.255.0")) && unicastIP.DuplicateAddressDetectionState == DuplicateAddressDetectionState.Preferred)
                            {
                                try
                                {
                                    return new UdpClient(new IPEndPoint(unicastIP.Address, 0));
                                }
                                catch (Exception e)
                                {
                                    Console.WriteLine(e);
                                }
                            }
                            IN_ADDR ip = new IN_ADDR(localBytes);
                            SOCKADDR_IN sockaddr = new SOCKADDR_IN(ip, 0);
                            MIB_UNICASTIPADDRESS_ROW row = new MIB_UNICASTIPADDRESS_ROW(sockaddr, (uint)ipv4Properties.Index);

                            Win32Error ret = IpHlpApi.DeleteUnicastIpAddressEntry(ref row);
                            if (ret != Win32Error.ERROR_SUCCESS)
                            {
                                log.Log(LogLevel.Error, "Unabled to delete existing switch bridge address {0} error {1}", unicastIP.Address.ToString(), ret);
                            }
                        }
                    }
                }


                IPAddress target = null;
                // Tries host numbers 0 to 127 in random order, each at most once. The upper half
                // is left free for the switch address derived in Open.
                var octets = Enumerable.Range(0, 128).OrderBy(a => rng.Next()).ToList();
                while (octets.Count > 0)
                {
                    int i = octets[0];
                    octets.RemoveAt(0);

                    target = IPAddress.Parse(string.Format("192.0.2.{0}", i));
                    byte[] targetBytes = target.GetAddressBytes();

                    Win32Error ret;

                    IN_ADDR targetIP = new IN_ADDR(targetBytes);
                    SOCKADDR_IN targetSockaddr = new SOCKADDR_IN(targetIP, 0);
                    MIB_UNICASTIPADDRESS_ROW newRow = new MIB_UNICASTIPADDRESS_ROW(targetSockaddr, (uint)ipv4Properties.Index);
                    // The address is created as a /24 on-link prefix, and SkipAsSource keeps the
                    // OS from picking it as a source address for unrelated traffic.
                    newRow.OnLinkPrefixLength = 24;
                    newRow.SkipAsSource = true;

                    try
                    {
                        ret = IpHlpApi.CreateUnicastIpAddressEntry(ref newRow);
                        // An address that already exists is accepted. Any other creation error
                        // ends the search with null at once, without trying further host numbers.
                        if (ret != Win32Error.ERROR_SUCCESS && ret != Win32Error.ERROR_OBJECT_ALREADY_EXISTS)
                        {
                            log.Log(LogLevel.Error, string.Format("Unable to set ipaddress on internal NIC: {0}", ret));
                            return null;
                        }
                        // Waits up to 6 seconds for any address-change notification before
                        // binding. If none arrives, the bind is attempted anyway.
                        ManualResetEventSlim eventSlim = new ManualResetEventSlim(false);

                        NetworkAddressChangedEventHandler handler = (sender, e) =>
                        {
                            eventSlim.Set();
                        };

                        NetworkChange.NetworkAddressChanged += handler;
                        eventSlim.Wait(6000);
                        NetworkChange.NetworkAddressChanged -= handler;

                        var listener = new UdpClient(new IPEndPoint(target, 0));

                        listener.Client.IOControl((IOControlCode)SIO_UDP_CONNRESET, new byte[] { 0, 0, 0, 0 }, null);
                        return listener;
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e);
                        // If binding or the socket setup throws, the address just added is removed
                        // and the next random host number is tried.
                        ret = IpHlpApi.DeleteUnicastIpAddressEntry(ref newRow);
                    }
                }
            }

            // Reached only when all 128 candidates failed to bind.
            log.Log(LogLevel.Error, "Unable to find working 192.0.2.xxx ipaddress on internal NIC");
            return null;
        }

        /// <summary>
        /// Packs the path and optional JSON body as NUL-terminated UTF-8 strings, one after the
        /// other. A null or empty json sends the path alone.
        /// </summary>
        private Task<object> SendJsonCommand(SwitchCommandType commandType, string objectPath, string json)
        {
            byte[] pathBytes = Encoding.UTF8.GetBytes(objectPath);
            byte[] jsonBytes = string.IsNullOrEmpty(json) ? null : Encoding.UTF8.GetBytes(json);

            // Example: path "a/b" and json "{}" give 3 + 1 + 2 + 1 = 7 bytes, laid out as a, /, b,
            // 0, {, }, 0.
            int byteLength = pathBytes.Length + 1;
            if (jsonBytes != null)
            {
                byteLength += jsonBytes.Length + 1;
            }

            byte[] data = new byte[byteLength];


            Array.Copy(pathBytes, 0, data, 0, pathBytes.Length);
            data[pathBytes.Length] = 0; //ensure a null terminator.

            if (jsonBytes != null)
            {
                Array.Copy(jsonBytes, 0, data, pathBytes.Length + 1, jsonBytes.Length);
                data[pathBytes.Length + 1 + jsonBytes.Length] = 0; //ensure a null terminator.
            }

            return SendSwitchCommand(commandType, data, "application/json");

        }

        /// <summary>
        /// Commands without arguments still send a fixed five-byte text payload, so the data-null
        /// branch below is not used by them.
        /// </summary>
        private Task<object> SendSwitchCommand(SwitchCommandType commandType)
        {
            return SendSwitchCommand(commandType, Encoding.UTF8.GetBytes("dummy"));
        }

        private Task<object> SendSwitchCommand(SwitchCommandType commandType, byte[] data)
        {

            return SendSwitchCommand(commandType, data, "application/text");
        }

        private Task<object> SendSwitchCommand(SwitchCommandType commandType, byte[] data, string mimeType)
        {
            return SendSwitchCommand(commandType, data, mimeType, timeout);
        }

        /// <summary>
        /// Every public command ends up here. It opens the connection if needed, optionally
        /// encrypts, splits the data into datagrams, and returns the task that the receive loop or
        /// the timeout will complete.
        /// </summary>
        private Task<object> SendSwitchCommand(SwitchCommandType commandType, byte[] data, string mimeType, TimeSpan commandTimeout)
        {
            // The payload is logged as text for text and JSON MIME types, and as a byte count
            // otherwise. This happens before the disposed check.
            log.Log(LogLevel.Debug, string.Format("Switch command: [{0}/{1}] {2} - {3}", sessionId, messageSequence, commandType, mimeType == "application/text" || mimeType == "application/json" ? Encoding.UTF8.GetString(data) : data == null ? "0" : data.Length.ToString()));

            if (this.disposed)
            {
                throw new ObjectDisposedException("SwitchBridgeClient");
            }

            // The first command after construction or Close reopens through the parameterless
            // Open, and so reselects the adapter and the derived switch MAC.
            if (!this.opened)
            {
                Open();
            }


            // Encryption runs only when a switch public key is known, the data is not null and the
            // MIME type is not octet-stream. Setting the Encrypted flag in the command type tells
            // the switch to expect the envelope.
            if (targetPublicKey.Modulus != null && data != null && !mimeType.Contains("octet-stream"))
            {
                commandType |= SwitchCommandType.Encrypted;

                RandomNumberGenerator r = RandomNumberGenerator.Create();
                if (targetAesKey == null)
                {
                    targetAesKey = new byte[32];
                    r.GetBytes(targetAesKey);
                    Array.Copy(mangoSig.ToArray(), 0, targetAesKey, 21, mangoSig.Count);
                }

                var rsa = new RSACryptoServiceProvider();

                rsa.ImportParameters(targetPublicKey);

                // The AES key is encrypted with RSA OAEP padding and included in every envelope,
                // while the IV is new for each command.
                byte[] encryptedKey = rsa.Encrypt(targetAesKey, true);

                byte[] iv = new byte[16];
                r.GetBytes(iv);
                var envelope = new Dictionary<string, string>();
                envelope.Add("encryptedKey", Convert.ToBase64String(encryptedKey));
                envelope.Add("iv", Convert.ToBase64String(iv));
                envelope.Add("encryptionType", "aes-256-cbc");
                envelope.Add("paddingMode", "PKCS7");



                var cryptor = new AesCryptoServiceProvider();
                cryptor.Padding = PaddingMode.PKCS7;
                cryptor.Mode = CipherMode.CBC;
                cryptor.KeySize = 256;

                var encrypter = cryptor.CreateEncryptor(targetAesKey, iv);

                using (var ms = new MemoryStream())
                {
                    using (var cs = new CryptoStream(ms, encrypter, CryptoStreamMode.Write))
                    {
                        cs.Write(data, 0, data.Length);
                        cs.Close();

                        envelope.Add("encryptedMcpMessage", Convert.ToBase64String(ms.ToArray()));

                    }
                }

                string s = JsonConvert.SerializeObject(envelope);

                data = Encoding.UTF8.GetBytes(s);


            }



            // Each datagram carries at most 1500 minus the command header size minus 28 bytes of
            // UDP and IPv4 headers. For a 20-byte header that would be 1452 bytes.
            int MaxPayload = MtuSize - Marshal.SizeOf(typeof(SwitchCommandPacketHeader)) - UdpHeaderSize - IpHeaderSize;
            // This is ceiling division. With MaxPayload 1452, 3000 bytes give 3000 / 1452 = 2 with
            // a remainder, so 3 packets; null data counts as one header-only packet.
            uint numberOfPackets = (uint)(data == null ? 1 : data.Length / MaxPayload);
            if (data != null && data.Length % MaxPayload != 0)
            {
                numberOfPackets++;
            }

            // Every fragment of the command shares this sequence and carries the packet total, and
            // PacketSequence is incremented after each send.
            SwitchCommandPacket packet = new SwitchCommandPacket(commandType, messageSequence++, numberOfPackets, sessionId);

            // The task is registered before any datagram goes out, so a fast reply always finds
            // its pending entry.
            var task = CreateCommandTask(packet.MessageSequence, commandTimeout);

            if (data == null)
            {
                SendPacket(packet.Bytes, packet.Bytes.Length, new IPEndPoint(SwitchIPAddress, UdpConsolePort));
            }
            else
            {

                int bytesToSend = data.Length;
                int payloadOffset = 0;
                // Sends full MaxPayload slices and then the remainder. For example, 3000 bytes go
                // as 1452, 1452 and 96.
                while (bytesToSend > 0)
                {
                    int sendAmount = Math.Min(MaxPayload, bytesToSend);
                    var payload = new ByteArraySegment(data, payloadOffset, sendAmount).ActualBytes();
                    packet.PacketLength = (ushort)sendAmount;
                    packet.PayloadData = payload;
                    SendPacket(packet.Bytes, packet.Bytes.Length, new IPEndPoint(SwitchIPAddress, UdpConsolePort));
                    packet.IncrementPacketSequence();
                    bytesToSend -= sendAmount;
                    payloadOffset += sendAmount;

                    // After the increment, the 10 ms pause comes whenever PacketSequence + 1 is a
                    // multiple of 10.
                    if ((packet.PacketSequence + 1) % 10 == 0)
                    {
                        //Give the switch a short pause on long commands
                        Thread.Sleep(10);
                    }

                }
            }

            return task;
        }

        /// <summary>
        /// In relay mode (Ttl 0) the UDP datagram is wrapped by hand in IPv4 and Ethernet headers
        /// addressed to the switch MAC. Otherwise the socket sends it normally.
        /// </summary>
        private void SendPacket(byte[] bytes, int length, IPEndPoint iPEndPoint)
        {
            if (_listener.Ttl == 0)
            {
                var ethernetPacket = new EthernetPacket(localAddress, switchAddress, EthernetType.IPv4);

                var ipPacket = new IPv4Packet(localIPAddress, iPEndPoint.Address);

                // The listener's own port is the source port, so the switch's replies reach the
                // listener socket.
                var udpPacket = new UdpPacket((ushort)((IPEndPoint)_listener.Client.LocalEndPoint).Port, (ushort)iPEndPoint.Port);

                udpPacket.PayloadData = bytes;

                ipPacket.PayloadPacket = udpPacket;

                ethernetPacket.PayloadPacket = ipPacket;

                // Lengths and checksums are computed only after the layers are nested, since the
                // UDP checksum and the IPv4 length depend on the enclosing packets.
                udpPacket.UpdateCalculatedValues();
                udpPacket.UpdateUdpChecksum();
                ipPacket.UpdateCalculatedValues();

                WinPcapPacketRelay.SendPacket(ethernetPacket);

            }
            else
            {
                _listener.Send(bytes, length, iPEndPoint);
            }
        }


        /// <summary>
        /// Registers a pending task for this sequence and schedules its expiry. A sequence that is
        /// already pending makes the new task fault at once.
        /// </summary>
        private Task<object> CreateCommandTask(uint messageSequence, TimeSpan commandTimeout)
        {
            var tcs = new TaskCompletionSource<object>();
            if (!commandTasks.TryAdd(messageSequence, tcs))
            {
                tcs.SetException(new SwitchCommandException("Unable to create command task."));
            }


            // When the delay ends, any partly collected reply is discarded. The task is faulted
            // only if it is still pending, because the reply path removes it first when a reply
            // arrives.
            Task.Delay(commandTimeout).ContinueWith(task =>
            {
                TaskCompletionSource<object> expiredTcs = null;
                responseCollectors.TryRemove(messageSequence);
                if (commandTasks.TryRemove(messageSequence, out expiredTcs) && expiredTcs != null)
                {
                    // A timeout clears the cached connect method, so the next Open probes again.
                    // If the cached method was NormalSubnet, the dynamic ARP entries for the
                    // switch are also removed, since they may point to a stale address.
                    if (Interlocked.Exchange(ref _lastConnectMethodTuple, Tuple.Create(ConnectMethod.NotDetermined, DateTime.MinValue)).Item1 == ConnectMethod.NormalSubnet)
                    {
                        ClearDynamicSwitchArpEntries();
                    }

                    expiredTcs.SetException(new TimeoutException("The switch command timed out."));
                }
            });

            return tcs.Task;
        }

        /// <summary>
        /// Deletes every dynamic ARP entry whose first six MAC bytes equal the switch MAC. Errors
        /// are logged and never thrown.
        /// </summary>
        private void ClearDynamicSwitchArpEntries()
        {
            uint dwSize = 0;
            Win32Error ret = IpHlpApi.GetIpNetTable(IntPtr.Zero, ref dwSize, false);

            if ((uint)ret != 122) // Insufficient Buffer
            {
                log.Log(LogLevel.Error, "Unabled to get IpNetTable: {0}", (uint)ret);
                return;
            }

            IntPtr buffer = IntPtr.Zero;

            try
            {
                buffer = Marshal.AllocCoTaskMem((int)dwSize);

                ret = IpHlpApi.GetIpNetTable(buffer, ref dwSize, false);
                if (ret != Win32Error.ERROR_SUCCESS)
                {
                    log.Log(LogLevel.Error, "Unabled to get IpNetTable: {0}", (uint)ret);
                    return;
                }
                int numEntries = Marshal.ReadInt32(buffer);
                IntPtr p = new IntPtr(buffer.ToInt64() + Marshal.SizeOf(typeof(int)));
                for (int index = 0; index < numEntries; ++index)
                {
                    var row = (MIB_IPNETROW)Marshal.PtrToStructure(new IntPtr(p.ToInt64() + (index * Marshal.SizeOf(typeof(MIB_IPNETROW)))), typeof(MIB_IPNETROW));

                    if (switchAddress.Equals(new PhysicalAddress(row.bPhysAddr.Take(6).ToArray())) && row.dwType == MIB_IPNET_TYPE.MIB_IPNET_TYPE_DYNAMIC)
                    {
                        ret = IpHlpApi.DeleteIpNetEntry(ref row);
                        if (ret != Win32Error.ERROR_SUCCESS)
                        {
                            log.Log(LogLevel.Error, "Unable to delete arp entry: {0}", ret);
                        }

                    }
                }

            }
            finally
            {
                Marshal.FreeCoTaskMem(buffer);
            }

        }

        /// <summary>
        /// Completes one receive, passes the datagram on, then re-arms the receive, so datagrams
        /// are processed one at a time on the callback thread.
        /// </summary>
        private void OnPacketArrival(IAsyncResult ar)
        {
            if (disposed)
            {
                return;
            }

            UdpClient c = (UdpClient)ar.AsyncState;

            IPEndPoint ep = new IPEndPoint(IPAddress.Any, 0);
            Byte[] receiveBytes = null;

            try
            {
                receiveBytes = c.EndReceive(ar, ref ep);
            }
            catch (ObjectDisposedException)
            {
                return;
            }
            catch (Exception ex)
            {
                log.Log(LogLevel.Error, ex, "Exception receiving UDP packet from Switch Bridge");
                return;
            }

            // Datagrams whose sender endpoint equals the listener's own local endpoint are not
            // processed.
            if (!ep.Equals(c.Client.LocalEndPoint))
            {
                ProcessUdpPacket(receiveBytes);
            }

            // Re-arming after Close throws ObjectDisposedException, which ends the loop without
            // logging.
            try
            {
                _listener.BeginReceive(OnPacketArrival, _listener);
            }
            catch (ObjectDisposedException) { }
            catch (Exception ex)
            {
                log.Log(LogLevel.Error, ex, "Exception in begin receive UDP packet from Switch Bridge");
            }

        }

        /// <summary>
        /// Parses one reply datagram and drops it if it is for another session, has no pending
        /// task, or has a packet sequence outside 0 to TotalMessagePackets − 1.
        /// </summary>
        private void ProcessUdpPacket(byte[] udpData)
        {
            if (udpData == null)
                return;

            SwitchCommandPacket packet = new SwitchCommandPacket(udpData);
            if (packet.SessionId != sessionId)
            {
                return;
            }

            if (!commandTasks.ContainsKey(packet.MessageSequence))
            {
                return;
            }

            if (packet.TotalMessagePackets == 0 || packet.PacketSequence >= packet.TotalMessagePackets)
            {
                return;
            }


            log.Log(LogLevel.Debug, string.Format("Switch command packet: {0}", packet));




            ConcurrentDictionary<uint, byte[]> collector = null;

            // A one-packet reply completes the task directly, without a collector.
            if (packet.TotalMessagePackets == 1)
            {
                SetCommandTaskResult(packet.MessageSequence, packet.ReturnType, packet.CommandType, packet.PayloadData);
            }
            else
            {
                // Fragments are stored by packet sequence, so a repeated fragment replaces itself
                // instead of adding to the count.
                collector = responseCollectors.GetOrAdd(packet.MessageSequence, new ConcurrentDictionary<uint, byte[]>());
                collector[packet.PacketSequence] = packet.PayloadData;

                // Reassembly starts only when every distinct fragment index has arrived. The
                // timeout removes an incomplete collector.
                if (collector.Count == packet.TotalMessagePackets)
                {
                    responseCollectors.TryRemove(packet.MessageSequence);
                    var ms = new List<byte>();
                    // Joins the fragments in packet-sequence order, 0 first, regardless of the
                    // order they arrived in.
                    for (uint x = 0; x < collector.Count; x++)
                    {
                        byte[] temp;
                        if (collector.TryGetValue(x, out temp))
                        {
                            ms.AddRange(temp);
                        }
                    }
                    byte[] tmp = ms.ToArray();
                    SetCommandTaskResult(packet.MessageSequence, packet.ReturnType, packet.CommandType, tmp);

                }
            }
        }

        /// <summary>
        /// Removes the pending task and completes it. If the timeout already removed it, the reply
        /// is dropped silently.
        /// </summary>
        private void SetCommandTaskResult(uint messageSequence, SwitchReturnType returnType, SwitchCommandType commandType, byte[] result)
        {

            TaskCompletionSource<object> tcs = null;
            if (commandTasks.TryRemove(messageSequence, out tcs) && tcs != null)
            {

                log.Log(LogLevel.Debug, string.Format("Switch command result: [{0}/{1}]: {2} - {3}", sessionId, messageSequence, returnType, returnType == SwitchReturnType.Binary ? result == null ? "0" : result.Length.ToString() : Encoding.UTF8.GetString(result)));

                // A reply whose command type has the 0x80 bit set is a JSON envelope. It is opened
                // with this instance's AES key and the IV carried in the envelope, and a parse or
                // decrypt failure faults the task.
                if (((byte)commandType & 0x80) > 0)
                {
                    var encryptedReply = Encoding.UTF8.GetString(result);
                    Dictionary<string, string> envelope = null;
                    try
                    {
                        envelope = Utils.DeserializeObject<Dictionary<string, string>>(encryptedReply);
                    }
                    catch (Exception e)
                    {
                        log.Log(LogLevel.Error, e, "Exception in json deserialize of encryption envelope");
                        log.Log(LogLevel.Error, encryptedReply);
                        tcs.SetException(new SwitchCommandException("Unable to decode encryption envelope"));
                        return;
                    }
                    if (envelope != null)
                    {
                        try
                        {
                            byte[] iv = Convert.FromBase64String(envelope["iv"]);
                            byte[] encryptedBytes = Convert.FromBase64String(envelope["encryptedMcpMessage"]);
                            var cryptor = new AesCryptoServiceProvider();
                            cryptor.Padding = PaddingMode.PKCS7;
                            cryptor.Mode = CipherMode.CBC;
                            cryptor.KeySize = 256;

                            var decryptor = cryptor.CreateDecryptor(targetAesKey, iv);

                            using (var ms = new MemoryStream())
                            {
                                using (var cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Write))
                                {
                                    cs.Write(encryptedBytes, 0, encryptedBytes.Length);
                                    cs.Close();
                                    result = ms.ToArray();
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            log.Log(LogLevel.Error, e, "Exception in decrypting encryption envelope");
                            tcs.SetException(new SwitchCommandException("Unable to decode encryption envelope"));
                            return;
                        }
                    }
                }

                // The reply type chosen by the switch decides the result: parsed JSON, a UTF-8
                // string, or the raw bytes.
                switch (returnType)
                {
                    // The JSON is read as an Error object. No Status means the raw JSON string is
                    // the result, Status 0 means the Message or null, and any other Status becomes
                    // a SwitchCommandException carrying that code.
                    case SwitchReturnType.Json:
                        string strData = Encoding.UTF8.GetString(result);

                        if (strData == null)
                        {
                            tcs.SetException(new SwitchCommandException("Unable to read the result as json."));
                        }
                        // Text that cannot be deserialized leaves error null and faults the task
                        // below.
                        Error error = null;
                        try
                        {
                            error = Utils.DeserializeObject<Error>(strData);
                        }
                        catch (Exception) { }


                        if (error == null)
                        {
                            tcs.SetException(new SwitchCommandException("Unable to read the result as json."));
                            return;
                        }

                        if (!error.Status.HasValue)
                        {
                            tcs.SetResult(strData);
                            return;
                        }
                        else if (error.Status.Value == 0)
                        {
                            tcs.SetResult(!string.IsNullOrEmpty(error.Message) ? error.Message : null);
                            return;
                        }
                        else
                        {
                            tcs.SetException(new SwitchCommandException(error.Status.Value, !string.IsNullOrEmpty(error.Message) ? error.Message : "Unable to execute switch command."));
                            return;
                        }
                    case SwitchReturnType.Text:
                        tcs.SetResult(Encoding.UTF8.GetString(result));
                        break;
                    case SwitchReturnType.Binary:
                        tcs.SetResult(result);
                        break;
                }

            }
        }

        public static readonly IPAddress LocalSubnetMask = IPAddress.Parse("255.255.255.0");


        /// <summary>
        /// Removes every IPv4 address in 192.0.2.x from every adapter. Each adapter has its own
        /// try, so one failure does not stop cleanup of the others.
        /// </summary>
        private static void CleanUpAddresses()
        {
            foreach (var adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                try
                {
                    var addresses = adapter.GetIPProperties();

                    foreach (var uip in addresses.UnicastAddresses)
                    {
                        if (uip.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            byte[] localBytes = uip.Address.GetAddressBytes();
                            if (localBytes[0] == 192 && localBytes[1] == 0 && localBytes[2] == 2)
                            {
                                var ipv4Properties = addresses.GetIPv4Properties();
                                IN_ADDR ip = new IN_ADDR(localBytes);
                                SOCKADDR_IN sockaddr = new SOCKADDR_IN(ip, 0);
                                MIB_UNICASTIPADDRESS_ROW row = new MIB_UNICASTIPADDRESS_ROW(sockaddr, (uint)ipv4Properties.Index);

                                Win32Error ret = IpHlpApi.DeleteUnicastIpAddressEntry(ref row);
                                if (ret != Win32Error.ERROR_SUCCESS)
                                {
                                    log.Log(LogLevel.Error, "Unabled to delete existing switch bridge address {0} error {1}", uip.Address.ToString(), ret);
                                }
                            }
                        }
                    }


                }
                catch (Exception e)
                {
                    log.Log(LogLevel.Error, "Exception in clean up 192.0.2.xxx addresses", e);
                }
            }


        }

        /// <summary>
        /// Removes every static ARP entry for a 192.0.2.x address. Errors are logged and never
        /// thrown.
        /// </summary>
        private static void CleanUpStaticArpEntries()
        {
            uint dwSize = 0;
            Win32Error ret = IpHlpApi.GetIpNetTable(IntPtr.Zero, ref dwSize, false);

            if ((uint)ret != 122) // Insufficient Buffer
            {
                log.Log(LogLevel.Error, "Unabled to get IpNetTable: {0}", (uint)ret);
                return;
            }

            IntPtr buffer = IntPtr.Zero;

            try
            {
                buffer = Marshal.AllocCoTaskMem((int)dwSize);

                ret = IpHlpApi.GetIpNetTable(buffer, ref dwSize, false);
                if (ret != Win32Error.ERROR_SUCCESS)
                {
                    log.Log(LogLevel.Error, "Unabled to get IpNetTable: {0}", (uint)ret);
                    return;
                }

                int numEntries = Marshal.ReadInt32(buffer);
                IntPtr p = new IntPtr(buffer.ToInt64() + Marshal.SizeOf(typeof(int)));
                for (int index = 0; index < numEntries; ++index)
                {
                    var row = (MIB_IPNETROW)Marshal.PtrToStructure(new IntPtr(p.ToInt64() + (index * Marshal.SizeOf(typeof(MIB_IPNETROW)))), typeof(MIB_IPNETROW));

                    if (((uint)row.dwAddr & 0xFFFFFF) == 0x0200c0 && row.dwType == MIB_IPNET_TYPE.MIB_IPNET_TYPE_STATIC)
                    {
                        ret = IpHlpApi.DeleteIpNetEntry(ref row);
                        if (ret != Win32Error.ERROR_SUCCESS)
                        {
                            log.Log(LogLevel.Error, "Unable to delete arp entry: {0}", ret);
                        }

                    }
                }

            }
            finally
            {
                Marshal.FreeCoTaskMem(buffer);
            }
        }

        /// <summary>
        /// Sets bit 0x2 of the first MAC byte on a copy of the bytes. For example,
        /// 00-11-22-33-44-55 becomes 02-11-22-33-44-55, and an address that already has the bit set
        /// is returned unchanged.
        /// </summary>
        public static PhysicalAddress GetSwitchMac(PhysicalAddress localAddress)
        {
            byte[] switchAddressBytes = localAddress.GetAddressBytes();
            switchAddressBytes[0] |= 0x2;

            return new PhysicalAddress(switchAddressBytes);
        }
    }
}
