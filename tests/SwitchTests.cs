using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using PacketDotNet;
using PacketDotNet.Lldp;
using SwitchServer;
using Valrator.Libraries.Model;
using Valrator.Libraries.Switch.Bridge;
using Valrator.Libraries.Switch.Lldp;
using Valrator.Libraries.Switch.Model;
using Valrator.Libraries.Switch.SwitchApi;
using Xunit;
using SwitchPort = Valrator.Libraries.Switch.Model.Port;

namespace Valrator.Tests
{
    /// <summary>The switch stand-in (stubs/SwitchServer) on free loopback ports, over a copy of its seed state.</summary>
    public sealed class SwitchServerFixture : IDisposable
    {
        private readonly string _stateFile = Path.Combine(Path.GetTempPath(), "switch-state-" + Guid.NewGuid().ToString("N") + ".json");

        public SwitchStandIn Server { get; }
        public Uri Uri { get; }

        public SwitchServerFixture()
        {
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "switch-state.json"), _stateFile);
            var port = TestSupport.FreePort();
            Server = new SwitchStandIn(port, 0, _stateFile);
            Server.Start();
            Uri = new Uri(string.Format("http://127.0.0.1:{0}/", port));
        }

        public void Dispose()
        {
            Server.Dispose();
            File.Delete(_stateFile);
        }
    }

    /// <summary>Valrator.Libraries.Switch: the HTTP API clients, the bridge framing, LLDP parsing.</summary>
    public class SwitchTests : IClassFixture<SwitchServerFixture>
    {
        private readonly SwitchServerFixture _fixture;

        public SwitchTests(SwitchServerFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// A non-success status throws here, before decoding. A failed call then fails the test on
        /// its status rather than on a deserialization error.
        /// </summary>
        private static async Task<T> Read<T>(Task<HttpResponseMessage> call)
        {
            var response = await call;
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsAsync<T>();
        }

        /// <summary>
        /// For calls whose body is not used; only the status is checked.
        /// </summary>
        private static async Task Ok(Task<HttpResponseMessage> call)
        {
            (await call).EnsureSuccessStatusCode();
        }

        [Fact]
        public async Task SwitchApiClients_ReadTheSwitchState()
        {
            var uri = _fixture.Uri;
            using (var overview = new OverviewApiClient(uri, "admin", "admin"))
            {
                var result = await Read<Overview>(overview.GetOverviewAsync());
                Assert.Equal(2, result.Ports.Count);
                Assert.Equal(OperatingMode.StandAlone, result.System.OperatingMode);
            }
            using (var network = new NetworkApiClient(uri, "admin", "admin"))
                Assert.Equal("10.10.0.1", (await Read<Network>(network.GetNetworkAsync())).Configuration.Gateway);
            using (var poe = new PoECableApiClient(uri, "admin", "admin"))
                Assert.Equal("Open", (await Read<PoECable>(poe.GetPoECableAsync())).Ports[1].ReceiveCableStatus);
            using (var macTable = new MacTableApiClient(uri, "admin", "admin"))
                Assert.Equal("1", (await Read<MacTableContainer>(macTable.GetMacTableAsync())).MacTable.Single().Ports);
            using (var lldp = new LldpNeighborsApiClient(uri, "admin", "admin"))
                Assert.Equal("camera-1", (await Read<LldpNeighborsContainer>(lldp.GetLldpNeighborsAsync())).LldpNeighbors.Single().SysName);
            using (var cameraDefense = new CameraDefenseApiClient(uri, "admin", "admin"))
            {
                Assert.True((await Read<CameraDefense>(cameraDefense.GetCameraDefenseAsync())).EnableCameraCredentialChecks);
                Assert.Equal(23, (await Read<WhitelistViolations>(cameraDefense.GetWhitelistViolationsAsync())).IPAddressViolations.Single().IPPort);
            }
            using (var https = new HttpsApiClient(uri, "admin", "admin"))
                Assert.Equal("CN=switch", (await Read<Https>(https.GetHttpsAsync())).Certificate.Subject);
            using (var acl = new AclApiClient(uri, "admin", "admin"))
                Assert.Equal(1, (await Read<Acl>(acl.GetAclAsync())).Resources.AclStatus);
        }

        [Fact]
        public async Task SwitchApiClients_ChangeTheSwitchState()
        {
            var uri = _fixture.Uri;
            using (var network = new NetworkApiClient(uri, "admin", "admin"))
            {
                await Ok(network.SetConfigurationAsync(new Configuration { Type = "static", IP = "10.10.0.3", Subnet = "255.255.255.0", Gateway = "10.10.0.1" }));
                await Ok(network.SetDhcpAsync(new Dhcp { Enabled = false }));
                var result = await Read<Network>(network.GetNetworkAsync());
                Assert.Equal("10.10.0.3", result.Configuration.IP);
                Assert.False(result.Dhcp.Enabled);
            }
            using (var mediaWatcher = new MediaWatcherApiClient(uri, "admin", "admin"))
            {
                await Ok(mediaWatcher.SetMediaWatcherAsync(new MediaWatcher { EnableMediaWatcher = true }));
                Assert.True((await Read<MediaWatcher>(mediaWatcher.GetMediaWatcherAsync())).EnableMediaWatcher);
            }
            using (var overview = new OverviewApiClient(uri, "admin", "admin"))
            {
                // Number is the 1-based port number. Port 2 is the second entry in Ports, which is
                // Ports[1].
                await Ok(overview.SetPortStatusAsync(new SwitchPort { Number = 2, Enabled = false }));
                Assert.False((await Read<Overview>(overview.GetOverviewAsync())).Ports[1].Enabled);
            }
        }

        [Fact]
        public async Task AdminApiClient_ManagesUsersRegistrationAuditAndRestarts()
        {
            var uri = _fixture.Uri;
            // One second of slack, so entries logged during this test are not cut off by StartTime
            // at the boundary.
            var started = DateTime.UtcNow.AddSeconds(-1);
            using (var admin = new AdminApiClient(uri, "admin", "admin"))
            {
                Assert.True((await Read<Admin>(admin.GetAdminAsync())).System.DefaultPassword);

                await Ok(admin.AddUserAsync(new AddUserDto { Username = "operator", Password = "first" }));
                // The change needs the current password, so "first" must still be valid at this
                // point.
                await Ok(admin.ChangePasswordAsync(new ChangeSwitchPasswordDto { Username = "operator", Password = "first", NewPassword = "second" }));
                using (var asOperator = new AdminApiClient(uri, "operator", "second"))
                    await Ok(asOperator.GetAdminAsync());
                // GetAdminAsync returns the response instead of throwing, so a refused login
                // surfaces as a 401 status.
                using (var wrongPassword = new AdminApiClient(uri, "operator", "first"))
                    Assert.Equal(HttpStatusCode.Unauthorized, (await wrongPassword.GetAdminAsync()).StatusCode);
                await Ok(admin.DeleteUserAsync(new DeleteUserDto { Username = "operator" }));
                Assert.DoesNotContain("operator", (await Read<Admin>(admin.GetAdminAsync())).Security.Users);

                await Ok(admin.RegisterAsync(new RegisterDto { Id = "unit-1", MachineName = "appliance" }));
                Assert.Equal("appliance", (await Read<Admin>(admin.GetAdminAsync())).Register.MachineName);
                await Ok(admin.UnregisterAsync(new RegisterDto { Id = "unit-1" }));
                Assert.Null((await Read<Admin>(admin.GetAdminAsync())).Register);

                await Ok(admin.SetNtpServersAsync(new NtpServersDto { NtpServers = new List<string> { "127.0.0.1" } }));
                Assert.Equal("127.0.0.1", (await Read<Admin>(admin.GetAdminAsync())).Settings.NtpServers.Single());

                await Ok(admin.RebootAsync());
                // Audit entries hold the user, method and path, each on its own line. The password
                // change above must leave no password in the log, so "second" is checked to be
                // absent.
                var audit = await (await admin.GetAuditLogsAsync(new GetAuditLogsDto { StartTime = started })).Content.ReadAsStringAsync();
                Assert.Contains("admin\nPUT\nadmin/reboot\n", audit);
                Assert.DoesNotContain("second", audit);

                // A factory reset replaces the NTP list set above with the default entry.
                await Ok(admin.ResetToFactoryDefaultAsync());
                Assert.Equal(new[] { "pool.ntp.org" }, (await Read<Admin>(admin.GetAdminAsync())).Settings.NtpServers);
            }
        }

        /// <summary>
        /// The bridge client finds the switch by its MAC in the ARP table and talks to UDP port 4, so it
        /// needs a network namespace; its framing is checked here with SwitchCommandPacket, as the client
        /// builds and reads packets, against the stand-in's bridge end on a loopback port.
        /// </summary>
        private SwitchCommandPacket SendBridgeCommand(SwitchCommandType command, string payload)
        {
            // Port 0 lets the OS choose the local port. The answer comes back to this socket.
            using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                // Without a timeout, a missing answer would block the test forever. With it,
                // Receive throws after 5000 ms.
                udp.Client.ReceiveTimeout = 5000;
                // 7 and 1234 are the sequence and session id that the answer must echo back.
                var request = new SwitchCommandPacket(command, 7, 1, 1234);
                byte[] data = Encoding.UTF8.GetBytes(payload);
                // PacketLength must equal the payload byte count. "overview\0" is 9 bytes: 8
                // characters plus the terminator.
                request.PacketLength = (ushort)data.Length;
                request.PayloadData = data;
                udp.Send(request.Bytes, request.Bytes.Length, new IPEndPoint(IPAddress.Loopback, _fixture.Server.BridgePort));
                IPEndPoint from = null;
                return new SwitchCommandPacket(udp.Receive(ref from));
            }
        }

        [Fact]
        public void BridgeCommand_GetsTheOverviewAndReportsAnErrorStatus()
        {
            // Paths are sent NUL-terminated, and the terminator is counted in the length.
            var answer = SendBridgeCommand(SwitchCommandType.GetJson, "overview\0");
            Assert.Equal(1234u, answer.SessionId);
            Assert.Equal(7u, answer.MessageSequence);
            Assert.Equal(SwitchReturnType.Json, answer.ReturnType);
            Assert.Equal("SW0001", JsonConvert.DeserializeObject<Overview>(Encoding.UTF8.GetString(answer.PayloadData)).System.Serial);

            var error = SendBridgeCommand(SwitchCommandType.GetJson, "nothing/here\0");
            // An unknown path still gets an answer, carrying a JSON error body with status 404,
            // instead of no reply.
            Assert.Equal(404, JsonConvert.DeserializeObject<Error>(Encoding.UTF8.GetString(error.PayloadData)).Status);
        }

        /// <summary>Feeds frames to the locator as the pcap capture does.</summary>
        private sealed class FrameCapture : BasePacketCapture
        {
            /// <summary>
            /// No device is opened. Frames come only through Receive, so start and stop just report
            /// success.
            /// </summary>
            public override bool StartCapture() => true;
            public override bool StopCapture() => true;
            public void Receive(Packet frame, PhysicalAddress nic) => OnLldpPacket(new LldpPacketEventArgs(frame.Bytes, nic));
        }

        [Fact]
        public void LldpDeviceLocator_ReadsANeighbourFromAnLldpFrame()
        {
            // The switch MAC and the NIC address differ. This lets the test tell whether the
            // locator reports the chassis id or the receiving interface.
            var switchMac = PhysicalAddress.Parse("26-60-81-AA-BB-01");
            var nic = PhysicalAddress.Parse("24-60-81-AA-BB-01");
            // Compared byte for byte with RsaPublicKey below.
            var key = new byte[] { 0x30, 0x0a, 0x02, 0x03, 0x00, 0xc3, 0x55, 0x02, 0x03, 0x01, 0x00, 0x01 };
            var lldp = new LldpPacket();
            lldp.TlvCollection.Add(new ChassisIdTlv(switchMac));
            lldp.TlvCollection.Add(new PortIdTlv(PortSubType.InterfaceName, Encoding.UTF8.GetBytes("port9")));
            lldp.TlvCollection.Add(new TimeToLiveTlv(120));
            lldp.TlvCollection.Add(new SystemNameTlv("switch"));
            // The test expects this capability to make IsNetworkBridge true.
            lldp.TlvCollection.Add(new SystemCapabilitiesTlv(0x04, 0x04));
            lldp.TlvCollection.Add(new ManagementAddressTlv(new NetworkAddress(IPAddress.Parse("10.10.0.2")), InterfaceNumber.SystemPortNumber, 1, ""));
            // Subtype 0 carries the operating mode as its first byte. Subtype 2 below carries the
            // key.
            lldp.TlvCollection.Add(new OrganizationSpecificTlv(new byte[] { 0x24, 0x60, 0x81 }, 0, new byte[] { (byte)OperatingMode.EndpointDefender, 8, 1 }));
            lldp.TlvCollection.Add(new OrganizationSpecificTlv(new byte[] { 0x24, 0x60, 0x81 }, 2, key));
            lldp.TlvCollection.Add(new EndOfLldpduTlv());
            // PacketDotNet takes the source first and then the destination. The destination is the
            // LLDP nearest-bridge multicast address.
            var frame = new EthernetPacket(switchMac, PhysicalAddress.Parse("01-80-C2-00-00-0E"), EthernetType.Lldp) { PayloadData = lldp.Bytes };

            var capture = new FrameCapture();
            LldpDeviceLocator.DeviceAvailableEventArgs found = null;
            using (var locator = new LldpDeviceLocator(capture))
            {
                locator.DeviceAvailable += (sender, e) => found = e;
                locator.StartListeningForNotifications();
                capture.Receive(frame, nic);
            }

            // If DeviceAvailable was never raised, found is still null. The test then fails here
            // with a NullReferenceException rather than an assertion message.
            var device = found.DiscoveredDevice;
            Assert.Equal(nic, found.IncomingInterfaceAddress);
            Assert.Equal(switchMac, device.MacAddress);
            Assert.Equal("port9", device.PortName);
            Assert.Equal("switch", device.SystemName);
            Assert.True(device.IsNetworkBridge);
            Assert.Equal(IPAddress.Parse("10.10.0.2"), device.ManagementAddress);
            Assert.Equal(OperatingMode.EndpointDefender, device.OperatingMode);
            Assert.Equal(key, device.RsaPublicKey);
        }

        [Fact]
        public void Ssdp_RootDeviceNotifyRaisesTheDevice_ByebyeAndEmbeddedDevicesDoNot()
        {
            // Mono lists no multicast groups on any interface, so the locator opens no socket here: its packet
            // parser is driven directly with the datagrams a listener would receive.
            using (var locator = new Valrator.Libraries.Switch.Ssdp.SsdpDeviceLocator())
            {
                var found = new List<Valrator.Libraries.Switch.Ssdp.SsdpDiscoveredDevice>();
                locator.DeviceAvailable += (s, e) => found.Add(e.DiscoveredDevice);
                // The private parser is reached by reflection. If it is renamed or its parameters
                // change, GetMethod returns null or Invoke throws at run time; nothing fails at
                // compile time.
                var parse = typeof(Valrator.Libraries.Switch.Ssdp.SsdpDeviceLocator).GetMethod("ProcessSsdpPacket", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                var sender = new IPEndPoint(IPAddress.Loopback, 1900);
                // Headers end with CRLF, and a blank line ends the message. max-age=1800 gives a
                // CacheLifetime of 1800 s, which is 30 minutes.
                string Notify(string nts, string usn) => "NOTIFY * HTTP/1.1\r\nHOST: 239.255.255.250:1900\r\nCACHE-CONTROL: max-age=1800\r\n" +
                    "LOCATION: http://127.0.0.1:8080/description.xml\r\nNT: upnp:rootdevice\r\nNTS: " + nts + "\r\nUSN: " + usn + "\r\n\r\n";

                // Only this first datagram should raise the device. The byebye and the service USN
                // that follow must not add to found.
                parse.Invoke(locator, new object[] { Notify("ssdp:alive", "uuid:2f402f80-da50-11e1-9b23-2460810a0b0e::upnp:rootdevice"), sender });
                parse.Invoke(locator, new object[] { Notify("ssdp:byebye", "uuid:2f402f80-da50-11e1-9b23-2460810a0b0e::upnp:rootdevice"), sender });
                parse.Invoke(locator, new object[] { Notify("ssdp:alive", "uuid:2f402f80-da50-11e1-9b23-2460810a0b0e::urn:schemas-upnp-org:service:Layer3Forwarding:1"), sender });

                var device = Assert.Single(found);
                // The UUID is the USN text between "uuid:" and "::".
                Assert.Equal("2f402f80-da50-11e1-9b23-2460810a0b0e", device.Uuid);
                Assert.Equal(new Uri("http://127.0.0.1:8080/description.xml"), device.DescriptionLocation);
                Assert.Equal(TimeSpan.FromMinutes(30), device.CacheLifetime);
                Assert.Equal(IPAddress.Loopback, device.ManagementAddress);
            }
        }
    }
}
