using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CloudSinkServer;
using MproSwitch;
using Microsoft.Owin.Hosting;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Ninject;
using NLog.Config;
using NLog.Targets;
using SwitchServer;
using Valrator.Libraries.Core.Services;
using Valrator.Libraries.Core.Settings;
using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.CoreFramework.Server;
using Valrator.Libraries.Model;
using Valrator.Libraries.Monitoring;
using Valrator.Libraries.Monitoring.Integration;
using Valrator.Libraries.Monitoring.Services;
using Valrator.Libraries.Monitoring.Switch;
using Valrator.Libraries.WebApi.MonitorApi;
using Valrator.Monitor.MonitorApi;
using Xunit;
using static Valrator.Tests.TestSupport;

namespace Valrator.Tests
{
    /// <summary>
    /// The Monitor API (Valrator.Monitor.MonitorApi) started as the agent starts it (WebApp.Start with the kernel of the program's modules and the
    /// reload callback in the builder properties) on a free loopback port, with AppState Running, the cloud/sink, switch
    /// and MPRO console stand-ins, NLog file targets (CRLF) in a temporary folder and the agent's files beside the tests
    /// (hence the "AgentFiles" collection).
    /// </summary>
    public sealed class MonitorApiFixture : IDisposable
    {
        private static readonly string[] ProgramFiles =
        {
            "MonitorAgent.json", "Monitoring.json", "Unit.json", "License.json", "EndpointDefenders.json", "SnmpDevices.json",
            "Activation.json", "MediaWatcherMonitor.json", "Milestone.json", "SolarWinds.json", "Syslog.json", "Account.json", "UnitFields.json"
        };

        private readonly IDisposable _host;
        private readonly SwitchStandIn _switch;
        private readonly List<string> _filesToRemove;
        private int _reloads;

        public StandInServer Cloud { get; }
        public MproSwitchConsoleStandIn Console { get; }
        public IKernel Kernel { get; }
        public Uri ApiUri { get; }
        public string LogFolder { get; }
        public int Reloads => Volatile.Read(ref _reloads);

        public MonitorApiFixture()
        {
            var baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            _filesToRemove = ProgramFiles.Where(f => !File.Exists(Path.Combine(baseDirectory, f))).ToList();
            LogFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "monitorapi-" + Guid.NewGuid().ToString("N"))).FullName;

            ConfigureNLog();

            Cloud = StartCloudSink();
            // The switch and MPRO console stand-ins listen where tests/App.config points the agent.
            var switchState = Path.Combine(LogFolder, "switch-state.json");
            File.Copy(Path.Combine(baseDirectory, "switch-state.json"), switchState);
            _switch = new SwitchStandIn(new Uri(ConfigurationManager.AppSettings["SwitchUri"]).Port, 0, switchState);
            _switch.Start();
            var consoleState = Path.Combine(LogFolder, "mpro-switch-state.json");
            File.Copy(Path.Combine(baseDirectory, "mpro-switch-state.json"), consoleState);
            Console = new MproSwitchConsoleStandIn(int.Parse(ConfigurationManager.AppSettings["MproSwitchPort"].Split(':')[1]), consoleState);
            Console.Start();

            var settings = new MonitorAgentSettings(MonitorAgentSettings.Default) { CloudUri = Cloud.CloudUri, CloudApiUri = Cloud.CloudUri, SinkApiUri = Cloud.SinkUri };
            File.WriteAllText(Path.Combine(baseDirectory, "MonitorAgent.json"), JsonConvert.SerializeObject(settings));
            File.WriteAllText(Path.Combine(baseDirectory, "Unit.json"), JsonConvert.SerializeObject(new Unit
            {
                UnitId = 7, UnitKey = "VS-0700", Name = "Recorder 7", Manufacturer = "Valrator", ModelName = "APS7", SerialNumber = "VS-0700",
                Type = UnitType.APS7, MachineName = "recorder-7", OperatingSystem = "Windows 10", TimeZone = "UTC", Bios = "1.0",
                Memory = new Memory { MemoryKey = "memory", Name = "DDR4", Capacity = 16, Quantity = 2 },
                PowerSupplies = new List<PowerSupply>(),
                Volumes = new List<Volume>(),
                Disks = new List<Disk> { new Disk { DiskKey = "disk-5", Name = "Bay 2", Bay = 2, ModelName = "HDD", SerialNumber = "D5", Firmware = "1", ScsiTargetId = 5 } },
                EndpointDefenders = new List<EndpointDefender>(),
                SnmpDevices = new List<SnmpDevice>(),
            }));

