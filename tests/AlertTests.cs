using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CloudSinkServer;
using Newtonsoft.Json.Linq;
using Ninject;
using SinkListeners;
using Valrator.Libraries.Core.Services;
using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.CoreFramework.Server;
using Valrator.Libraries.Model;
using Valrator.Libraries.Monitoring;
using Valrator.Libraries.Monitoring.Integration;
using Valrator.Libraries.Monitoring.Services;
using VideoOS.StandIn;
using Xunit;
using static Valrator.Tests.TestSupport;

namespace Valrator.Tests
{
    /// <summary>
    /// The alert service as the program's kernel builds it: alerts from a change between two
    /// readings of the unit, sent to the sink stand-in, and passed to the syslog, SolarWinds (SWIS
    /// stand-in) and Milestone (VideoOS stand-in) integrations. State and configuration files sit
    /// beside the test assembly, hence the "AgentFiles" collection.
    /// </summary>
    [Collection("AgentFiles")]
    public class AlertTests : IDisposable
    {
        /// <summary>
        /// Deleted before and after every test, so a configuration one test saves never reaches the
        /// next; switch-state.json is not listed and stays.
        /// </summary>
        private static readonly string[] Files = { "MonitorAgent.json", "Monitoring.json", "Unit.json", "License.json", "Activation.json", "AlertStates.json", "Syslog.json", "SolarWinds.json", "Milestone.json" };

        private readonly StandInServer _sink;
        private readonly IKernel _kernel;
        private readonly IAlertService _alertService;

        public AlertTests()
        {
            // Clears files a failed earlier run may have left before the kernel reads any of them.
            DeleteAgentFiles(Files);
            var seed = Path.GetTempFileName();
            File.WriteAllText(seed, Seed);
            _sink = StartCloudSink(seed);
            File.WriteAllText(AgentFile("MonitorAgent.json"), new JObject { ["sinkApiUri"] = _sink.SinkUri.ToString() }.ToString());
            _kernel = new StandardKernel(new CoreNinjectModule(), new WebApiNinjectModule(), new MonitoringNinjectModule());
            var appState = _kernel.Get<IAppStateService>();
            // The states follow start-up order; the settings and sink client services are created
            // while the state is ClientsStarting, before the later states are set.
            foreach (var state in new[] { AppState.Starting, AppState.SettingsStarted, AppState.ClientsStarting })
                appState.SetAppState(state);
            _kernel.Get<ISettingsService>();
            _kernel.Get<ISinkApiClientService>();
            foreach (var state in new[] { AppState.ClientsStarted, AppState.ServicesStarting, AppState.ServicesStarted })
                appState.SetAppState(state);
            _alertService = _kernel.Get<IAlertService>();
        }

        public void Dispose()
        {
            _kernel.Dispose();
            _sink.Dispose();
            DeleteAgentFiles(Files);
        }

        [Fact]
        public async Task UnitChanges_YieldAlertsOnce_AndTheAlertsReachTheSink()
        {
            var oldUnit = Unit(DiskStatus.OK, RaidArrayStatus.Normal, PowerSupplyStatus.Ok, EndpointDefenderStatus.Unknown, null);
            // Each of the five fields gets worse from oldUnit to newUnit, giving one alert per
            // field in the asserted order; the license alert is the fifth.
            var newUnit = Unit(DiskStatus.Failed, RaidArrayStatus.Degraded, PowerSupplyStatus.PowerLost, EndpointDefenderStatus.Attention, DateTime.Today.AddDays(10));

            var alerts = await _alertService.CheckAlertsAsync(oldUnit, newUnit);

            Assert.Equal(new[] { AlertType.DiskHealth, AlertType.RaidHealth, AlertType.PowerSupply, AlertType.SnmpDeviceOffline, AlertType.LicenseExpiration }.Select(t => t.AlertTypeId),
                alerts.Select(a => a.AlertTypeId));
            Assert.Equal("Hard disk 2 (WD-123) reported Failed :: Status Message: SMART failure", alerts[0].Message);
            // The date uses the current culture's short date pattern ("d"), as the message is
            // built.
            Assert.Equal("The Valrator Monitor license expires in 10 day(s) on " + DateTime.Today.AddDays(10).ToString("d") + "! Contact Valrator to renew.", alerts[4].Message);

            // The next reading still shows the same faults: nothing new to report.
            Assert.Empty(await _alertService.CheckAlertsAsync(newUnit, newUnit));
            // The power supply comes back and fails again within the trend window: still once.
            var recovered = Unit(DiskStatus.Failed, RaidArrayStatus.Degraded, PowerSupplyStatus.Ok, EndpointDefenderStatus.Attention, DateTime.Today.AddDays(10));
            // recovered differs from newUnit only in the power supply.
            Assert.Empty(await _alertService.CheckAlertsAsync(newUnit, recovered));
            Assert.Empty(await _alertService.CheckAlertsAsync(recovered, newUnit));

            // Sends the five alerts from the first check; the sink stores them in the order sent.
            await _alertService.SendAlertsAsync(alerts);
            var sent = _sink.Store.List("alerts").Cast<JObject>().ToList();
            Assert.Equal(5, sent.Count);
            // The unit key matches the unit in Seed.
            Assert.Equal("4TQ2JK3", (string)sent[0]["unitKey"]);
            Assert.Equal(AlertType.DiskHealth.AlertTypeId, (long)sent[0]["alertTypeId"]);
        }

