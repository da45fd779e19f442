using Valrator.Libraries.CoreFramework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Valrator.Libraries.Switch.Ssdp
{
    public class SsdpDeviceLocator : IDisposable
    {
        /// <summary>
        /// Raised from inside the receive callback of the socket that got the packet, so handlers
        /// run on that I/O thread rather than the caller's; an exception thrown by a handler is
        /// caught and logged as a packet processing error.
        /// </summary>
        public event EventHandler<DeviceAvailableEventArgs> DeviceAvailable;
        private readonly Logger _logger;
        /// <summary>
        /// Non-null while a delayed refresh is pending; address changes that arrive in that window
        /// are logged but schedule nothing more.
        /// </summary>
        private Task _refreshListenersTask;
        /// <summary>
        /// When set, only the adapter with the same Id gets listeners; null means every qualifying
        /// adapter.
        /// </summary>
        private readonly NetworkInterface _specificInterface;
        /// <summary>
        /// When non-empty, only devices whose NT header value equals this string exactly (ordinal,
        /// case-sensitive) are raised.
        /// </summary>
        public string NotificationFilter;
        public SsdpDeviceLocator(NetworkInterface specificInterface) : this()
        {
            _specificInterface = specificInterface; 
        }
        /// <summary>
        /// Holds one socket per IPv4 address; CreateListeners replaces the whole list and
        /// CloseAllListeners empties it.
        /// </summary>
        private List<Socket> _listeners = new List<Socket>();
        /// <summary>
        /// Constructs a new locator.
        /// </summary>
        public SsdpDeviceLocator()
        {
            _logger = Logger.GetLogger(GetType());
        }

        /// <summary>
        /// Starts listening for responses and announcements.
        /// </summary>
        public void StartListeningForNotifications()
        {
            // Sockets are created before subscribing, so a change event arriving right away
            // rebuilds an existing set.
            CreateListeners();
            NetworkChange.NetworkAddressChanged += AddressChangedCallback;
        }

        /// <summary>
        /// Stops listeners and ignores responses and announcements.
        /// </summary>
        public void StopListeningForNotifications()
        {
            CloseAllListeners();
            NetworkChange.NetworkAddressChanged -= AddressChangedCallback;
        }

        /// <summary>
        /// Sends out a root device discover packet.
        /// </summary>
        /// <remarks>
        /// Responses will come back in the form of DeviceAvailable events.  
        /// </remarks>
        public void SendSearch()
        {
            // MX: 3 asks devices to spread their replies over up to three seconds, and the
            // trailing empty line ends the header block.
            StringBuilder request = new StringBuilder();
            request.Append("M-SEARCH * HTTP/1.1\r\n");
            request.Append("Host: 239.255.255.250:1900\r\n");
            request.Append("MAN: ssdp:discover\r\n");
            request.Append("MX: 3\r\n");
            request.Append("ST: upnp:rootdevice\r\n");
            request.Append("USER-AGENT: valratorSsdp\r\n");
            request.Append("\r\n");

            byte[] buffer = Encoding.UTF8.GetBytes(request.ToString());

            // Copying under the lock lets the sends run without holding it while a refresh may be
            // swapping the list.
            List<Socket> copyListeners = new List<Socket>();

            lock (_listeners)
            {
                copyListeners.AddRange(_listeners);
            }

            foreach (var listener in copyListeners)
            {
                try
                {
                    // Sending from each bound socket makes the search leave through every adapter
                    // address; a failure on one socket is logged and the others are still tried.
                    listener.SendTo(buffer, 0, buffer.Length, SocketFlags.None, new IPEndPoint(IPAddress.Parse("239.255.255.250"), 1900));
                }
                catch (Exception e)
                {
                    _logger.Log(LogLevel.Error, e, "Unable to send Ssdp discover Packet.");
                }
            }
        }

        private void CreateListeners()
        {
            // The new set is built outside the lock and swapped in at the end in one assignment.
            List<Socket> newListeners = new List<Socket>();

            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (_specificInterface != null && _specificInterface.Id != adapter.Id)
                {
                    continue;
                }

                if (adapter.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                {
                    continue;
                }

                if (!adapter.GetIPProperties().MulticastAddresses.Any())
                {
                    continue;
                }

                if (!adapter.SupportsMulticast || adapter.OperationalStatus != OperationalStatus.Up)
                {
                    continue;
                }

                // Adapters without IPv4 properties are skipped, since only IPv4 sockets are
                // created below.
                if (adapter.GetIPProperties().GetIPv4Properties() == null)
                {
                    continue;
                }

                // Each IPv4 address gets its own socket, so an adapter with two IPv4 addresses
                // yields two listeners.
                foreach (var address in adapter.GetIPProperties().UnicastAddresses)
                {
                    if (address.Address.AddressFamily != AddressFamily.InterNetwork)
                    {
                        continue;
                    }

                    try
                    {
                        Socket listener = new Socket(SocketType.Dgram, ProtocolType.Udp);
                        // ReuseAddress is set before Bind so several sockets, and other SSDP
                        // software on the host, can share port 1900.
                        listener.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);
                        listener.Bind(new IPEndPoint(address.Address, 1900));

                        // Joins the group on this specific local address so multicast traffic for
                        // that interface reaches this socket.
                        MulticastOption mcastOption = new MulticastOption(IPAddress.Parse("239.255.255.250"), address.Address);
                        listener.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, mcastOption);

                        // The state object carries the socket and its receive buffer through every
                        // async callback for that socket.
                        SsdpListenState lstate = new SsdpListenState
                        {
                            AdapterDescription = adapter.Description,
                            Listener = listener,
                            Buffer = new byte[1420]
                        };

                        // Placeholder required by the ref parameter; the real sender is read back
                        // in EndReceiveFrom.
                        EndPoint ep = new IPEndPoint(IPAddress.Any, 0);
                        listener.BeginReceiveFrom(lstate.Buffer, 0, lstate.Buffer.Length, SocketFlags.None, ref ep, OnUdpReceive, lstate);

                        // A socket is kept only after bind, group join and the first receive all
                        // succeed; any failure is logged and the loop moves on to the next
                        // address.
                        newListeners.Add(listener);

                        _logger.Log(LogLevel.Debug, "Started Ssdp Listener on adapter: " + adapter.Description);
                    }
                    catch (Exception e)
                    {
                        _logger.Log(LogLevel.Error, e, "Unable to start ssdp listener on adapter: " + adapter.Description);
                    }
                }
            }

            lock (_listeners)
            {
                _listeners = newListeners;
            }
        }

        private void CloseAllListeners()
        {
            List<Socket> copyListeners = new List<Socket>();

            // Copying and clearing under the lock, then closing outside it, keeps socket shutdown
            // from blocking other users of the list.
            lock (_listeners)
            {
                copyListeners.AddRange(_listeners);
                _listeners.Clear();
            }

            foreach (var listener in copyListeners)
            {
                try
                {
                    // Closing a socket with a receive pending completes that receive, and
                    // EndReceiveFrom then throws ObjectDisposedException, which ends that socket's
                    // receive loop.
                    listener.Close();
                }
                catch (Exception e)
                {
                    _logger.Log(LogLevel.Error, e, "Unable to close Ssdp Listener.");
                }
            }
        }

        private sealed class SsdpListenState
        {
            public string AdapterDescription;
            public Socket Listener;
            public byte[] Buffer;
        }

        /// <summary>
        /// Debounces bursts of address changes: the first one schedules a close-and-recreate after
        /// 5 * 1000 ms, picking up new or removed addresses, and clearing the field afterwards lets
        /// the next change schedule again.
        /// </summary>
        private void AddressChangedCallback(object sender, EventArgs e)
        {
            _logger.Log(LogLevel.Info, "System notified network address changed");

            if (_refreshListenersTask != null)
            {
                return;
            }

            _refreshListenersTask = Task.Delay(5 * 1000).ContinueWith((t) =>
            {
                _logger.Log(LogLevel.Info, "Refreshing ssdp listeners");

                CloseAllListeners();
                CreateListeners();
                _refreshListenersTask = null;
            });
        }

        /// <summary>
        /// Completes one receive, passes NOTIFY text to ProcessSsdpPacket and re-arms the same
        /// socket with the same buffer, so each socket has one receive outstanding at a time.
        /// </summary>
        private void OnUdpReceive(IAsyncResult ar)
        {
            SsdpListenState state = (SsdpListenState)ar.AsyncState;

            if (state == null || state.Listener == null)
            {
                return;
            }

            int recievedBytes = 0;

            EndPoint sender = new IPEndPoint(IPAddress.Any, 0);

            try
            {
                recievedBytes = state.Listener.EndReceiveFrom(ar, ref sender);
            }
            catch (ObjectDisposedException)
            {
                return;
            }
            catch (Exception e)
            {
                // Nothing was received, so no packet is read below; the next receive is still armed.
                _logger.Log(LogLevel.Error, e, "Unable to recieve Ssdp Packet.");
            }

            try
            {
                // Only the bytes actually received are decoded as ASCII; packets not starting with
                // NOTIFY are dropped here.
                string rawPacket = Encoding.ASCII.GetString(state.Buffer, 0, recievedBytes);

                if(rawPacket.StartsWith("NOTIFY"))
                {
                    ProcessSsdpPacket(rawPacket, sender);
                }
            }
            catch (Exception e)
            {
                // Parse failures are logged and the socket is still re-armed below, so one bad
                // packet does not stop listening.
                _logger.Log(LogLevel.Error, e, "Error processing Ssdp Packet.");
            }

            try
            {
                sender = new IPEndPoint(IPAddress.Any, 0);
                state.Listener.BeginReceiveFrom(state.Buffer, 0, state.Buffer.Length, SocketFlags.None, ref sender, OnUdpReceive, state);
            }
            catch (ObjectDisposedException)
            {
            }
            catch (Exception e)
            {
                _logger.Log(LogLevel.Error, e, "Unable to resume listening for Ssdp Packet.");
            }
        }

        /// <summary>
        /// Walks the header lines and fills the device, returning without an event for byebye
        /// notices, an empty USN, a USN that is not the root device, or an empty uuid.
        /// </summary>
        private void ProcessSsdpPacket(string rawPacket, EndPoint sender)
        {
            rawPacket = rawPacket.Replace("\r\n", "\n"); // Handle when only \n is the newline.

            var lines = rawPacket.Split('\n');

            // Fewer than two lines means there are no headers after the start line.
            if (lines.Length < 2)
            {
                return;
            }

            if (!lines[0].StartsWith("NOTIFY"))
            {
                return;
            }

            DeviceAvailableEventArgs e = new DeviceAvailableEventArgs();

            e.DiscoveredDevice = new SsdpDiscoveredDevice();
            // The management address is the UDP source of the packet, not anything taken from its
            // headers.
            e.DiscoveredDevice.ManagementAddress = (sender as IPEndPoint).Address;
            e.DiscoveredDevice.DiscoveredAt = DateTimeOffset.UtcNow;
            e.DiscoveredDevice.LastRefresh = DateTime.UtcNow;

            SsdpResponseHeaders headers = new SsdpResponseHeaders();

            for (int i = 1; i < lines.Length; i++)
            {
                var parts = lines[i].Split(new[] { ':' }, 2).Select(p => p.Trim()).ToArray();

                if (parts.Length != 2)
                {
                    continue;
                }

                // Every header is recorded, not only the ones interpreted below.
                headers.Add(parts[0], parts[1].Trim());

                // Header names are matched case-insensitively, but values such as "byebye" are
                // matched case-sensitively.
                if (parts[0].Equals("NTS", StringComparison.CurrentCultureIgnoreCase))
                {
                    if (parts[1].Contains("byebye"))
                    {
                        return;
                    }
                    e.DiscoveredDevice.NotificationSubtype = parts[1];
                }
                else if (parts[0].Equals("NT", StringComparison.CurrentCultureIgnoreCase))
                {
                    e.DiscoveredDevice.NotificationType = parts[1];
                }
                else if (parts[0].Equals("Location", StringComparison.CurrentCultureIgnoreCase))
                {
                    Uri temp;
                    // A relative or malformed Location is ignored and DescriptionLocation stays
                    // unset.
                    if (Uri.TryCreate(parts[1], UriKind.Absolute, out temp))
                    {
                        e.DiscoveredDevice.DescriptionLocation = temp;
                    }
                }
                else if (parts[0].Equals("USN", StringComparison.CurrentCultureIgnoreCase))
                {
                    if(String.IsNullOrWhiteSpace(parts[1]))
                    {
                        return;
                    }
                    e.DiscoveredDevice.Usn = parts[1];

                    if (!e.DiscoveredDevice.Usn.Contains("::upnp:rootdevice"))
                    {
                        //Only take the root, need to parse the device description anyway just to get other sub devices and there own services.
                        return;
                    }

                    // For "uuid:abc::upnp:rootdevice" the text before the first "::" is
                    // "uuid:abc", and removing the prefix below gives the Uuid "abc".
                    var rawUuid = Regex.Split(parts[1], @"::").First();
                    if (String.IsNullOrWhiteSpace(rawUuid))
                    {
                        return;
                    }
                    var uuid = rawUuid.Replace("uuid:", "");
                    if (String.IsNullOrWhiteSpace(uuid))
                    {
                        return;
                    }
                    e.DiscoveredDevice.Uuid = uuid;
                }
                else if (parts[0].Equals("CACHE-CONTROL", StringComparison.CurrentCultureIgnoreCase))
                {
                    // Could throw, but easier just to swallow the exception
                    var subparts = parts[1].Split('=');
                    // "max-age=1800" splits into "max-age" and "1800", giving a 30-minute
                    // lifetime; a non-numeric value throws, and the whole packet is then logged
                    // and dropped by OnUdpReceive.
                    if (subparts.Length == 2 && subparts[0].StartsWith("max-age"))
                    {
                        e.DiscoveredDevice.CacheLifetime = TimeSpan.FromSeconds(Convert.ToInt32(subparts[1]));
                    }
                }
            }

            // The filter is applied only after all headers are read, so it sees the final NT
            // value.
            if(!String.IsNullOrEmpty(NotificationFilter) && !NotificationFilter.Equals(e.DiscoveredDevice.NotificationType))
            {
                return;
            }

            e.DiscoveredDevice.ResponseHeaders = headers;

            // No subscribers is allowed; the null-conditional call then does nothing.
            DeviceAvailable?.Invoke(this, e);
        }

        #region IDisposable Support
        /// <summary>
        /// Guards against running the cleanup twice when Dispose is called repeatedly.
        /// </summary>
        private bool disposedValue = false;

        /// <summary>
        /// Managed cleanup matches StopListeningForNotifications and runs only when called with
        /// disposing set to true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    CloseAllListeners();
                    NetworkChange.NetworkAddressChanged -= AddressChangedCallback;
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
