using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Ninject;
using Valrator.Libraries.Core.Services;
using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.CoreFramework.Server;
using Valrator.Libraries.Model;
using Valrator.Libraries.Monitoring;
using Valrator.Libraries.Monitoring.Integration;
using Valrator.Libraries.Monitoring.Raid;
using Valrator.Libraries.Monitoring.Services;
using VideoOS.StandIn;
using WUApiLib;
using Xunit;
using static Valrator.Tests.TestSupport;
using Vms = VideoOS.Platform.ConfigurationItems;
using VmsStatus = VideoOS.Platform.SDK.Proxy.Status2;

namespace Valrator.Tests
{
    /// <summary>
    /// The hardware inventory (DeviceService) as the program's modules build it, over the stand-ins:
    /// the WMI data file's unit (a Dell PowerEdge R350 server, serial 4TQ2JK3, two SATA disks), the
    /// PowerShell state (Defender running), the Windows Update agent, and the RAID tools of
    /// stubs/RaidTools (an Adaptec controller with a RAID 5 of three disks, a BOSS RAID 1 of two);
    /// also the SMBus register map (eFuses of a MediaBlackBox) and the VideoOS state (a Milestone site).
    /// The settings file and the RAID wrappers' process-wide tool paths are shared with other tests
    /// of the "AgentFiles" collection, so these tests run there.
    /// </summary>
    [Collection("AgentFiles")]
    public class InventoryTests : IDisposable
    {
        private static readonly string[] AgentFiles = { "MonitorAgent.json", "Monitoring.json", "Milestone.json" };
        private static readonly string RaidToolsFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "raid-tools-run");
        private readonly IKernel _kernel;
        private readonly string[] _savedTools;

        public InventoryTests()
        {
            // The wrappers find their tools once per process (Adaptec\arcconf.exe under Program
            // Files, C:\Windows\System32\mvsetup.exe) and cache whether a controller exists; the
            // test process shares those with other tests, so each test points them at the stand-ins
            // of stubs/RaidTools, with fresh state files, and puts them back afterwards.
            var stubs = Path.Combine(SourceFolder(), "..", "stubs", "RaidTools");
            Directory.CreateDirectory(RaidToolsFolder);
            foreach (var file in new[] { "arcconf.exe", "arcconf-state.txt", "mvsetup.exe", "mvsetup-state.txt" })
                File.Copy(Path.Combine(stubs, file), Path.Combine(RaidToolsFolder, file), true);
            Process.Start("chmod", $"+x \"{RaidToolsFolder}/arcconf.exe\" \"{RaidToolsFolder}/mvsetup.exe\"").WaitForExit();
            _savedTools = SetTools(Path.Combine(RaidToolsFolder, "arcconf.exe"), Path.Combine(RaidToolsFolder, "mvsetup.exe"));

            // A closed local port for the sink, and a Windows update scan due at every snapshot.
            DeleteAgentFiles(AgentFiles);
            File.WriteAllText(AgentFile("MonitorAgent.json"), new JObject { ["sinkApiUri"] = "http://127.0.0.1:9/", ["windowsScanInterval"] = "00:00:00.001" }.ToString());
            WindowsUpdateAgentState.Updates = new List<UpdateRecord>
            {
                new UpdateRecord { UpdateID = "6f2d", RevisionNumber = 200, Title = "2024-03 Security Update (KB5035849)", Categories = { "Security Updates" }, KBArticleIDs = { "5035849" } },
                new UpdateRecord { UpdateID = "91aa", RevisionNumber = 1, Title = "2024-01 Update (KB5034127)", IsInstalled = true }
            };

            _kernel = new StandardKernel(new CoreNinjectModule(), new WebApiNinjectModule(), new MonitoringNinjectModule());
            _kernel.Rebind<IEndpointDefenderService>().ToConstant(Double<IEndpointDefenderService>(Task.FromResult<IList<EndpointDefender>>(new List<EndpointDefender>())));
            _kernel.Rebind<ISnmpDeviceService>().ToConstant(Double<ISnmpDeviceService>(Task.FromResult<IList<SnmpDevice>>(new List<SnmpDevice>())));
            _kernel.Get<IAppStateService>().SetAppState(AppState.UnitSetup);
        }

