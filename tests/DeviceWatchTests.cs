using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MproSwitch;
using Newtonsoft.Json.Linq;
using NLog.Config;
using NLog.Targets;
using Ninject;
using PacketDotNet;
using PacketDotNet.Lldp;
using SwitchServer;
using Valrator.Libraries.Core.Services;
using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.Model;
using Valrator.Libraries.Monitoring.MediaHealth;
using Valrator.Libraries.Monitoring.Services;
using Valrator.Libraries.Monitoring.Switch;
using Valrator.Libraries.Snmp;
using Valrator.Libraries.Switch.Lldp;
using Valrator.Libraries.Switch.Ssdp;
using Valrator.Libraries.Switch.SwitchApi;
using Valrator.Libraries.WebApi.MonitorApi;
using Xunit;
using SwitchModel = Valrator.Libraries.Switch.Model;

namespace Valrator.Tests
{
    /// <summary>
    /// The Valrator.Libraries.Monitoring services that watch the switch and the devices around it, against the switch and MPRO console
    /// stand-ins on the ports tests/App.config names, Debian's snmpd and the SMBus register map.
    /// </summary>
    [Collection("AgentFiles")]
    public class DeviceWatchTests : IDisposable
    {
        private const string UnitSerial = "4TQ2JK3";
        private static readonly Logger Log = Logger.GetLogger(typeof(DeviceWatchTests));
        private readonly string _directory = Path.Combine(Path.GetTempPath(), "devicewatch-" + Guid.NewGuid().ToString("N"));
        private readonly List<IDisposable> _disposables = new List<IDisposable>();

        public DeviceWatchTests()
        {
            Directory.CreateDirectory(_directory);
        }

        public void Dispose()
        {
            foreach (var disposable in Enumerable.Reverse(_disposables)) disposable.Dispose();
            Directory.Delete(_directory, true);
        }

        private T Keep<T>(T disposable) where T : IDisposable
        {
            _disposables.Add(disposable);
            return disposable;
        }