        [Fact]
        public async Task SwitchEvents_PoeOverloadCameraHealthAndCameraDefense_AlertOnce()
        {
            var state = JObject.Parse(File.ReadAllText(AgentFile("switch-state.json")));
            // Port 2 gets a PoE overload and port 1 a video loss; on port 1 a second discovered
            // MAC with a default password gives the unauthorized-device and default-password
            // alerts.
            state["api"]["mediaWatcher"]["enableMediaWatcher"] = true;
            state["api"]["mediaWatcher"]["monitoringRules"] = JArray.Parse(@"[
  { ""name"": ""PoE Overload"", ""enabled"": true, ""violations"": [ { ""switchPort"": 2, ""startTime"": ""2024-01-02T00:00:00Z"", ""violationNumber"": 1 } ] },
  { ""name"": ""Video Loss"", ""enabled"": true, ""violations"": [ { ""switchPort"": 1, ""startTime"": ""2024-01-02T00:00:00Z"", ""violationNumber"": 2 } ] } ]");
            state["api"]["cameraDefense"]["ports"] = JArray.Parse(@"[ { ""number"": 1, ""macsBound"": [ ""00:40:8c:12:34:56"" ], ""macsDiscovered"": [ ""00:40:8c:12:34:56"", ""00:11:22:33:44:55"" ],
  ""devicesDiscovered"": [ { ""mac"": ""00:11:22:33:44:55"", ""vendor"": ""Acme"", ""passwordStatus"": ""Default"" } ] } ]");
            var file = Path.GetTempFileName();
            File.WriteAllText(file, state.ToString());
            using (var server = new SwitchServer.SwitchStandIn(new Uri(System.Configuration.ConfigurationManager.AppSettings["SwitchUri"]).Port, 0, file))
            {
                server.Start();
                var unit = Unit(DiskStatus.OK, RaidArrayStatus.Normal, PowerSupplyStatus.Ok, EndpointDefenderStatus.Unknown, null);
                unit.Switch = new Switch { SwitchKey = "Switch", ModelName = "SW-8P", SerialNumber = "SW0001", IPAddress = "10.10.0.2", CameraHealthEnabled = true, CameraDefenseEnabled = true };

                // The same unit on both sides: every alert here comes from the switch's state, not
                // from a change in the unit.
                var alerts = await _alertService.CheckAlertsAsync(unit, unit);

                Assert.Equal(new[] { AlertType.PoeOverload, AlertType.VideoLoss, AlertType.WhitelistViolation, AlertType.UnauthorizedDevice, AlertType.DefaultPassword }.Select(t => t.AlertTypeId),
                    alerts.Select(a => a.AlertTypeId));
                Assert.StartsWith("The network device on port 2 of SW-8P, SW0001 with the address of 10.10.0.2 has experienced a PoE overload.", alerts[0].Message);
                Assert.Equal("A whitelist violation has been detected on switch port 1 :: Violation Type: ip - Source: 10.10.0.21 - Destination: 10.10.0.99 - Port: 23 (TCP)", alerts[2].Message);
                // The expected message ends with a space, and Assert.Equal requires it.
                Assert.Equal("An unauthorized MAC address has been detected on switch port 1 :: Expected MAC: 00:40:8c:12:34:56 - Detected MAC: 00:11:22:33:44:55 (Acme) ", alerts[3].Message);

                // The switch still lists the same events: nothing new. A new violation: it alone.
                Assert.Empty(await _alertService.CheckAlertsAsync(unit, unit));
                // Replaces the violation list: the first entry repeats the one already reported,
                // the second is new; protocol 6 shows as TCP, 17 as UDP.
                server.State.Set("cameraDefenseViolations", "admin", JObject.Parse(@"{ ""ipAddressViolations"": [
  { ""time"": ""2024-01-01T00:00:00Z"", ""switchPort"": ""1"", ""violationType"": ""ip"", ""sourceAddress"": ""10.10.0.21"", ""destinationAddress"": ""10.10.0.99"", ""ipProtocol"": 6, ""ipPort"": 23 },
  { ""time"": ""2024-01-03T00:00:00Z"", ""switchPort"": ""1"", ""violationType"": ""ip"", ""sourceAddress"": ""10.10.0.21"", ""destinationAddress"": ""10.10.0.98"", ""ipProtocol"": 17, ""ipPort"": 53 } ] }"));
                Assert.EndsWith("Destination: 10.10.0.98 - Port: 53 (UDP)", Assert.Single(await _alertService.CheckAlertsAsync(unit, unit)).Message);
            }
            File.Delete(file);
        }