            Kernel = new StandardKernel(new CoreNinjectModule(), new WebApiNinjectModule(), new MonitoringNinjectModule());
            // SSDP and LLDP discovery listen on, and multicast to, the machine's real adapters once the app state reaches
            // Connected: a test sends nothing off this machine, so discovery gets an app state of its own that stays at
            // Unknown, and its lists stay empty.
            var discoveryState = new AppStateService();
            Kernel.Rebind<ISsdpDiscoveryService>().ToMethod(c => new SsdpDiscoveryService(Logger.GetLogger(typeof(SsdpDiscoveryService)), discoveryState, c.Kernel.Get<IUnitKeyService>())).InSingletonScope();
            Kernel.Rebind<ILldpDiscoveryService>().ToMethod(c => new LldpDiscoveryService(Logger.GetLogger(typeof(LldpDiscoveryService)), discoveryState, c.Kernel.Get<IUnitKeyService>())).InSingletonScope();

            ApiUri = new Uri("http://127.0.0.1:" + FreePort() + "/");
            _host = WebApp.Start(ApiUri.ToString(), builder =>
            {
                builder.Properties["kernel"] = Kernel;
                builder.Properties["reload"] = new Action(() => Interlocked.Increment(ref _reloads));
                new Startup().Configuration(builder);
            });
            Kernel.Get<IAppStateService>().SetAppState(AppState.Running);
        }

        /// <summary>A client signed in with Basic credentials (any user and password; Mono checks none).</summary>
        public HttpClient Client(bool signedIn = true)
        {
            var client = new HttpClient { BaseAddress = ApiUri };
            if (signedIn)
                SignIn(client);
            return client;
        }

        public static void SignIn(HttpClient client) =>
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.ASCII.GetBytes("installer:any-password")));

        public JToken SwitchNetwork() => _switch.State.Get("network", "admin", null).Json;

        public void ConfigureNLog()
        {
            var config = new LoggingConfiguration();
            foreach (var name in new[] { "Alert", "Milestone", "MonitorCloud", "SolarWinds", "Syslog", "audit" })
            {
                var target = new FileTarget(name)
                {
                    FileName = Path.Combine(LogFolder, name + ".log"),
                    Layout = "${date:format=yyyy-MM-dd HH\\:mm\\:ss},${message}",
                    LineEnding = LineEndingMode.CRLF,
                    KeepFileOpen = false,
                };
                config.AddTarget(target);
                config.AddRule(NLog.LogLevel.Info, NLog.LogLevel.Fatal, target, name);
            }
            NLog.LogManager.Configuration = config;
        }

        public void Dispose()
        {
            _host.Dispose();
            Kernel.Dispose();
            _switch.Dispose();
            Console.Dispose();
            Cloud.Dispose();
            NLog.LogManager.Configuration = null;
            DeleteAgentFiles(_filesToRemove);
            try { Directory.Delete(LogFolder, true); } catch (IOException) { }
        }
    }

    /// <summary>Every controller of the Monitor API through the running OWIN pipeline.</summary>
    [Collection("AgentFiles")]
    public class MonitorApiTests : IClassFixture<MonitorApiFixture>
    {
        private readonly MonitorApiFixture _api;

        public MonitorApiTests(MonitorApiFixture fixture)
        {
            _api = fixture;
        }

        private static async Task<JToken> Json(HttpResponseMessage response, HttpStatusCode expected = HttpStatusCode.OK)
        {
            var text = await response.Content.ReadAsStringAsync();
            Assert.True(expected == response.StatusCode, $"{response.RequestMessage.Method} {response.RequestMessage.RequestUri}: {(int)response.StatusCode} {text}");
            return string.IsNullOrEmpty(text) ? null : JToken.Parse(text);
        }

        private static string Value(JToken token, string name) => (string)((JObject)token).GetValue(name, StringComparison.OrdinalIgnoreCase);

        private static StringContent Body(object value) => new StringContent(JsonConvert.SerializeObject(value), Encoding.UTF8, "application/json");

        private async Task WaitForReloads(int count)
        {
            for (var i = 0; i < 50 && _api.Reloads < count; i++)
                await Task.Delay(100);
            Assert.True(_api.Reloads >= count, "reload was not called");
        }

        [Fact]
        public async Task Dashboard_IsServedWithItsContentType_AndAuthorizeRefusesAnonymousCalls()
        {
            using (var anonymous = _api.Client(signedIn: false))
            {
                var page = await anonymous.GetAsync("");
                Assert.Equal(HttpStatusCode.OK, page.StatusCode);
                Assert.Equal("text/html", page.Content.Headers.ContentType.MediaType);
                Assert.Contains("max-age=0", page.Headers.CacheControl.ToString());
                Assert.Contains("Monitor Agent", await page.Content.ReadAsStringAsync());
                Assert.Equal(HttpStatusCode.NotFound, (await anonymous.GetAsync("missing.html")).StatusCode);

                Assert.Equal(HttpStatusCode.Unauthorized, (await anonymous.GetAsync("api/unit")).StatusCode);
                Assert.Equal(HttpStatusCode.Unauthorized, (await anonymous.GetAsync("api/alertlogs")).StatusCode);
                // The SNMP device routes carry no [Authorize].
                Assert.Equal(0, ((JArray)await Json(await anonymous.GetAsync("api/snmpDevice/registered"))).Count);
            }
        }

        [Fact]
        public async Task CorsPreflight_IsAnsweredForListedOriginsOnly_WithCredentials()
        {
            using (var anonymous = _api.Client(signedIn: false))
            {
                var preflight = new HttpRequestMessage(HttpMethod.Options, "api/unit");
                preflight.Headers.Add("Origin", "http://localhost:4200");
                preflight.Headers.Add("Access-Control-Request-Method", "PUT");
                preflight.Headers.Add("Access-Control-Request-Headers", "content-type");
                var answer = await anonymous.SendAsync(preflight);
                Assert.Equal(HttpStatusCode.OK, answer.StatusCode);
                Assert.Equal("http://localhost:4200", answer.Headers.GetValues("Access-Control-Allow-Origin").Single());
                Assert.Equal("true", answer.Headers.GetValues("Access-Control-Allow-Credentials").Single());
                Assert.Equal("PUT", answer.Headers.GetValues("Access-Control-Allow-Methods").Single());

                var foreign = new HttpRequestMessage(HttpMethod.Options, "api/unit");
                foreign.Headers.Add("Origin", "http://elsewhere.test");
                foreign.Headers.Add("Access-Control-Request-Method", "GET");
                Assert.False((await anonymous.SendAsync(foreign)).Headers.Contains("Access-Control-Allow-Origin"));
            }
        }

        [Fact]
        public async Task AgentSettingsAndSettings_AreReadAndTheProxyIsCheckedAndSaved()
        {
            using (var client = _api.Client())
            {
                var agent = await Json(await client.GetAsync("api/agentsettings"));
                var current = _api.Kernel.Get<ISettingsService>().AgentSettings;
                Assert.Equal(current.SinkApiUri.ToString(), Value(agent, "sinkApiUri"));
                // Not a preset: the cloud URI without "https://" and the trailing slash.
                Assert.Equal(current.CloudUri.AbsoluteUri.Replace("https://", "").TrimEnd('/'), Value(agent, "registrationTargetUri"));

                Assert.Equal(HttpStatusCode.BadRequest, (await client.PutAsync("api/settings", Body(null))).StatusCode);
                var badProxy = await client.PutAsync("api/settings", Body(new { proxy = "no proxy here" }));
                Assert.Equal(HttpStatusCode.BadRequest, badProxy.StatusCode);
                Assert.Contains("Proxy value is invalid", await badProxy.Content.ReadAsStringAsync());

                var reloads = _api.Reloads;
                Assert.Equal(HttpStatusCode.NoContent, (await client.PutAsync("api/settings", Body(new { proxy = " http://127.0.0.1:3128/ " }))).StatusCode);
                Assert.Equal("http://127.0.0.1:3128/", Value(await Json(await client.GetAsync("api/settings")), "proxy"));
                Assert.Contains("3128", File.ReadAllText(AgentFile(SettingsService.MonitoringFile)));
                await WaitForReloads(reloads + 1);
                Assert.Equal(HttpStatusCode.NoContent, (await client.PutAsync("api/settings", Body(new { proxy = "" }))).StatusCode);
                // The second change to the same settings is saved too.
                Assert.DoesNotContain("3128", File.Exists(AgentFile(SettingsService.MonitoringFile)) ? File.ReadAllText(AgentFile(SettingsService.MonitoringFile)) : "");
            }
        }

        [Fact]
        public async Task AlertLogs_AreParsedFromTheCrlfFile_AndDownloadedAsAlertLog()
        {
            _api.ConfigureNLog();
            var alert = Logger.GetLogger("Alert");
            alert.Log(LogLevel.Warning, "DiskHealth,Disk 2 failed");
            alert.Log(LogLevel.Info, "PoeOverload,Switch port 3,Power limit reached, port shut off");
            using (var client = _api.Client())
            {
                var logs = (JArray)((JObject)await Json(await client.GetAsync("api/alertlogs"))).GetValue("logs", StringComparison.OrdinalIgnoreCase);
                Assert.Equal(new[] { "Disk 2 failed", "Power limit reached, port shut off" }, logs.Skip(logs.Count - 2).Select(l => Value(l, "description")));
                Assert.Equal("Switch port 3", Value(logs.Last(), "eventSource"));

                var file = await client.GetAsync("api/alertlogs/download");
                Assert.Equal("Alert.log", file.Content.Headers.ContentDisposition.FileName.Trim('"'));
                Assert.Equal("text/plain", file.Content.Headers.ContentType.MediaType);
                Assert.Contains("DiskHealth,Disk 2 failed\r\n", await file.Content.ReadAsStringAsync());
            }
        }

        [Fact]
        public async Task EndpointDefenders_ListRegisterAndAnswerTheirErrorCodes()
        {
            using (var client = _api.Client())
            {
                Assert.Empty((JArray)await Json(await client.GetAsync("api/endpointDefender/registered")));
                Assert.Empty((JArray)await Json(await client.GetAsync("api/endpointDefender/discovered")));
                Assert.Equal(1, (int)(await Json(await client.PostAsync("api/endpointDefender/register", Body(new { mac = "", ip = "", register = true }))))["code"]);
                var network = await Json(await client.PutAsync("api/endpointDefender/networkConfig", Body(new { mac = "00-11-22-33-44-55", ip = "10.10.0.9", subnetMask = "255.255.255.0", gateway = "10.10.0.1", dns1 = "10.10.0.1", dns2 = "" })));
                Assert.Equal(2, (int)network["code"]);
                var unknown = await Json(await client.PutAsync("api/endpointDefender/verifyCredentials", Body(new { mac = "00-11-22-33-44-55", ip = "", username = "admin", password = "admin" })));
                Assert.Equal(3, (int)unknown["code"]);
                var change = await Json(await client.PutAsync("api/endpointDefender/changePassword", Body(new { mac = "00-11-22-33-44-55", ip = "", username = "admin", oldPassword = "admin", newPassword = "n3w" })));
                Assert.Equal(2, (int)change["code"]);
            }
        }

        [Fact]
        public async Task SnmpDevices_ListAndAnswerTheirErrorCodes()
        {
            using (var client = _api.Client())
            {
                Assert.Empty((JArray)await Json(await client.GetAsync("api/snmpDevice/discovered")));
                Assert.Equal(1, (int)(await Json(await client.PostAsync("api/snmpDevice/register", Body(new { mac = "", ip = "", register = true }))))["code"]);
                var unknown = await Json(await client.PutAsync("api/snmpDevice/verifyCredentials", Body(new { mac = "00-11-22-33-44-55", ip = "" })));
                Assert.Equal(3, (int)unknown["code"]);
            }
        }

        [Fact]
        public async Task License_IsAbsent_AndAnUploadedFileThatIsNotValidIsRefused()
        {
            using (var client = _api.Client())
            {
                Assert.Equal(HttpStatusCode.NoContent, (await client.GetAsync("api/license")).StatusCode);
                Assert.Equal(HttpStatusCode.InternalServerError, (await client.PutAsync("api/license", Body("not a file"))).StatusCode);

                var upload = new MultipartFormDataContent();
                var file = new ByteArrayContent(Encoding.UTF8.GetBytes("{\"license\":{\"serialNumber\":\"VS-0700\"}}"));
                upload.Add(file, "\"license\"", "\"unit.lic\"");
                // A .lic file that is no licence: refused, and the unit stays unlicensed.
                var refused = await client.PutAsync("api/license", upload);
                Assert.Equal(HttpStatusCode.InternalServerError, refused.StatusCode);
                Assert.Contains("Unable to set the license.", await refused.Content.ReadAsStringAsync());
                Assert.Equal(HttpStatusCode.NoContent, (await client.GetAsync("api/license")).StatusCode);
                Assert.Equal(HttpStatusCode.NoContent, (await client.DeleteAsync("api/license")).StatusCode);
            }
        }

        [Fact]
        public async Task Integrations_AreReadAndRefuseChangesWithoutLicenceOrSubscription()
        {
            using (var client = _api.Client())
            {
                foreach (var name in new[] { "milestone", "solarwinds", "syslog" })
                {
                    var read = await Json(await client.GetAsync("api/" + name));
                    // The status is the integration client's process-wide one; other tests may have connected one.
                    var status = name == "milestone" ? MilestoneClient.Status : name == "solarwinds" ? SolarWindsClient.Status : SyslogClient.Status;
                    Assert.Equal(status ?? "Disabled", Value(read, "status"));
                    Assert.NotNull(((JObject)read).GetValue("logs", StringComparison.OrdinalIgnoreCase));
                    var refused = await client.PutAsync("api/" + name + "/enable/true", null);
                    Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
                    Assert.Contains(name == "milestone" ? "licensed or have a valid cloud subscription" : "Monitor must be licensed", await refused.Content.ReadAsStringAsync());
                    Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync("api/" + name + "/logs")).StatusCode);
                }
                Assert.Equal(HttpStatusCode.BadRequest, (await client.PutAsync("api/syslog/testSyslog", Body(null))).StatusCode);
                Assert.Equal(HttpStatusCode.BadRequest, (await client.PutAsync("api/solarwinds/testSyslog", Body(null))).StatusCode);
                Assert.Equal(HttpStatusCode.BadRequest, (await client.PutAsync("api/syslog", Body(new { enabled = true, serverUri = "http://127.0.0.1/" }))).StatusCode);
            }
        }

        [Fact]
        public async Task MonitorCloud_TogglesReportingAndProxy_AndRegistersTheUnitWithTheCloud()
        {
            using (var client = _api.Client())
            {
                var data = await Json(await client.GetAsync("api/monitorcloud"));
                Assert.NotNull(((JObject)data).GetValue("logs", StringComparison.OrdinalIgnoreCase));

                var reloads = _api.Reloads;
                var reporting = await Json(await client.PutAsync("api/monitorcloud/enable/true", null));
                Assert.True((bool)((JObject)reporting).GetValue("reportingEnabled", StringComparison.OrdinalIgnoreCase));
                Assert.True((bool)((JObject)reporting).GetValue("updatingEnabled", StringComparison.OrdinalIgnoreCase));
                var updates = await Json(await client.PutAsync("api/monitorcloud/updates/false", null));
                Assert.False((bool)((JObject)updates).GetValue("reportingEnabled", StringComparison.OrdinalIgnoreCase));
                await WaitForReloads(reloads + 2);

                Assert.Equal(HttpStatusCode.BadRequest, (await client.PutAsync("api/monitorcloud/proxy", Body("no proxy"))).StatusCode);
                Assert.Equal(HttpStatusCode.OK, (await client.PutAsync("api/monitorcloud/proxy", Body(" "))).StatusCode);
                Assert.Equal("text/plain", (await client.GetAsync("api/monitorcloud/logs")).Content.Headers.ContentType.MediaType);

                Assert.Equal(HttpStatusCode.BadRequest, (await client.PutAsync("api/monitorcloud/register/uri", Body(""))).StatusCode);
                Assert.Equal(HttpStatusCode.BadRequest, (await client.PutAsync("api/monitorcloud/register/uri", Body("premise host"))).StatusCode);
                Assert.Equal("current", Value(await Json(await client.PutAsync("api/monitorcloud/register/uri", Body("current"))), "uri"));

                Assert.Equal(HttpStatusCode.BadRequest, (await client.PutAsync("api/monitorcloud/register/data", Body(new { email = "installer@example.test" }))).StatusCode);
                var wrong = await client.PutAsync("api/monitorcloud/register/data", Body(new { email = "installer@example.test", password = "wrong", monitorPremiseUri = "current" }));
                Assert.False(wrong.IsSuccessStatusCode);
                var accounts = (JArray)await Json(await client.PutAsync("api/monitorcloud/register/data", Body(new { email = "installer@example.test", password = "installer-pass", monitorPremiseUri = "current" })));
                Assert.Contains("Demo Site", accounts.Select(a => Value(a, "name")));

                var account = await Json(await client.PutAsync("api/monitorcloud/register/unit", Body(new { email = "installer@example.test", password = "installer-pass", monitorPremiseUri = "current", accountId = 2, name = "Gate recorder" })));
                Assert.Equal("Demo Site", Value(account, "name"));
                var unitKey = _api.Kernel.Get<IUnitKeyService>().UnitKey;
                lock (_api.Cloud.Store)
                    Assert.NotNull(_api.Cloud.Store.Unit(unitKey));
                Assert.Equal("Demo Site", Value(((JObject)await Json(await client.GetAsync("api/monitorcloud"))).GetValue("account", StringComparison.OrdinalIgnoreCase), "name"));
            }
        }

        [Fact]
        public async Task Network_IsReadFromTheHost_AndSetThroughPowerShellInTheBackground()
        {
            using (var client = _api.Client())
            {
                Assert.IsType<JArray>(await Json(await client.GetAsync("api/network")));
                Assert.Equal(HttpStatusCode.InternalServerError, (await client.PutAsync("api/network", Body(null))).StatusCode);
                var reloads = _api.Reloads;
                var dhcp = new NetworkConfiguration { AdapterName = "No such adapter", IPType = NetworkConfigurationType.DHCP };
                Assert.Equal(HttpStatusCode.NoContent, (await client.PutAsync("api/network", Body(dhcp))).StatusCode);
                await WaitForReloads(reloads + 1);
            }
        }

        [Fact]
        public async Task Switch_NetworkIsReadAndSetOnTheSwitch_ThenRebootedAndReset()
        {
            using (var client = _api.Client())
            {
                var network = await Json(await client.GetAsync("api/switch"));
                Assert.Equal((string)_api.SwitchNetwork()["configuration"]["ip"], Value(network, "ipAddress"));
                Assert.Equal(HttpStatusCode.BadRequest, (await client.PutAsync("api/switch", Body(null))).StatusCode);

                var changed = new NetworkConfiguration { IPType = NetworkConfigurationType.Static, IPAddress = "10.10.0.3", SubnetMask = "255.255.255.0", Gateway = "10.10.0.1", DNS1 = "10.10.0.1" };
                Assert.Equal(HttpStatusCode.NoContent, (await client.PutAsync("api/switch", Body(changed))).StatusCode);
                Assert.Equal("10.10.0.3", (string)_api.SwitchNetwork()["configuration"]["ip"]);
                Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("api/switch/reboot")).StatusCode);
                Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("api/switch/reset")).StatusCode);
            }
        }

        [Fact]
        public async Task MacBindingIsReadAndSetOnTheConsole_AndMediaWatcherIsConfigured()
        {
            using (var client = _api.Client())
            {
                var info = await Json(await client.GetAsync("api/macbinding"));
                Assert.Equal("RZ008M001024X", Value(info, "serialNumber"));
                Assert.Null(((JObject)info)["password"]);
                Assert.NotEmpty((JArray)((JObject)info).GetValue("portInfo", StringComparison.OrdinalIgnoreCase));
                Assert.Equal(HttpStatusCode.BadRequest, (await client.PutAsync("api/macbinding", Body(null))).StatusCode);
                // A bound port sent without a MAC is bound to the switch's own MAC (D8:EB:97:B6:4F:C4).
                var ports = new List<MPROSwitchPortInfo> { new MPROSwitchPortInfo(1, true, null) };
                Assert.Equal(HttpStatusCode.NoContent, (await client.PutAsync("api/macbinding", Body(ports))).StatusCode);
                Assert.Contains("onmac 1.216.235.151.182.79.196", _api.Console.Commands);
                // Read back, that port comes without the switch's own MAC.
                var bound = ((JObject)await Json(await client.GetAsync("api/macbinding"))).GetValue("portInfo", StringComparison.OrdinalIgnoreCase)
                    .Single(p => Value(p, "number") == "1");
                Assert.Equal("True/", Value(bound, "macBindingEnabled") + "/" + Value(bound, "macAddress"));

                Assert.Equal(HttpStatusCode.NoContent, (await client.PutAsync("api/mediaWatcher", Body(new { EnableMediaWatcher = false, RetentionDays = 9 }))).StatusCode);
                Assert.Equal(9, (int)((JObject)await Json(await client.GetAsync("api/mediaWatcher"))).GetValue("retentionDays", StringComparison.OrdinalIgnoreCase));
                Assert.Equal(HttpStatusCode.InternalServerError, (await client.PutAsync("api/mediaWatcher", Body(null))).StatusCode);
                Assert.Empty((JArray)await Json(await client.GetAsync("api/mediaWatcher/monitoredStreams/keys")));
                Assert.Empty((JArray)await Json(await client.GetAsync("api/mediaWatcher/switches")));
                Assert.Equal(HttpStatusCode.NoContent, (await client.PutAsync("api/mediaWatcher/switches", Body(new object[0]))).StatusCode);
            }
        }

        [Fact]
        public async Task Unit_IsReadExportedAndReloaded_AndADiskLocateAnswersItsErrors()
        {
            using (var client = _api.Client())
            {
                var unit = await Json(await client.GetAsync("api/unit"));
                Assert.Equal("VS-0700", Value(unit, "serialNumber"));

                var export = await client.GetAsync("api/unit/export");
                Assert.Equal("VS-0700.txt", export.Content.Headers.ContentDisposition.FileName.Trim('"'));
                Assert.Contains("VS-0700", await export.Content.ReadAsStringAsync());

                // The dashboard sends back the disk it read, with Locate changed.
                var bay = (JObject)((JObject)unit).GetValue("disks", StringComparison.OrdinalIgnoreCase)[0];
                bay["locate"] = true;
                var unknown = (JObject)bay.DeepClone();
                unknown["diskKey"] = "no-such-disk";
                Assert.Null(await Json(await client.PutAsync("api/unit/disk", Body(unknown))));
                // The backplane is reached through the SMBus service, which drives hardware only on units whose key data
                // names the bridge's hardware: here the write fails, the error answer comes back and Locate stays as it was.
                var failed = await client.PutAsync("api/unit/disk", Body(bay));
                Assert.Equal(HttpStatusCode.InternalServerError, failed.StatusCode);
                Assert.Contains("Unable to update the disk data.", await failed.Content.ReadAsStringAsync());
                var disks = ((JObject)await Json(await client.GetAsync("api/unit"))).GetValue("disks", StringComparison.OrdinalIgnoreCase);
                Assert.False((bool)disks[0]["locate"]);

                var reloads = _api.Reloads;
                Assert.Equal(HttpStatusCode.NoContent, (await client.GetAsync("api/unit/reload")).StatusCode);
                await WaitForReloads(reloads + 1);
                var fields = await client.GetAsync("api/unit/fields");
                Assert.Equal(HttpStatusCode.OK, fields.StatusCode);
            }
        }

        [Fact]
        public async Task MonitorApiClients_CallTheRunningApi()
        {
            var credentials = new NetworkCredential("installer", "any-password");
            using (var alerts = new AlertLogApiClient(_api.ApiUri, credentials))
            using (var units = new Valrator.Libraries.WebApi.MonitorApi.UnitApiClient(_api.ApiUri, credentials))
            using (var cloud = new MonitorCloudApiClient(_api.ApiUri, credentials))
            using (var milestone = new MilestoneApiClient(_api.ApiUri, credentials))
            using (var solarWinds = new SolarWindsApiClient(_api.ApiUri, credentials))
            using (var defenders = new EndpointDefenderClient(_api.ApiUri, credentials))
            {
                // Each client signs in with NTLM, answering the listener's challenge.
                Assert.Equal(HttpStatusCode.OK, (await alerts.GetAlertLog()).StatusCode);
                Assert.Equal("Alert.log", (await alerts.DownloadLog()).Content.Headers.ContentDisposition.FileName.Trim('"'));
                Assert.Equal("VS-0700", Value(await Json(await units.GetUnit()), "serialNumber"));
                Assert.Equal(HttpStatusCode.NoContent, (await units.Reload()).StatusCode);
                Assert.Equal(HttpStatusCode.BadRequest, (await units.RegisterUnit(new RegisterUnitDto { Email = "installer@example.test", Password = "" })).StatusCode);
                Assert.True((bool)(await Json(await units.EnableReporting(true)))["reportingEnabled"]);
                Assert.Equal(HttpStatusCode.OK, (await cloud.GetMonitorCloud()).StatusCode);
                Assert.Equal(HttpStatusCode.BadRequest, (await cloud.RegisterUnit(new RegisterUnitDto { Email = "installer@example.test", Password = "" })).StatusCode);
                Assert.Equal(MilestoneClient.Status ?? "Disabled", Value(await Json(await milestone.GetMilestone()), "status"));
                Assert.Equal(HttpStatusCode.BadRequest, (await solarWinds.EnableSolarWinds(true)).StatusCode);
                Assert.Equal(1, (int)(await Json(await defenders.RegisterDevice(new RegisterDeviceDto { MacAddress = "", IPAddress = "", Username = "", Password = "" })))["code"]);
            }
        }
    }
}