        /// <summary>The switch stand-in at the SwitchUri of App.config, over a copy of its state that the change edits.</summary>
        private SwitchStandIn StartSwitch(Action<JObject> change = null)
        {
            var state = JObject.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "switch-state.json")));
            change?.Invoke(state);
            var file = Path.Combine(_directory, "switch-state.json");
            File.WriteAllText(file, state.ToString());
            var server = Keep(new SwitchStandIn(new Uri(System.Configuration.ConfigurationManager.AppSettings["SwitchUri"]).Port, 0, file));
            server.Start();
            return server;
        }

        private ISettingsService Settings(IUnitKeyService unitKey) =>
            Keep(new SettingsService(new StandardKernel(), Log, new AppStateService(), unitKey));

        [Fact]
        public async Task InternalSwitch_StatusAndHostRegistrationThroughTheAppSettingsClient()
        {
            StartSwitch();
            using (var client = new SwitchClient())
            {
                var overview = await client.GetOverviewAsync();
                var network = await client.GetNetworkAsync();
                Assert.Equal("SW0001/SW-8P/10.10.0.2", $"{overview.System.Serial}/{overview.System.Model}/{network.Configuration.IP}");

                await client.RegisterAsync(new RegisterDto { Id = UnitSerial, MachineName = "nvr-1", IPAddress = "10.10.0.5", SerialNumber = UnitSerial });
                Assert.Equal("nvr-1", (await client.GetAdminAsync()).Register.MachineName);
                await client.UnregisterAsync(new RegisterDto { Id = UnitSerial });
                Assert.Null((await client.GetAdminAsync()).Register?.Id);
            }
        }

        [Fact]
        public async Task SwitchAdmin_SetsTheNetwork_RebootsAndResetsToFactoryDefaults()
        {
            StartSwitch();
            using (var client = new SwitchClient())
            {
                var configuration = (await client.GetNetworkAsync()).Configuration;
                configuration.IP = "10.10.0.9";
                await client.SetNetworkAsync(configuration);
                Assert.Equal("10.10.0.9", (await client.GetSwitchIPAddressAsync()).ToString());

                await client.RebootAsync();
                await client.ResetToFactoryDefaultAsync();
                Assert.Equal("10.10.0.2", (await client.GetNetworkAsync()).Configuration.IP);
            }
        }

        [Fact]
        public void MproSwitch_ReadsInfoAndBindings_BindsAndUnbindsMacs()
        {
            var file = Path.Combine(_directory, "mpro-switch-state.json");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "mpro-switch-state.json"), file);
            var port = int.Parse(System.Configuration.ConfigurationManager.AppSettings["MproSwitchPort"].Split(':')[1]);
            var console = Keep(new MproSwitchConsoleStandIn(port, file));
            console.Start();

            using (var mpro = new MPROSwitchInterface())
            {
                var info = mpro.GetSwitchInfo();
                Assert.Equal("RZ008M001024X/R-MPRO8-I7-4T-X/D8EB97B64FC4/150611", $"{info.SerialNumber}/{info.ModelName}/{info.MacAddress}/{info.FirmwareVersion}");
                var first = info.PortInfo.Single(p => p.Number == 1);
                Assert.Equal(4, info.PortCount);
                Assert.Equal("100000000/6.6/60:9A:A4:00:08:03", $"{first.LinkSpeed}/{first.PoEPower}/{first.MacAddress}");

                var bindings = mpro.GetMacBinding();
                Assert.Equal("00254CD925E0", bindings.Single(p => p.Number == 2 && p.MacBindingEnabled).MacAddress);
                Assert.Equal("60:9A:A4:00:08:03", bindings.Single(p => p.Number == 1 && !p.MacBindingEnabled).MacAddress);

                mpro.SetMacBinding(new List<MPROSwitchPortInfo>
                {
                    new MPROSwitchPortInfo(1, true, "60:9A:A4:00:08:03"),
                    new MPROSwitchPortInfo(2, false, null)
                });
                bindings = mpro.GetMacBinding();
                Assert.Equal("1:609AA4000803", string.Join(",", bindings.Where(p => p.MacBindingEnabled).Select(p => $"{p.Number}:{p.MacAddress}")));
            }
            Assert.Contains("onmac 1.96.154.164.0.8.3", console.Commands);
            Assert.Contains("offmac p2", console.Commands);
        }

        [Fact]
        public async Task AuditLog_CollectsTheSwitchEntriesIntoTheAuditLog_AndLaterOnesNextTime()
        {
            var server = StartSwitch(state => state["audit"] = new JArray(
                new JObject { ["timestamp"] = DateTime.UtcNow.AddHours(-1), ["username"] = "admin", ["verb"] = "PUT", ["objectName"] = "network", ["mimeType"] = "application/json", ["parameters"] = "{\"ip\":\"10.10.0.2\"}" }));
            var auditFile = Path.Combine(_directory, "audit-${event-properties:serial}.log");
            var configuration = NLog.LogManager.Configuration ?? new LoggingConfiguration();
            var target = new FileTarget("audit") { FileName = auditFile, Layout = "${message}", LineEnding = LineEndingMode.CRLF, KeepFileOpen = false };
            configuration.AddTarget(target);
            configuration.AddRule(NLog.LogLevel.Trace, NLog.LogLevel.Fatal, target, "Audit");
            NLog.LogManager.Configuration = configuration;
            try
            {
                var unitKey = Double<IUnitKeyService>(new Dictionary<string, object> { ["UnitType"] = UnitType.Server, ["SerialNumber"] = UnitSerial });
                var unit = new Unit { SerialNumber = UnitSerial, Switch = new Libraries.Model.Switch { Firmware = "v1.19.2 build 7", ModelName = "SW-8P", SerialNumber = "SW0001", MacAddress = "266081AABB01" }, EndpointDefenders = new List<EndpointDefender>() };
                var unitData = Double<IUnitDataService>(new Dictionary<string, object> { ["Unit"] = unit });
                var service = Keep(new AuditLogService(Log, unitKey, Settings(unitKey), unitData));

                await service.CollectAuditLogsAsync();
                NLog.LogManager.Flush();
                var log = File.ReadAllText(auditFile.Replace("${event-properties:serial}", "SW0001"));
                Assert.Contains(",admin,PUT,network,application/json\n{\"ip\":\"10.10.0.2\"}", log);

                using (var client = new SwitchClient()) await client.RebootAsync();
                await service.CollectAuditLogsAsync();
                NLog.LogManager.Flush();
                log = File.ReadAllText(auditFile.Replace("${event-properties:serial}", "SW0001"));
                Assert.True(log.Contains("admin/reboot"), log);
                // The collection resumes after the last entry it wrote, so that entry is not written again.
                Assert.Equal(log.IndexOf(",admin,PUT,network,"), log.LastIndexOf(",admin,PUT,network,"));
            }
            finally
            {
                configuration.RemoveTarget("audit");
                NLog.LogManager.Configuration = configuration;
            }
        }

        [Fact]
        public async Task MediaWatcher_PollsAggregatesRecordsGroomsAndSetsMonitoredSwitches()
        {
            var dataHome = Path.Combine(_directory, "data");
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
            StartSwitch(state => state["api"]["mediaWatcher"]["videoStreams"] = JArray.Parse(@"[{ ""ssrc"": ""000000FF"", ""mac"": ""60:9A:A4:00:08:03"", ""rtpPayloadType"": 96,
                ""switchPort"": ""3"", ""destinationMac"": ""00:25:4C:D9:25:E0"", ""destinationIpAddress"": ""10.10.0.5"", ""sourceIpAddress"": ""10.10.0.21"",
                ""CanonicalName"": ""camera-1"", ""vendor"": ""Axis"", ""mediaFormat"": ""H264"", ""transportProtocol"": ""UDP"", ""bitRate"": 4000000, ""sequenceErrorPercentage"": 0.5 }]"));
            var unitKey = Double<IUnitKeyService>(new Dictionary<string, object> { ["UnitType"] = UnitType.Server, ["SerialNumber"] = UnitSerial });
            var unit = new Unit { Switch = new Libraries.Model.Switch { Firmware = "v1.19.2", MacAddress = "266081AABB01" }, EndpointDefenders = new List<EndpointDefender>() };
            var service = Keep(new MediaWatcherService(Log, new AppStateService(), unitKey, Settings(unitKey), Double<IUnitDataService>(new Dictionary<string, object> { ["Unit"] = unit })));
            var mediaHealth = Path.Combine(dataHome, "Valrator\\MediaHealth");
            var oldDay = Directory.CreateDirectory(Path.Combine(mediaHealth, DateTime.UtcNow.AddDays(-3).ToString("yyyyMMdd")));

            await service.GatherAsync(CancellationToken.None);
            await service.GatherAsync(CancellationToken.None);

            var stats = service.GetMonitoredStreamStats(service.GetMonitoredStreamKeys().Single()).Single();
            Assert.Equal("2/4000000/10.10.0.21", $"{stats.SampleCount}/{stats.AverageBitRate}/{stats.SourceIpAddress}");
            Assert.Equal("camera-1", service.GetAggregateMediaWatcher().VideoStreams.Single().CanonicalName);
            var recording = Path.Combine(mediaHealth, DateTime.UtcNow.ToString("yyyyMMdd"), "video", "609AA4000803") + "\\000000FF.xlsx";
            using (var package = new OfficeOpenXml.ExcelPackage(new FileInfo(recording)))
            {
                var sheet = package.Workbook.Worksheets[1];
                Assert.Equal("Timestamp/camera-1/4000000", $"{sheet.GetValue(1, 1)}/{sheet.GetValue(2, 4)}/{sheet.GetValue(3, 2)}");
            }

            // Retention of one day removes the three-day-old folder and keeps today's.
            service.SetAggregateMediaWatcher(new AggregateMediaWatcher { EnableMediaWatcher = true, RetentionDays = 1 });
            Assert.False(oldDay.Exists && Directory.Exists(oldDay.FullName));
            Assert.True(File.Exists(recording));

            var local = service.GetMonitoredSwitches().Single();
            Assert.Equal(PhysicalAddress.Parse("266081AABB01"), local.Mac);
            await service.SetMonitoredSwitches(new[] { new MonitoredSwitch { Mac = local.Mac, EnableMediaWatcher = true } });
            using (var client = new SwitchClient()) Assert.True((await client.GetMediaWatcherAsync()).EnableMediaWatcher);
        }

        [Fact]
        public async Task SnmpDevices_RegisterVerifyPollAndUnregister_AWrongCommunityIsRefused()
        {
            // SnmpDeviceService asks every device at port 161, so the agent answers at 127.0.0.2:161.
            using (var agent = SnmpAgent.Start(_directory))
            {
                var unitKey = Double<IUnitKeyService>(new Dictionary<string, object> { ["UnitType"] = UnitType.Server, ["SerialNumber"] = UnitSerial });
                var oids = new OidReferenceService(Log);
                var lldp = new List<LldpDiscoveredDevice> { new LldpDiscoveredDevice { MacAddress = PhysicalAddress.Parse("2460810A0B0D"), ManagementAddress = IPAddress.Parse("127.0.0.2") } };
                var service = new SnmpDeviceService(Log, unitKey, Settings(unitKey), Double<ILldpDiscoveryService>(new Dictionary<string, object> { ["GetDiscoveredDevices"] = lldp }),
                    Double<ISsdpDiscoveryService>(new Dictionary<string, object> { ["GetCachedDevices"] = new List<SsdpDiscoveredDevice>() }), Double<ISnmpQueryService>(null), oids, Keep(new OuiLookupService(Log)));
                var device = new SnmpRegisterDeviceDto { MacAddress = "2460810A0B0D", IPAddress = "127.0.0.2", SnmpVersion = "2", Credential1 = SnmpAgent.Community, Credential2 = "", Credential3 = "", Register = true };

                await service.VerifySnmpCredentialsAsync(new SnmpVerifyCredentialsDto { MacAddress = device.MacAddress, IPAddress = device.IPAddress, SnmpVersion = "2", Credential1 = SnmpAgent.Community });
                await Assert.ThrowsAnyAsync<Exception>(() => service.VerifySnmpCredentialsAsync(new SnmpVerifyCredentialsDto { MacAddress = device.MacAddress, IPAddress = device.IPAddress, SnmpVersion = "2", Credential1 = "wrong" }));

                await service.RegisterSnmpDeviceAsync(device);
                var registered = service.RegisteredSnmpDevices.Single();
                Assert.Equal($"{SnmpAgent.ModelOid}/sw1/Rack 4", $"{registered.RootOid}/{registered.Name}/{registered.Location}");
                Assert.DoesNotContain(SnmpAgent.Community, File.ReadAllText(TestSupport.AgentFile(SettingsService.SnmpDevicesFile)));

                var polled = (await service.GetSnmpDevicesAsync(null, UnitSerial)).Single();
                Assert.Equal("Test switch/Rack 4/Unknown", $"{polled.Name}/{polled.Location}/{polled.Status}");

                await service.UnregisterSnmpDeviceAsync(device);
                Assert.Empty(service.RegisteredSnmpDevices);
                Assert.True(service.ReloadRequested);

                // A MAC written with separators: registered, and its credentials read back at the next poll.
                device.MacAddress = "24-60-81-0A-0B-0D";
                await service.RegisterSnmpDeviceAsync(device);
                Assert.Equal("Test switch/Unknown", string.Join("/", (await service.GetSnmpDevicesAsync(null, UnitSerial)).Select(d => $"{d.Name}/{d.Status}")));
                await service.UnregisterSnmpDeviceAsync(device);

                // A MAC alone: the address comes from LLDP discovery.
                var macOnly = new SnmpRegisterDeviceDto { MacAddress = "2460810A0B0D", SnmpVersion = "2", Credential1 = SnmpAgent.Community, Credential2 = "", Credential3 = "", Register = true };
                await service.RegisterSnmpDeviceAsync(macOnly);
                Assert.Equal("127.0.0.2/sw1", $"{service.RegisteredSnmpDevices.Single().IPAddress}/{service.RegisteredSnmpDevices.Single().Name}");
                await service.UnregisterSnmpDeviceAsync(macOnly);
            }
        }

        [Fact]
        public async Task Discovery_LldpAndSsdpCachesAreFilledFromTheirLocatorsAndExpire()
        {
            var unitKey = Double<IUnitKeyService>(new Dictionary<string, object> { ["UnitType"] = UnitType.Server });
            // The locators need network interfaces: the services' handlers are fed from a locator over a
            // frame source (LLDP) and with the locator's event (SSDP, whose description comes over HTTP).
            var lldp = Keep(new LldpDiscoveryService(Log, new AppStateService(), unitKey));
            var frames = new FrameSource();
            var locator = Keep(new LldpDeviceLocator(frames));
            locator.DeviceAvailable += Handler<LldpDeviceLocator.DeviceAvailableEventArgs>(lldp, "deviceLocator_DeviceAvailable");
            locator.StartListeningForNotifications();
            var neighbour = new LldpPacket();
            neighbour.TlvCollection.Add(new ChassisIdTlv(PhysicalAddress.Parse("2460810A0B0C")));
            neighbour.TlvCollection.Add(new PortIdTlv(PortSubType.InterfaceName, Encoding.UTF8.GetBytes("port5")));
            neighbour.TlvCollection.Add(new TimeToLiveTlv(120));
            neighbour.TlvCollection.Add(new SystemNameTlv("camera-7"));
            neighbour.TlvCollection.Add(new EndOfLldpduTlv());
            frames.Receive(new EthernetPacket(PhysicalAddress.Parse("2460810A0B0C"), PhysicalAddress.Parse("0180C200000E"), EthernetType.Lldp) { PayloadData = neighbour.Bytes });
            var found = lldp.GetDiscoveredDevices().Single();
            Assert.Equal("camera-7", found.SystemName);
            // On an FA3 the service listens for nothing, and its cache stays empty.
            Assert.Empty(Keep(new LldpDiscoveryService(Log, new AppStateService(), Double<IUnitKeyService>(new Dictionary<string, object> { ["UnitType"] = UnitType.FlexAppliance3 }))).GetDiscoveredDevices());

            var ssdp = Keep(new SsdpDiscoveryService(Log, new AppStateService(), unitKey));
            var listener = Keep(new HttpListener());
            var port = TestSupport.FreePort();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            var answer = Task.Run(() =>
            {
                var context = listener.GetContext();
                var body = Encoding.UTF8.GetBytes(@"<root xmlns=""urn:schemas-upnp-org:device-1-0""><device><friendlyName>Lobby defender</friendlyName><modelNumber>EPD-8</modelNumber>
                    <serialNumber>EPD0042</serialNumber><presentationURL>http://127.0.0.1/</presentationURL><operatingMode>EndpointDefender</operatingMode><version>1.19.2</version>
                    <UDN>uuid:2f402f80-da50-11e1-9b23-2460810a0b0e</UDN></device></root>");
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            });
            var announced = new SsdpDiscoveredDevice { Uuid = "2f402f80-da50-11e1-9b23-2460810a0b0e", DescriptionLocation = new Uri($"http://127.0.0.1:{port}/description.xml"), LastRefresh = DateTime.UtcNow };
            Handler<DeviceAvailableEventArgs>(ssdp, "deviceLocator_DeviceAvailable")(null, new DeviceAvailableEventArgs { DiscoveredDevice = announced });
            await answer;
            Assert.True(SpinWait.SpinUntil(() => ssdp.DiscoveredEndpointDefenders.Any(d => d.Serial == "EPD0042"), 5000));
            Assert.Equal("EPD-8/1.19.2/127.0.0.1", $"{announced.Model}/{announced.FirmwareVersion}/{announced.ManagementAddress}");

            // Five minutes without a refresh expires both.
            found.LastRefresh = announced.LastRefresh = DateTime.UtcNow.AddMinutes(-6);
            Invoke(lldp, "RemoveExpiredDevices");
            Invoke(ssdp, "RemoveExpiredDevices");
            Assert.Empty(lldp.GetDiscoveredDevices());
            Assert.Empty(ssdp.GetCachedDevices());
        }

        [Fact]
        public async Task EndpointDefender_OnceRegistered_TakesANetworkConfiguration()
        {
            // The name the README's endpoint switch run uses, so that run finds the certificate it trusts.
            TestSupport.MakeCertificate(8443, "127.0.0.1");
            var file = Path.Combine(_directory, "endpoint-switch-state.json");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "switch-state.json"), file);
            var device = Keep(new SwitchStandIn(8443, 0, file, "https://127.0.0.3:8443/"));
            device.Start();
            var unitKey = Double<IUnitKeyService>(new Dictionary<string, object> { ["UnitType"] = UnitType.Server, ["SerialNumber"] = UnitSerial });
            var ssdp = Double<ISsdpDiscoveryService>(new Dictionary<string, object> { ["GetCachedDevices"] = new List<SsdpDiscoveredDevice>() });
            var service = new EndpointDefenderService(Log, unitKey, Settings(unitKey), ssdp);
            // The switch's certificate is self-signed, and Mono never calls the switch client's own certificate check.
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
            try
            {
                var registering = DateTime.UtcNow;
                await service.RegisterEndpointDefenderAsync(new RegisterDeviceDto { IPAddress = "127.0.0.3", Username = "admin", Password = "admin", Register = true });
                Assert.InRange(service.RegisteredEndpointDefenders.Single().RegisteredTimestamp, registering, DateTime.UtcNow);
                var configuration = new NetworkConfigurationDto { MacAddress = "26-60-81-AA-BB-01", IPAddress = "10.10.0.9", SubnetMask = "255.255.255.0", Gateway = "10.10.0.1", Dns1 = "10.10.0.1", Dns2 = "" };

                Assert.True(await service.SetNetworkConfigurationAsync(configuration));
                var applied = device.State.Get("network", "admin", null).Json["configuration"];
                Assert.Equal("static/10.10.0.9/255.255.255.0/10.10.0.1", $"{applied["type"]}/{applied["ip"]}/{applied["subnet"]}/{applied["gateway"]}");
                Assert.Equal("10.10.0.9", service.RegisteredEndpointDefenders.Single().IPAddress);
                configuration.MacAddress = "00-11-22-33-44-55";
                Assert.False(await service.SetNetworkConfigurationAsync(configuration));
            }
            finally
            {
                ServicePointManager.ServerCertificateValidationCallback = null;
                TestSupport.DeleteAgentFiles(new[] { SettingsService.EndpointDefendersFile });
            }
        }

        [Fact]
        public async Task EndpointDefenders_PollMarksAnUnreachableOneForAttention_UnregisterDropsIt_CameraDefenseIsNeverNull()
        {
            var unitKey = Double<IUnitKeyService>(new Dictionary<string, object> { ["UnitType"] = UnitType.Server, ["SerialNumber"] = UnitSerial });
            var settings = Settings(unitKey);
            var ssdp = Double<ISsdpDiscoveryService>(new Dictionary<string, object> { ["GetCachedDevices"] = new List<SsdpDiscoveredDevice>() });
            // Nothing answers at 127.0.0.3:8443.
            new EndpointDefenderService(Log, unitKey, settings, ssdp).SetRegisteredEndpointDefenders(new List<RegisteredEndpointDefender>
            {
                new RegisteredEndpointDefender { Name = "Lobby", Model = "EPD-8", Serial = "EPD0042", MacAddress = "2460810A0B0E", IPAddress = "127.0.0.3" }
            });
            var service = new EndpointDefenderService(Log, unitKey, settings, ssdp);
            Assert.Equal("EPD0042", service.RegisteredEndpointDefenders.Single().Serial);

            var polled = (await service.GetEndpointDefendersAsync(null, UnitSerial)).Single();
            Assert.Equal("Lobby/Attention/False", $"{polled.Name}/{polled.Status}/{polled.CameraDefenseStatus.Firewall.Enabled}");
            await Assert.ThrowsAnyAsync<Exception>(() => service.RegisterEndpointDefenderAsync(new RegisterDeviceDto { IPAddress = "127.0.0.3", Username = "admin", Password = "admin", Register = true }));

            await service.UnregisterEndpointDefenderAsync(new RegisterDeviceDto { MacAddress = "24:60:81:0A:0B:0E" });
            Assert.Empty(service.RegisteredEndpointDefenders);
            Assert.True(service.ReloadRequested);
            Assert.False(File.Exists(TestSupport.AgentFile(SettingsService.EndpointDefendersFile)));

            Assert.False(service.GetCameraDefenseStatus(null).DeviceBinding.Enabled);
            var cd = new SwitchModel.CameraDefense { Rules = new SwitchModel.CameraDefenseRules { Whitelist = new SwitchModel.CameraDefenseRule { Enabled = true, HasAlerts = true } } };
            Assert.Equal("True/True/False", $"{service.GetCameraDefenseStatus(cd).Whitelist.Enabled}/{service.GetCameraDefenseStatus(cd).Whitelist.Alerts}/{service.GetCameraDefenseStatus(cd).Firewall.Enabled}");
        }

        [Fact]
        public void SMBus_BackplanePolling_ClearsTheAlarmsOfOccupiedSlotsOnly()
        {
            var devices = Path.Combine(_directory, "smbus");
            Directory.CreateDirectory(devices);
            // Presence bits are 1 for an empty slot: slots 0 and 2 are occupied, and slots 0 and 1 raise alarms.
            File.WriteAllText(Path.Combine(devices, "0xC0.json"), @"{ ""0x38"": ""0A"", ""0x42"": ""03"" }");
            Environment.SetEnvironmentVariable("VALRATOR_SMBUS_DEVICE_DIR", devices);
            try
            {
                var unitKey = Double<IUnitKeyService>(new Dictionary<string, object> { ["UnitType"] = UnitType.Peach });
                using (var service = new SMBusService(Log, unitKey))
                {
                    var alarms = new byte[1];
                    Assert.True(SpinWait.SpinUntil(() =>
                    {
                        service.ReadTelementryRegister(0xc0, 0x42, 1, alarms);
                        return alarms[0] == 0x02;
                    }, 5000));
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("VALRATOR_SMBUS_DEVICE_DIR", null);
            }
        }

        /// <summary>Debian's snmpd at 127.0.0.2:161 with a v2c community and a model the Valrator.Libraries.Snmp MIBs know.</summary>
        private sealed class SnmpAgent : IDisposable
        {
            public const string Community = "valrator";
            public const string ModelOid = "1.3.6.1.4.1.32298.2.2.96";
            private readonly Process _process;

            private SnmpAgent(Process process) { _process = process; }

            public static SnmpAgent Start(string directory)
            {
                Directory.CreateDirectory(Path.Combine(directory, "persist"));
                File.WriteAllLines(Path.Combine(directory, "snmpd.conf"), new[]
                {
                    $"rocommunity {Community}", $"sysobjectid .{ModelOid}", "sysdescr Test switch", "syslocation Rack 4", "sysname sw1", "sysservices 2"
                });
                var start = new ProcessStartInfo("/usr/sbin/snmpd", $"-f -C -c {Path.Combine(directory, "snmpd.conf")} -Lf {Path.Combine(directory, "snmpd.log")} udp:127.0.0.2:161") { UseShellExecute = false };
                start.EnvironmentVariables["SNMP_PERSISTENT_DIR"] = Path.Combine(directory, "persist");
                start.EnvironmentVariables["MIBS"] = "";
                var agent = new SnmpAgent(Process.Start(start));
                var endpoint = new IPEndPoint(IPAddress.Parse("127.0.0.2"), 161);
                for (var attempt = 0; ; attempt++)
                {
                    try
                    {
                        Lextm.SharpSnmpLib.Messaging.Messenger.Get(Lextm.SharpSnmpLib.VersionCode.V2, endpoint, new Lextm.SharpSnmpLib.OctetString(Community),
                            new[] { new Lextm.SharpSnmpLib.Variable(new Lextm.SharpSnmpLib.ObjectIdentifier("1.3.6.1.2.1.1.2.0")) }, 200);
                        return agent;
                    }
                    catch (Lextm.SharpSnmpLib.Messaging.TimeoutException) when (attempt < 50 && !agent._process.HasExited)
                    {
                    }
                }
            }

            public void Dispose()
            {
                if (!_process.HasExited) _process.Kill();
                _process.WaitForExit();
                _process.Dispose();
            }
        }

        private sealed class FrameSource : BasePacketCapture
        {
            public override bool StartCapture() => true;
            public override bool StopCapture() => true;
            public void Receive(Packet frame) => OnLldpPacket(new LldpPacketEventArgs(frame.Bytes, PhysicalAddress.Parse("020000000001")));
        }

        private static EventHandler<TArgs> Handler<TArgs>(object service, string name) =>
            (EventHandler<TArgs>)Delegate.CreateDelegate(typeof(EventHandler<TArgs>), service, service.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance));

        private static void Invoke(object service, string name) =>
            service.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, null);

        /// <summary>A service of another part: its properties and methods answer the values given by name, others an empty value.</summary>
        private static T Double<T>(IDictionary<string, object> values) => (T)new ServiceDouble(typeof(T), values ?? new Dictionary<string, object>()).GetTransparentProxy();

        private sealed class ServiceDouble : RealProxy
        {
            private readonly IDictionary<string, object> _values;

            public ServiceDouble(Type service, IDictionary<string, object> values) : base(service) { _values = values; }

            public override IMessage Invoke(IMessage message)
            {
                var call = (IMethodCallMessage)message;
                var returnType = ((MethodInfo)call.MethodBase).ReturnType;
                var name = call.MethodName.StartsWith("get_") ? call.MethodName.Substring(4) : call.MethodName;
                object result = null;
                if (_values.TryGetValue(name, out var value)) result = value;
                else if (returnType == typeof(Task)) result = Task.CompletedTask;
                else if (returnType.IsValueType && returnType != typeof(void)) result = Activator.CreateInstance(returnType);
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }
    }
}