        public void Dispose()
        {
            _kernel.Dispose();
            SetTools(_savedTools[0], _savedTools[1]);
            WindowsUpdateAgentState.Updates = new List<UpdateRecord>();
            VmsServers.Clear();
            DeleteAgentFiles(AgentFiles);
        }

        [Fact]
        public async Task Snapshot_GathersTheUnitFromTheStandIns()
        {
            var unit = await _kernel.Get<IDeviceService>().GetUnitAsync(null, default);

            Assert.Equal("4TQ2JK3", unit.SerialNumber);
            Assert.Equal(UnitType.Server, unit.Type);
            Assert.Equal("Intel(R) Xeon(R) E-2334 CPU @ 3.40GHz", unit.Processors.Single().Name);
            Assert.Equal("32 GB", unit.Memory.Name);
            Assert.Equal("Matrox G200eR2", unit.Gpus.Single().Name);
            Assert.Equal("Microsoft Windows 10 IoT Enterprise LTSC", unit.OperatingSystem);
            Assert.Equal("1.9.2", unit.Bios);
            Assert.Equal(new DateTime(2024, 3, 1, 7, 0, 0, 500, DateTimeKind.Utc), unit.LastBoot);
            Assert.StartsWith("Dell System,", unit.OemStrings);

            // The WMI disks carry their SMART attributes; the RAID disks follow them.
            var wdc = unit.Disks.Single(d => d.SerialNumber == "VGH5KZ1G");
            Assert.Equal(DiskStatus.OK, wdc.Status);
            Assert.Equal(new[] { 5, 9, 194 }, wdc.SmartData.Select(a => a.Id));
            Assert.Equal(97, wdc.SmartData.Single(a => a.Id == 9).Current);
            Assert.Equal(new[] { "S664NE0T901234", "VGH5KZ1G", "WSD0AB12", "WSD0AB13", "WSD0AB14", "2140330F1A2B", "2140330F1A2C" }, unit.Disks.Select(d => d.SerialNumber));
            Assert.Equal(new[] { "C: (System)", "D: (Storage)" }, unit.Volumes.Select(v => v.Name));
            Assert.Equal(2034567890944, unit.Volumes[1].FreeSpace);
            Assert.NotNull(unit.Nics);
            Assert.Empty(unit.PowerSupplies);

            var defender = unit.MalwareProtections.Single();
            Assert.Equal(MalwareProtectionStatus.Enabled, defender.ProtectionStatus);
            Assert.Equal("5.1.17763.5830", unit.PowershellVersion);
            var update = unit.Updates.Single();
            Assert.Equal("2024-03 Security Update (KB5035849)", update.Title);
            Assert.Equal(UpdateType.WindowsSecurity.UpdateTypeId, update.UpdateTypeId);
            Assert.Equal("4.1.4.11", unit.Monitor);
        }

