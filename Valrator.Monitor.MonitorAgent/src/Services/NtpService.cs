/*
 * Answers NTP time queries on UDP port 123 from loopback and private IPv4 addresses, using the
 * local clock. Nothing opens until the shared app state reaches ServicesStarted. Then, on the
 * default scheduler, it binds the socket, requests packet information so each reply can carry the
 * local address the query arrived on, and starts one asynchronous receive. Each completion in
 * OnNtpPacket parses the query, sends a reply and issues the next receive, forming a loop.
 * Disposal shuts down and closes the socket, which ends that loop.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Runtime.InteropServices;
using System.Reactive.Concurrency;
using DynamicData.Binding;
using Microsoft.Extensions.Logging;
using Valrator.Libraries.Core.Services;
using Valrator.Libraries.CoreFramework.Helpers;
using Valrator.Libraries.Monitoring.Services;
using Valrator.Libraries.Core;
using Valrator.Libraries.Model;

namespace Valrator.Monitor.MonitorAgent.Services
{
    public class NtpService : ServiceBase, INtpService
    {
        private readonly IAppStateService _appStateService;
        private UdpClient _server;
        private IAsyncResult _result;
        /// <summary>
        /// Receive buffer shared by every receive. Only one receive is outstanding at a time, so
        /// the callback can read it before the next receive overwrites it.
        /// </summary>
        private byte[] _ntpBuffer;
        /// <summary>
        /// Passed by ref to BeginReceiveMessageFrom; the sender's actual address is taken from
        /// EndReceiveMessageFrom instead.
        /// </summary>
        private EndPoint _remoteEndPoint;

        public NtpService(ILogger<NtpService> logger, IAppStateService appStateService) : base(logger)
        {
            _appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));

            // Take(1) means the socket is opened only once. If the service is disposed before the
            // state is reached, no socket is created. An exception in Do, such as a failed Bind,
            // ends the sequence and is logged by the error handler.
            var appStateServiceSubscription = _appStateService.WhenValueChanged(ss => ss.AppState)
                .Where(appState => appState >= Libraries.Model.AppState.ServicesStarted).Take(1)
                .ObserveOn(Scheduler.Default)
                .Do(_ =>
                {
                    _ntpBuffer = new byte[Marshal.SizeOf(typeof(NtpPacket)) + 32];
                    _remoteEndPoint = new IPEndPoint(IPAddress.Any, 0);
                    _server = new UdpClient();
                    // Turns off exclusive use of the address; this must be set before Bind to take
                    // effect.
                    _server.ExclusiveAddressUse = false;
                    EndPoint localEP = new IPEndPoint(IPAddress.Any, 123);
                    _server.Client.Bind(localEP);
                    if (!_server.Client.IsBound)
                    {
                        Logger.LogError("Unable to locate internal connection to switch.");
                        throw new InvalidOperationException("Unable to locate internal connection to switch.");
                    }
                    // Without this option EndReceiveMessageFrom does not fill in
                    // IPPacketInformation, and the reply's referenceID would have no local
                    // address.
                    _server.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.PacketInformation, true);
                    _result = _server.Client.BeginReceiveMessageFrom(_ntpBuffer, 0, _ntpBuffer.Length, SocketFlags.None, ref _remoteEndPoint, OnNtpPacket, null);
                    Logger.LogInformation("Started {service}.", nameof(NtpService));

                    // Registered after the receive starts, so disposal closes a socket that has a
                    // pending receive, and the callback then finds it gone.
                    RegisterForDispose(
                        Disposable.Create(() =>
                        {
                            _server.Client.Shutdown(SocketShutdown.Both);
                            _server.Client.Close();
                        }),
                        _server
                    );
                })
                .Subscribe(_ => { }, ex => Logger.LogError(ex, "Unable to start {service}.", nameof(NtpService)));

            RegisterForDispose(appStateServiceSubscription);
        }

        private void OnNtpPacket(IAsyncResult ar)
        {
            // A callback after shutdown is ignored. Each receive raises exactly one callback, so
            // only one receive loop runs.
            if (_server?.Client == null || !_server.Client.IsBound)
                return;

            bool connectionClosed = false;

            // Captured before finishing the receive, so the receive timestamp is as close to
            // arrival as the callback allows.
            var receiveTime = DateTime.UtcNow;
            try
            {
                EndPoint clientEP = new IPEndPoint(IPAddress.Any, 0);
                if (_server?.Client == null)
                    throw new ObjectDisposedException(GetType().Name);
                IPPacketInformation ipPacketInfo;
                var flags = SocketFlags.None;
                var receiveByteCount = _server.Client.EndReceiveMessageFrom(ar, ref flags, ref clientEP, out ipPacketInfo);
                // The buffer is pinned only for the copy into the struct and freed at once. The
                // struct is read from the start of the buffer, whatever number of bytes arrived.
                GCHandle pinnedPacket = GCHandle.Alloc(_ntpBuffer, GCHandleType.Pinned);
                NtpPacket packet = (NtpPacket)Marshal.PtrToStructure(pinnedPacket.AddrOfPinnedObject(), typeof(NtpPacket));
                pinnedPacket.Free();

                // Only IPv4 senders whose first header byte equals 27 are answered. Anything else
                // is dropped silently and the loop continues.
                if (clientEP.AddressFamily == AddressFamily.InterNetwork && packet.flags == 27)
                {
                    IPEndPoint ipEndPoint = (IPEndPoint)clientEP;

                    Logger.LogTrace("Received {receiveByteCount}-byte NTP query from {ipEndPoint}.", receiveByteCount, ipEndPoint);

                    var addressBytes = ipEndPoint.Address.GetAddressBytes();
                    if (ipEndPoint.Address.Equals(IPAddress.Parse("127.0.0.1")) || addressBytes[0] == 10 || (addressBytes[0] == 172 && addressBytes[1] >= 16 && addressBytes[1] <= 31) || (addressBytes[0] == 192 && addressBytes[1] == 168))
                    {
                        // The client's transmit time is echoed as the origin timestamp so the
                        // client can pair the reply with its query. The delay and dispersion
                        // values are byte-swapped to network order, and referenceID is the local
                        // address the query arrived on.
                        NtpPacket reply = new NtpPacket
                        {
                            flags = 28,
                            stratum = 3,
                            poll = 3,
                            precision = 234,
                            origin_ts_frac = packet.trans_ts_frac,
                            origin_ts_sec = packet.trans_ts_sec,
                            root_delay = (uint)IPAddress.HostToNetworkOrder((int)0x03D0),
                            root_dispersion = (uint)IPAddress.HostToNetworkOrder((int)0x0721),
                            referenceID = ipPacketInfo.Address.GetAddressBytes()
                        };

                        ConvertToNtp(receiveTime, ref reply.recv_ts_sec, ref reply.recv_ts_frac);

                        // Update timestamp just before sending
                        ConvertToNtp(DateTime.UtcNow, ref reply.trans_ts_sec, ref reply.trans_ts_frac);

                        // The reply is serialized into 48 bytes, the NTP header size, through a
                        // pinned buffer in the same way as the read above.
                        byte[] data = new byte[48];
                        pinnedPacket = GCHandle.Alloc(data, GCHandleType.Pinned);
                        Marshal.StructureToPtr(reply, pinnedPacket.AddrOfPinnedObject(), false);
                        pinnedPacket.Free();

                        Logger.LogTrace("Sending NTP response.");

                        _server.Send(data, data.Length, ipEndPoint);
                    }
                }
            }
            catch (ObjectDisposedException)
            {
                // A disposed socket means shutdown, so the loop stops without issuing another
                // receive.
                connectionClosed = true;
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Unable to process incoming NTP packet.");
            }

            if (connectionClosed)
                return;

            try
            {
                // The next receive is issued even after other errors, so one malformed packet does
                // not stop the server. If this call itself throws, no further callback arrives,
                // and the log is the only trace.
                _result = _server.Client.BeginReceiveMessageFrom(_ntpBuffer, 0, _ntpBuffer.Length, SocketFlags.None, ref _remoteEndPoint, OnNtpPacket, null);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Unable to listen for next incoming NTP packet.");
            }
        }

        /// <summary>
        /// Writes an NTP timestamp as whole seconds since the NTP epoch built below, plus a 32-bit
        /// binary fraction, both in network byte order. The fraction comes from the millisecond
        /// component only. For example, 500 ms gives 500 × 4294967296 / 1000 = 2147483648, which is
        /// half of 2^32.
        /// </summary>
        private void ConvertToNtp(DateTime utcTime, ref uint seconds, ref uint fraction)
        {
            var dt = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            TimeSpan span = utcTime - dt;
            var intpart = (ulong)span.TotalSeconds;
            var decpart = (ulong)(span.Milliseconds * 4294967296L) / 1000;

            seconds = (uint)IPAddress.HostToNetworkOrder((int)intpart);
            fraction = (uint)IPAddress.HostToNetworkOrder((int)decpart);
        }
    }
}