        [Fact]
        public async Task Syslog_ConfigurationIsKept_TestMessagesArrive_AndAlertsAreForwardedWithTheirSeverity()
        {
            // Port 0 lets each listener take a free port; the second listener speaks TLS.
            using (var udp = new SyslogListener(0, false))
            using (var tls = new SyslogListener(0, true))
            {
                // Saved to Syslog.json, which Load reads back, so the TLS flags must survive the
                // round trip.
                SyslogConfiguration.Save(new SyslogConfiguration { Enabled = true, ServerUri = "127.0.0.1:" + tls.Port, UseTls = true, IgnoreCertErrors = true });
                var loaded = SyslogConfiguration.Load();
                Assert.True(loaded.UseTls && loaded.IgnoreCertErrors);

                SyslogClient.SendTestSyslogMessage("127.0.0.1:" + udp.Port, false, false);
                Assert.StartsWith("Test syslog message sent from", udp.Next(TimeSpan.FromSeconds(5)).Message);
                SyslogClient.SendTestSyslogMessage("127.0.0.1:" + tls.Port, true, true);
                Assert.Equal(14, tls.Next(TimeSpan.FromSeconds(5)).Facility);
                // The stand-in's certificate is self-signed: without ignoreCertErrors it is refused.
                Assert.ThrowsAny<Exception>(() => SyslogClient.SendTestSyslogMessage("127.0.0.1:" + tls.Port, true, false));

                var alert = Alert(AlertType.PowerSupply, "The 750W power supply in bay 1 reported status PowerLost");
                // The integrations read the saved configuration; the message gains the alert
                // type's name as prefix, and a power supply alert goes out with severity Error.
                await _alertService.HandleIntegrationsAsync(new Unit(), new List<Alert> { alert });

                var received = tls.Next(TimeSpan.FromSeconds(5));
                Assert.Equal("Power Supply: " + alert.Message, received.Message);
                Assert.Equal((int)SyslogNet.Client.Severity.Error, received.Severity);
                Assert.Equal("Enabled", SyslogClient.Status);
            }
        }