        [Fact]
        public async Task Snapshot_OfAWorkstation_ReadsTheAntivirusStateFromTheSecurityCenter()
        {
            // A workstation (ProductType 1) whose Security Center lists Defender on and up to date (productState 397568).
            var data = JObject.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "wmi-data.json")));
            data[@"root\cimv2"]["Win32_OperatingSystem"]["instances"][0]["ProductType"] = 1;
            var file = AgentFile("wmi-workstation.json");
            File.WriteAllText(file, data.ToString());
            Environment.SetEnvironmentVariable("WMI_DATA_FILE", file);
            try
            {
                var defender = (await _kernel.Get<IDeviceService>().GetUnitAsync(null, default)).MalwareProtections.Single();
                Assert.Equal("Windows Defender/Enabled/Current", $"{defender.ProductName}/{defender.ProtectionStatus}/{defender.DefinitionStatus}");
            }
            finally
            {
                Environment.SetEnvironmentVariable("WMI_DATA_FILE", null);
                File.Delete(file);
            }
        }

        [Fact]
        public void Raid_ReadsTheArraysAndMemberDisksOfTheAdaptecAndBossControllers()
        {
            var device = _kernel.Get<IDeviceService>();

            // The second disk's controller reports no SMART attributes, the third's one.
            File.AppendAllText(Path.Combine(RaidToolsFolder, "arcconf-state.txt"), "[smart 1]\n[smart 2]\n0xC2|Temperature|36|45|0|36|OK\n");
            var arrays = device.GetRaidArrays();
            var disks = device.GetDisks();

            var data = arrays.Single(a => a.Name == "DATA");
            Assert.Equal(RaidArrayType.Raid5, data.Type);
            Assert.Equal(RaidArrayStatus.Normal, data.Status);
            Assert.Equal("Adaptec SmartRAID 3154-8i (7A4563EAC4A) [1.32 (0)]", data.Controller);
            Assert.Equal(15261770L * 1024 * 1024, data.Capacity);
            var boss = arrays.Single(a => a.Name == "VD_0");
            Assert.Equal(RaidArrayType.Raid1, boss.Type);
            Assert.Equal("BOSS-S1 [FW: 2.5.13.3024]", boss.Controller);

            var first = disks.Single(d => d.SerialNumber == "WSD0AB12");
            Assert.Equal(1, first.Bay);
            Assert.Equal(new[] { "Reallocated Sectors Count", "Power-On Hours" }, first.SmartData.Select(a => a.Name));
            // A disk without SMART attributes gets none, not its neighbour's.
            Assert.Empty(disks.Single(d => d.SerialNumber == "WSD0AB13").SmartData);
            Assert.Equal(3, disks.Single(d => d.SerialNumber == "WSD0AB14").Bay);
            Assert.Equal(new[] { -1, -2 }, disks.Where(d => d.Type == DiskType.SATA).Select(d => d.Bay));

            // A firmware image the controller does not take fails the update.
            Assert.Throws<InvalidOperationException>(() => ArcconfWrapper.UpdateFirmware("controller.rom"));
        }

        [Fact]
        public async Task DiskThatFailsBetweenTwoSnapshots_ShowsInTheNewUnit()
        {
            var device = _kernel.Get<IDeviceService>();
            var oldUnit = await device.GetUnitAsync(null, default);

            var state = Path.Combine(RaidToolsFolder, "arcconf-state.txt");
            File.WriteAllText(state, File.ReadAllText(state)
                .Replace("Status of Logical Device : Optimal", "Status of Logical Device : Degraded")
                .Replace("State : Online\nReported Channel,Device(T:L) : 0,1(1:0)", "State : Failed\nReported Channel,Device(T:L) : 0,1(1:0)"));
            var boss = Path.Combine(RaidToolsFolder, "mvsetup-state.txt");
            File.WriteAllText(boss, File.ReadAllText(boss).Replace("status: functional", "status: offline"));
            var newUnit = await device.GetUnitAsync(oldUnit, default);

            Assert.Equal(DiskStatus.OK, oldUnit.Disks.Single(d => d.SerialNumber == "WSD0AB13").Status);
            var failed = newUnit.Disks.Single(d => d.SerialNumber == "WSD0AB13");
            Assert.Equal(DiskStatus.Failed, failed.Status);
            Assert.Equal("Failed", failed.StatusMessage);
            Assert.Equal(RaidArrayStatus.Degraded, newUnit.RaidArrays.Single(a => a.Name == "DATA").Status);
            Assert.Equal(RaidArrayStatus.Error, newUnit.RaidArrays.Single(a => a.Name == "VD_0").Status);
            Assert.Equal(DiskStatus.OK, newUnit.Disks.Single(d => d.SerialNumber == "WSD0AB12").Status);
        }

        [Fact]
        public void PowerSupplies_OfAMediaBlackBox_FromTheEFuses_AndALost54VSupplyFails()
        {
            // The SMBus bridge's devices: the 54 V eFuse (5066) at 0xA0 and the three 12 V eFuses (25066),
            // each answering averaging 256 samples (0xDB), vaux (0xD0), input current (0xDE), output
            // voltage (0xDD), input power (0xDF) and temperature (0x8D).
            var devices = AgentFile("smbus-run");
            Directory.CreateDirectory(devices);
            void Registers(int address, string vaux, string current, string power, string temperature) =>
                File.WriteAllText(Path.Combine(devices, $"0x{address:X2}.json"), new JObject { ["0xDB"] = "08", ["0xD0"] = vaux, ["0xDE"] = current,
                    ["0xDD"] = address == 0xa0 ? "A6 08" : "50 0A", ["0xDF"] = power, ["0x8D"] = temperature }.ToString());
            Registers(0xa0, "00 0E", "00 04", "00 01", "90 01");
            foreach (var address in new[] { 0x2a, 0x2c, 0x2e })
                Registers(address, "D7 0D", "00 02", "00 03", "F0 01");
            Environment.SetEnvironmentVariable("VALRATOR_SMBUS_DEVICE_DIR", devices);
            try
            {
                _kernel.Rebind<IUnitKeyService>().ToConstant(Double<IUnitKeyService>(null, new Dictionary<string, object> { ["UnitType"] = UnitType.MediaBlackBox, ["ModelName"] = "MBB-16" }));
                var device = _kernel.Get<IDeviceService>();

                var supplies = device.GetPowerSupplies(null);

                Assert.Equal(new[] { "psu.12.1", "psu.12.2", "psu.12.3", "psu.12.aggregate", "psu.54.1" }, supplies.Select(s => s.PowerSupplyKey));
                Assert.All(supplies, s => Assert.Equal(PowerSupplyStatus.Ok, s.Status));
                // 54 V: 1.877 A, 48.0 V, 42 W, 25 °C; 12 V: the three eFuses' currents and powers summed, a third of each voltage.
                var supply54 = supplies.Last();
                Assert.Equal("1877 mA 48000 mV 42 W 25 C", $"{supply54.OutputCurrent} mA {supply54.OutputVoltage} mV {supply54.PowerConsumption} W {supply54.Temperature} C");
                var total12 = supplies[3];
                Assert.Equal("9714 mA 12030 mV 254 W 31 C 1500 W", $"{total12.OutputCurrent} mA {total12.OutputVoltage} mV {total12.PowerConsumption} W {total12.Temperature} C {total12.OutputWatts} W");

                Registers(0xa0, "00 00", "00 04", "00 01", "90 01");
                var lost = device.GetPowerSupplies(null).Single(s => s.PowerSupplyKey == "psu.54.1");

                Assert.Equal(PowerSupplyStatus.Failed, lost.Status);
                Assert.Equal(0, lost.OutputVoltage);
            }
            finally
            {
                Environment.SetEnvironmentVariable("VALRATOR_SMBUS_DEVICE_DIR", null);
            }
        }

        [Fact]
        public void VmsServices_ReadTheRecordingServerAndCamerasOfTheConfiguredMilestoneServer()
        {
            Guid recorderId = Guid.NewGuid(), recordingCameraId = Guid.NewGuid(), idleCameraId = Guid.NewGuid();
            VmsServers.Clear();
            var server = new VmsServer { Uri = "http://127.0.0.1/", Username = "monitor", Password = "pass", IsBasicUser = true, Name = "Site 1", Version = "23.2a", LicenseSlc = "M01-C01-232-01-ABCDEF" };
            server.RecordingServers.Add(new Vms.RecordingServer
            {
                Id = recorderId.ToString().ToUpper(), Name = "Recorder 1", HostName = "127.0.0.1", WebServerUri = "http://127.0.0.1:7563/", Enabled = true,
                HardwareFolder = { Hardwares = { new Vms.Hardware { Id = Guid.NewGuid().ToString(), Model = "P3245-V", Address = "http://127.0.0.1:8081/", CameraFolder = { Cameras = {
                    new Vms.Camera { Id = idleCameraId.ToString(), Name = "Dock", Channel = 1, Enabled = true, RecordingEnabled = true },
                    new Vms.Camera { Id = recordingCameraId.ToString(), Name = "Lobby", Channel = 0, Enabled = true, RecordingEnabled = true } } } } } },
                StorageFolder = { Storages = { new Vms.Storage { Name = "Local", DiskPath = @"D:\Media", MaxSize = 1024, Information = { ["UsedSpace"] = "256" } } } }
            });
            server.RecorderStatuses.Add(new RecorderStatus { WebServerUri = "http://127.0.0.1:7563/", AttachState = "Attached", ConnectionState = "Connected", Devices = {
                new VmsStatus.CameraDeviceStatus { DeviceId = recordingCameraId, Enabled = true, Started = true, Recording = true },
                new VmsStatus.CameraDeviceStatus { DeviceId = idleCameraId, Enabled = true, Started = true, Recording = false } } });
            VmsServers.Add(server);
            MilestoneConfiguration.Save(new MilestoneConfiguration { Enabled = true, ServerUri = "127.0.0.1", Username = "monitor", Password = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("pass")), IsBasicUser = true });

            var vms = _kernel.Get<IDeviceService>().GetVmsServices(null).Single();

            Assert.Equal(server.ServerId.ToString(), vms.VmsServiceKey);
            Assert.Equal("Site 1 23.2a M01-C01-232-01-ABCDEF", $"{vms.Name} {vms.ProductVersion} {vms.LicenseSlc}");
            Assert.Equal(VmsServiceStatus.Online, vms.Status);
            var recorder = vms.RecordingServers.Single();
            Assert.Equal(recorderId.ToString(), recorder.RecordingServerKey);
            Assert.Equal(RecordingServerStatus.Online, recorder.Status);
            Assert.Equal(1024L << 20, recorder.StorageCapacity);
            Assert.Equal(256L << 20, recorder.StorageUsed);
            Assert.Equal("Lobby Good, Dock NotRecording", string.Join(", ", vms.Cameras.Select(c => $"{c.Name} {c.Status}")));
        }

        /// <summary>Sets the tool paths of the two wrappers and clears their cached controller checks; returns the paths they had.</summary>
        private static string[] SetTools(string arcconf, string mvsetup)
        {
            var saved = new[] { ArcconfWrapper.ArcconfExe, MvsetupWrapper.MvsetupExe };
            typeof(ArcconfWrapper).GetField(nameof(ArcconfWrapper.ArcconfExe)).SetValue(null, arcconf);
            typeof(MvsetupWrapper).GetField(nameof(MvsetupWrapper.MvsetupExe)).SetValue(null, mvsetup);
            foreach (var raid in new[] { typeof(AdaptecRaidInterface), typeof(BossRaidInterface) })
                raid.GetField("controllerExists", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            return saved;
        }

        private static string SourceFolder([CallerFilePath] string path = null) => Path.GetDirectoryName(path);

        /// <summary>A service of another part: every Task-returning call answers the result given, the named properties their values.</summary>
        private static T Double<T>(object taskResult, IDictionary<string, object> properties = null) => (T)new ServiceDouble(typeof(T), taskResult, properties).GetTransparentProxy();

        private sealed class ServiceDouble : RealProxy
        {
            private readonly object _taskResult;
            private readonly IDictionary<string, object> _properties;

            public ServiceDouble(Type service, object taskResult, IDictionary<string, object> properties) : base(service) { _taskResult = taskResult; _properties = properties; }

            public override IMessage Invoke(IMessage message)
            {
                var call = (IMethodCallMessage)message;
                var returnType = ((MethodInfo)call.MethodBase).ReturnType;
                object result = null;
                if (_properties != null && _properties.TryGetValue(call.MethodName.Replace("get_", ""), out var value)) result = value;
                else if (returnType.IsInstanceOfType(_taskResult)) result = _taskResult;
                else if (returnType.IsValueType && returnType != typeof(void)) result = Activator.CreateInstance(returnType);
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }
    }
}