        [Fact]
        public async Task SolarWinds_AlertDefinitionsAreImportedThroughSwis_AndAlertsForwardedAsSyslog()
        {
            // The syslog listener takes the fixed port 514, not a free one, because the forwarded
            // messages are expected there on the SWIS host; the test fails if 514 is busy.
            using (var swis = new SwisServer(SwisServer.DefaultPort, "admin", "secret"))
            using (var syslog = new SyslogListener(514, false))
            {
                // The password is stored as Base64 of its UTF-8 bytes: "secret" becomes
                // "c2VjcmV0".
                SolarWindsConfiguration.Save(new SolarWindsConfiguration { Enabled = true, ServerUri = "https://127.0.0.1:17778/", Username = "admin", Password = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("secret")) });
                var alert = Alert(AlertType.DiskHealth, "Hard disk 2 (WD-123) reported Failed");

                await _alertService.HandleIntegrationsAsync(new Unit(), new List<Alert> { alert });

                Assert.Equal("Connected", SolarWindsClient.Status);
                // Every alert type but one gets a definition.
                Assert.Equal(AlertType.AllAlertTypes.Count - 1, swis.AlertConfigurations.Count);
                Assert.Equal("Critical", swis.AlertConfigurations.Single(a => a.Name == "[Valrator] Disk Health").Severity);
                var received = syslog.Next(TimeSpan.FromSeconds(5));
                Assert.Equal("Disk Health: " + alert.Message, received.Message);
                Assert.Equal((int)SyslogNet.Client.Severity.Critical, received.Severity);

                // A second client finds the definitions and imports none again; removing deletes them.
                using (var client = new SolarWindsClient())
                    await client.RemoveConfiguration();
                Assert.Empty(swis.AlertConfigurations);
            }
        }

        [Fact]
        public async Task Milestone_LogsIn_AndAlertsArriveAsEventsOfTheirUserDefinedEvent()
        {
            // VmsServers is static state shared by tests; clearing it keeps servers added
            // elsewhere from answering.
            VmsServers.Clear();
            var server = new VmsServer { Uri = "http://127.0.0.1/", Username = "monitor", Password = "pass", IsBasicUser = true, Name = "VMS" };
            server.AnalyticsEvents.Add(new VideoOS.Platform.ConfigurationItems.AnalyticsEvent { Name = "Valrator Monitor", Id = Guid.NewGuid().ToString(), Path = "AnalyticsEvent[Valrator Monitor]" });
            VmsServers.Add(server);
            MilestoneConfiguration.Save(new MilestoneConfiguration { Enabled = true, ServerUri = "127.0.0.1", Username = "monitor", Password = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("pass")), IsBasicUser = true });
            var alert = Alert(AlertType.RaidHealth, "RAID array Data reported Degraded :: Status Message: disk 2 missing");

            await _alertService.HandleIntegrationsAsync(new Unit(), new List<Alert> { alert });

            Assert.Equal("Connected", MilestoneClient.Status);
            // The server also records other kinds of requests, so only the first Event is checked.
            var received = server.Received.First(r => r.Kind == "Event");
            Assert.Equal("RAID Health", received.Name);
            Assert.StartsWith("RAID array Data reported Degraded", received.Description);
            Assert.Contains(server.UserDefinedEvents, e => e.Name == "RAID Health");
        }

        [Fact]
        public async Task WithoutAValidLicence_OnlyExpirationAlertsReachTheIntegrations()
        {
            var unit = Unit(DiskStatus.Failed, RaidArrayStatus.Normal, PowerSupplyStatus.Ok, EndpointDefenderStatus.Unknown, null);
            unit.EndpointDefenders = new List<EndpointDefender>();
            unit.UnitFields = new UnitFields { WarrantyExpiration = DateTime.Today.AddDays(5) };
            // Rebound before IUnitDataService is resolved below, so it receives the doubles
            // instead of the real services.
            _kernel.Rebind<IDeviceService>().ToConstant(DeviceDouble.Returning(unit));
            _kernel.Rebind<IEndpointDefenderService>().ToConstant(DeviceDouble.Returning<IEndpointDefenderService>(null));
            _kernel.Rebind<ISsdpDiscoveryService>().ToConstant(DeviceDouble.Returning<ISsdpDiscoveryService>(null));
            using (var syslog = new SyslogListener(0, false))
            {
                SyslogConfiguration.Save(new SyslogConfiguration { Enabled = true, ServerUri = "127.0.0.1:" + syslog.Port });
                var unitDataService = _kernel.Get<IUnitDataService>();
                // False because the constructor deleted License.json and Activation.json.
                Assert.False(_kernel.Get<ILicenseService>().Validate());

                await unitDataService.ProcessUnitAsync(System.Threading.CancellationToken.None);

                // Two alerts reach the sink, but syslog receives only the warranty one; the
                // one-second wait for null shows nothing else was forwarded.
                Assert.Equal(2, _sink.Store.List("alerts").Count);
                Assert.StartsWith("Warranty Expiration: The Valrator device warranty expires in 5 day(s)", syslog.Next(TimeSpan.FromSeconds(5)).Message);
                Assert.Null(syslog.Next(TimeSpan.FromSeconds(1)));
            }
        }

        /// <summary>
        /// A service of another part: returns the given unit from GetUnitAsync, empty values
        /// from every other member.
        /// </summary>
        private class DeviceDouble : System.Runtime.Remoting.Proxies.RealProxy
        {
            private readonly Unit _unit;

            private DeviceDouble(Type service, Unit unit) : base(service) { _unit = unit; }

            public static IDeviceService Returning(Unit unit) => Returning<IDeviceService>(unit);

            public static T Returning<T>(Unit unit) => (T)new DeviceDouble(typeof(T), unit).GetTransparentProxy();

            public override System.Runtime.Remoting.Messaging.IMessage Invoke(System.Runtime.Remoting.Messaging.IMessage message)
            {
                var call = (System.Runtime.Remoting.Messaging.IMethodCallMessage)message;
                var returnType = ((System.Reflection.MethodInfo)call.MethodBase).ReturnType;
                object result = null;
                if (returnType == typeof(Task<Unit>))
                    result = Task.FromResult(_unit);
                else if (returnType == typeof(Task))
                    result = Task.CompletedTask;
                else if (returnType.IsValueType && returnType != typeof(void))
                    result = Activator.CreateInstance(returnType);
                return new System.Runtime.Remoting.Messaging.ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }

        /// <summary>
        /// StatusMessage is set only for a disk that is not OK, which the disk alert's message
        /// includes.
        /// </summary>
        private static Unit Unit(DiskStatus disk, RaidArrayStatus raid, PowerSupplyStatus powerSupply, EndpointDefenderStatus snmpDevice, DateTime? licenseExpiration)
        {
            return new Unit
            {
                UnitKey = "4TQ2JK3", AccountId = 2, UnitId = 1, ModelName = "PowerEdge R350", SerialNumber = "4TQ2JK3",
                LicenseExpiration = licenseExpiration,
                Disks = new List<Disk> { new Disk { DiskKey = "disk-2", Bay = 2, SerialNumber = "WD-123", Status = disk, StatusMessage = disk == DiskStatus.OK ? null : "SMART failure" } },
                RaidArrays = new List<RaidArray> { new RaidArray { RaidArrayKey = "raid-0", Name = "Data", Status = raid } },
                PowerSupplies = new List<PowerSupply> { new PowerSupply { PowerSupplyKey = "psu-1", Bay = 1, OutputWatts = 750, Status = powerSupply } },
                SnmpDevices = new List<SnmpDevice> { new SnmpDevice { MacAddress = "00:11:22:33:44:55", IPAddress = "127.0.0.2", ModelName = "Camera", Status = snmpDevice } },
            };
        }

        private static Alert Alert(AlertType alertType, string message) =>
            new Alert { AccountId = 2, UnitId = 1, AlertTypeId = alertType.AlertTypeId, Timestamp = DateTime.UtcNow, Message = message, SourceKey = "key" };

        /// <summary>
        /// The account id and unit key match those Unit and Alert use.
        /// </summary>
        private const string Seed = @"{
  ""tokenLifetimeMinutes"": 60,
  ""versions"": { ""cloud"": { ""version"": ""1.0.0"" }, ""sink"": { ""version"": ""1.0.0"" } },
  ""accounts"": [ { ""accountId"": 2, ""name"": ""Demo Site"", ""type"": 2, ""status"": 1 } ],
  ""users"": [],
  ""units"": [ { ""unitId"": 1, ""unitKey"": ""4TQ2JK3"", ""modelName"": ""PowerEdge R350"", ""name"": ""Test unit"", ""accountId"": 2 } ],
  ""agentSettings"": { ""cloudUri"": ""http://127.0.0.1/"" }
}";
    }
}
