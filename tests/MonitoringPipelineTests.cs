using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using CloudSinkServer;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json.Linq;
using Ninject;
using Valrator.Libraries.Core.Licensing;
using Valrator.Libraries.Core.Services;
using Valrator.Libraries.Core.Settings;
using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.CoreFramework.Server;
using Valrator.Libraries.Model;
using Valrator.Libraries.Monitoring;
using Valrator.Libraries.Monitoring.Services;
using Xunit;
using static Valrator.Tests.TestSupport;

namespace Valrator.Tests
{
    /// <summary>
    /// The monitoring pipeline and its services, built by the kernel from the program's modules
    /// against the cloud/sink stand-in and the WMI stand-in's unit (a Dell PowerEdge R350, serial
    /// 4TQ2JK3). The settings services keep their files beside the test assembly, so these tests
    /// run one at a time in the "AgentFiles" collection.
    /// </summary>
    [Collection("AgentFiles")]
    public class MonitoringPipelineTests : IDisposable
    {
        private const string UnitKey = "4TQ2JK3";
        private static readonly string[] AgentFiles = { "MonitorAgent.json", "Monitoring.json", "Unit.json", "License.json", "Activation.json" };

        private readonly StandInServer _sink;
        private readonly IKernel _kernel;
        private readonly List<string> _steps = new List<string>();
        private readonly List<UnitPipelineData> _deviceStepData = new List<UnitPipelineData>();

        public MonitoringPipelineTests()
        {
            // Earlier tests' unreachable sockets are finalized now, not while this test's connections are open:
            // on Mono such a late finalizer can close a reused descriptor under a live connection.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            DeleteAgentFiles(AgentFiles);
            var seed = Path.GetTempFileName();
            File.WriteAllText(seed, Seed);
            _sink = StartCloudSink(seed);
            File.WriteAllText(AgentFile("MonitorAgent.json"), new JObject { ["sinkApiUri"] = _sink.SinkUri.ToString() }.ToString());

            // The program's modules; the steps and services other parts own are stood in for by
            // recording doubles, so nothing here discovers devices on the network.
            _kernel = new StandardKernel(new CoreNinjectModule(), new WebApiNinjectModule(), new MonitoringNinjectModule());
            _kernel.Rebind<IEndpointDefenderService>().ToConstant(Double<IEndpointDefenderService>("EndpointDefender"));
            _kernel.Rebind<ISnmpDeviceService>().ToConstant(Double<ISnmpDeviceService>("SnmpDevice"));
            _kernel.Rebind<IDeviceService>().ToConstant(Double<IDeviceService>("Device", upd =>
            {
                lock (_deviceStepData) _deviceStepData.Add(upd);
                upd.Unit = new Unit { Name = "Test unit", SerialNumber = upd.UnitKeyData.SerialNumber, ModelName = upd.UnitKeyData.ModelName };
            }));
            _kernel.Rebind<IAlertService>().ToConstant(Double<IAlertService>("Alert"));
            _kernel.Rebind<ISMBusService>().ToConstant(Double<ISMBusService>(null));
            _kernel.Rebind<IAuditLogService>().ToConstant(Double<IAuditLogService>(null));
            _kernel.Rebind<ISsdpDiscoveryService>().ToConstant(Double<ISsdpDiscoveryService>(null));
            _kernel.Rebind<IMediaWatcherService>().ToConstant(Double<IMediaWatcherService>(null));
        }

        public void Dispose()
        {
            _kernel.Dispose();
            _sink.Dispose();
            DeleteAgentFiles(AgentFiles);
        }

        [Fact]
        public async Task MonitoringLoop_RunsTheStepsInOrderOnceTheUnitIsSetUp_AndUploadsTheUnit()
        {
            var appState = _kernel.Get<IAppStateService>();
            SetAppStates(appState, AppState.Starting, AppState.SettingsStarted, AppState.ClientsStarting);
            _kernel.Get<IUnitKeyService>();
            _kernel.Get<ISettingsService>();
            _kernel.Get<ISinkApiClientService>();
            SetAppStates(appState, AppState.ClientsStarted, AppState.ServicesStarting);
            _kernel.Get<IMonitoringService>();

            await Task.Delay(500);
            Assert.Empty(Steps());

            appState.SetAppState(AppState.ServicesStarted);
            // The sink's settings give a 2 s unit interval, so a second run follows the first.
            Assert.True(await WaitFor(() => Steps().Count >= 8 && _sink.Store.Unit(UnitKey)["unit"] != null, 30));

            Assert.Equal(new[] { "EndpointDefender", "SnmpDevice", "Device", "Alert" }, Steps().Take(4));
            var data = _deviceStepData.First();
            Assert.NotNull(data.PingTimestamp);
            Assert.Equal("Demo Site", data.Account.Name);
            Assert.Equal(UnitKey, (string)_sink.Store.Unit(UnitKey)["unit"]["serialNumber"]);
            Assert.NotNull(_sink.Store.Unit(UnitKey)["pingTimestamp"]);
            Assert.True(File.Exists(AgentFile("Unit.json")));
        }

        [Fact]
        public async Task Settings_UpgradeOldFiles_FollowAMovedSinkApiUri_AndPullFromTheSink()
        {
            var moved = new Uri(_sink.SinkUri + "?moved");
            File.WriteAllText(AgentFile("MonitorAgent.json"), new JObject { ["monitorSinkApiUri"] = moved.ToString() }.ToString());
            File.WriteAllText(AgentFile("Monitoring.json"), new JObject { ["reportingEnabled"] = true }.ToString());

            var settings = _kernel.Get<ISettingsService>();
            Assert.Equal(moved, settings.AgentSettings.SinkApiUri);
            Assert.True(settings.MonitoringSettings.UpdatingEnabled);
            Assert.Contains("\"sinkApiUri\"", File.ReadAllText(AgentFile("MonitorAgent.json")));

            await settings.SetSinkApiUriAsync(moved);
            Assert.Equal(_sink.SinkUri, settings.AgentSettings.SinkApiUri);
            Assert.Equal(TimeSpan.FromSeconds(2), settings.AgentSettings.SettingsInterval);

            _sink.Store.State["agentSettings"]["auditInterval"] = "00:07:00";
            _kernel.Get<IAppStateService>().SetAppState(AppState.Started);
            Assert.True(await WaitFor(() => settings.AgentSettings.AuditInterval == TimeSpan.FromMinutes(7), 20));
            Assert.Contains("00:07:00", File.ReadAllText(AgentFile("MonitorAgent.json")));
        }

        [Fact]
        public async Task Account_ClearsTheActivationOnceTheUnitReportsUnderTheActivatedAccount()
        {
            _kernel.Get<IAppStateService>().SetAppState(AppState.ApiUnitRegistered);
            var accountService = _kernel.Get<IAccountService>();
            accountService.SetActivation(new Activation { ActivationCode = "A-1", IsPendingProvisioning = true, ActivatedAccount = new Account { AccountId = 2, Name = "Demo Site" } });
            Assert.Contains("A-1", File.ReadAllText(AgentFile("Activation.json")));
            Assert.Contains("\"isPendingProvisioning\"", File.ReadAllText(AgentFile("Activation.json")));

            var upd = await accountService.ProcessPipelineStepAsync(new UnitPipelineData { MonitoringSettings = new MonitoringSettings { ReportingEnabled = true } });

            Assert.Equal(2, upd.Account.AccountId);
            Assert.Equal(UnitKey, upd.UnitFields.UnitSerial);
            Assert.Null(accountService.Activation.ActivatedAccount);
            Assert.False(accountService.Activation.IsPendingProvisioning);
            Assert.Same(accountService.Account, accountService.GetActivatedAccount());
        }

        [Fact]
        public async Task License_RefusesUnsignedForeignExpiredLicenses_AndKeepsItWhenTheSinkHasNone()
        {
            var unsigned = new LicenseFile(new License("PowerEdge R350", UnitKey, new List<string> { Features.Monitor }), new Signature("SHA256", "bm90IGEgY2VydGlmaWNhdGU=", "bm90IGEgc2lnbmF0dXJl"));
            File.WriteAllText(AgentFile("License.json"), LicenseFile.Serialize(unsigned));
            _kernel.Get<IAppStateService>().SetAppState(AppState.ApiUnitRegistered);
            var licenseService = _kernel.Get<ILicenseService>();

            Assert.False(licenseService.Validate(out var errors));
            Assert.Contains("signature", Assert.Single(errors));

            var foreign = unsigned.Clone();
            foreign.License.SerialNumber = "OTHER-1";
            foreign.License.ModelName = "Other model";
            foreign.License.Expiration = DateTime.UtcNow.AddDays(-1);
            foreign.License.Features = new List<string> { "Other" };
            Assert.False(licenseService.Validate(foreign, out errors));
            Assert.Equal(5, errors.Count);

            await licenseService.ProcessPipelineStepAsync(new UnitPipelineData { MonitoringSettings = new MonitoringSettings { ReportingEnabled = true } });
            Assert.Equal(LicenseFile.Serialize(unsigned), LicenseFile.Serialize(licenseService.LicenseFile));
            Assert.False(licenseService.Validate());
        }

        [Fact]
        public async Task ManageTasks_RunTheNextTask_ReportItComplete_AndDownloadItsFile()
        {
            _kernel.Get<IAppStateService>().SetAppState(AppState.ApiUnitRegistered);
            var manageTaskService = _kernel.Get<IManageTaskService>();

            for (var task = 0; task < 3; task++)
                await manageTaskService.ProcessTasksAsync();

            var instances = _sink.Store.List("manageTaskInstances");
            Assert.Equal(new[] { (int)ManageTaskStatus.Succeeded, (int)ManageTaskStatus.Succeeded, (int)ManageTaskStatus.Failed }, instances.Select(i => (int)i["status"]).ToArray());
            Assert.Equal("No operation.", (string)instances[0]["output"]);
            // A task of a type this agent doesn't know is reported failed, not left scheduled.
            Assert.Equal("The task type 99 is not supported by this agent.", (string)instances[2]["output"]);
            Assert.Null(await manageTaskService.GetNextTaskAsync());
            Assert.Equal("hello", System.Text.Encoding.UTF8.GetString(await manageTaskService.GetTaskFileAsync(new ManageTaskFile { ManageTaskFileId = 1 })));
        }

        [Fact]
        public void UnitKey_IsReadFromTheMachinesSmbiosThroughWmi()
        {
            var unitKeyService = new UnitKeyService(NullLogger<UnitKeyService>.Instance);

            Assert.Equal(UnitType.Server, unitKeyService.UnitType);
            Assert.Equal(UnitKey, unitKeyService.UnitKey);
            Assert.Equal("PowerEdge R350", unitKeyService.ModelName);
            Assert.Equal("Dell Inc.", unitKeyService.Manufacturer);
            Assert.Equal(new Guid("4C4C4544-0054-5110-8032-B4C04F4A4B33"), unitKeyService.MachineId);
            Assert.Equal(SwitchType.None, unitKeyService.SwitchType);
            Assert.Equal(DellPlatform.R350_XE, UnitUtility.GetDellPlatform());
        }

        [Fact]
        public void OuiLookup_FindsTheVendorOfAMacAddress()
        {
            var ouiLookupService = _kernel.Get<IOuiLookupService>();

            Assert.Equal("Dell Inc.", ouiLookupService.GetVendor("00-14-22-AA-BB-CC"));
            Assert.Null(ouiLookupService.GetVendor("02-00-00-AA-BB-CC"));
        }

        [Fact]
        public async Task Certificates_ReadTheCertificateOfATlsServer()
        {
            var certificate = new X509Certificate2(Convert.FromBase64String(TlsPfx), "test", X509KeyStorageFlags.Exportable);
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var serve = Task.Run(async () =>
            {
                using (var client = await listener.AcceptTcpClientAsync())
                using (var ssl = new SslStream(client.GetStream()))
                {
                    await ssl.AuthenticateAsServerAsync(certificate);
                }
            });

            var certificateService = _kernel.Get<ICertificateService>();
            var remote = certificateService.GetHttpsCertificate("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
            await serve;
            listener.Stop();

            Assert.Equal(certificate.Thumbprint, remote.Thumbprint);
            Assert.Null(certificateService.GetTrustedCertificate(certificate.Thumbprint));
        }

        private List<string> Steps()
        {
            lock (_steps) return _steps.ToList();
        }

        private T Double<T>(string step, Action<UnitPipelineData> onStep = null)
        {
            return (T)new ServiceDouble(typeof(T), step, _steps, onStep).GetTransparentProxy();
        }

        private static void SetAppStates(IAppStateService appState, params AppState[] states)
        {
            foreach (var state in states) appState.SetAppState(state);
        }

        private static async Task<bool> WaitFor(Func<bool> condition, int seconds)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.UtcNow > end) return false;
                await Task.Delay(100);
            }
            return true;
        }

        /// <summary>
        /// A service of another part: records its pipeline step and hands the data on; every
        /// other member answers an empty value.
        /// </summary>
        private class ServiceDouble : RealProxy
        {
            private readonly string _step;
            private readonly List<string> _steps;
            private readonly Action<UnitPipelineData> _onStep;

            public ServiceDouble(Type service, string step, List<string> steps, Action<UnitPipelineData> onStep) : base(service)
            {
                _step = step;
                _steps = steps;
                _onStep = onStep;
            }

            public override IMessage Invoke(IMessage message)
            {
                var call = (IMethodCallMessage)message;
                var returnType = ((MethodInfo)call.MethodBase).ReturnType;
                object result = null;
                if (call.MethodName == nameof(IUnitPipelineServiceBase.ProcessPipelineStepAsync))
                {
                    var upd = (UnitPipelineData)call.Args[0];
                    lock (_steps) _steps.Add(_step);
                    _onStep?.Invoke(upd);
                    result = Task.FromResult(upd);
                }
                else if (returnType == typeof(Task))
                {
                    result = Task.CompletedTask;
                }
                else if (returnType.IsGenericType && returnType.GetGenericTypeDefinition() == typeof(Task<>))
                {
                    var type = returnType.GetGenericArguments()[0];
                    var value = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IList<>)
                        ? Activator.CreateInstance(typeof(List<>).MakeGenericType(type.GetGenericArguments()))
                        : type.IsValueType ? Activator.CreateInstance(type) : null;
                    result = typeof(Task).GetMethod(nameof(Task.FromResult)).MakeGenericMethod(type).Invoke(null, new[] { value });
                }
                else if (returnType.IsValueType && returnType != typeof(void))
                {
                    result = Activator.CreateInstance(returnType);
                }
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }

        private const string Seed = @"{
  ""tokenLifetimeMinutes"": 60,
  ""versions"": { ""cloud"": { ""version"": ""1.0.0"" }, ""sink"": { ""version"": ""1.0.0"" } },
  ""accounts"": [ { ""accountId"": 2, ""name"": ""Demo Site"", ""type"": 2, ""status"": 1 } ],
  ""users"": [],
  ""units"": [ { ""unitId"": 1, ""unitKey"": ""4TQ2JK3"", ""modelName"": ""PowerEdge R350"", ""name"": ""Test unit"", ""accountId"": 2,
    ""fields"": { ""unitFieldId"": 1, ""unitKey"": ""4TQ2JK3"", ""accountId"": 2, ""unitId"": 1, ""unitSerial"": ""4TQ2JK3"" } } ],
  ""agentSettings"": { ""cloudUri"": ""http://127.0.0.1/"", ""unitInterval"": ""00:00:02"", ""settingsInterval"": ""00:00:02"" },
  ""manageTasks"": [ { ""manageTaskId"": 1, ""manageTaskGuid"": ""0b6c1f3e-0000-4000-8000-000000000001"", ""manageTaskTypeId"": 0, ""name"": ""No-op"",
    ""parameters"": null, ""unitKeys"": [ ""4TQ2JK3"" ],
    ""files"": [ { ""manageTaskFileId"": 1, ""fileName"": ""note.txt"", ""contentType"": ""text/plain"", ""contentLength"": 5, ""contentBase64"": ""aGVsbG8="" } ] },
    { ""manageTaskId"": 2, ""manageTaskGuid"": ""0b6c1f3e-0000-4000-8000-000000000002"", ""manageTaskTypeId"": 4, ""name"": ""Restart Defender"",
    ""parameters"": ""{ \""ServiceName\"": \""WinDefend\"" }"", ""unitKeys"": [ ""4TQ2JK3"" ], ""files"": [] },
    { ""manageTaskId"": 3, ""manageTaskGuid"": ""0b6c1f3e-0000-4000-8000-000000000003"", ""manageTaskTypeId"": 99, ""name"": ""From a newer agent"",
    ""parameters"": null, ""unitKeys"": [ ""4TQ2JK3"" ], ""files"": [] } ],
  ""setup"": { ""version"": ""1.0.0"", ""appFiles"": [] },
  ""cylance"": { ""users"": [], ""devices"": [], ""threats"": [], ""deviceThreats"": [] },
  ""recaptcha"": { ""secret"": ""x"" }
}";

        /// <summary>A self-signed certificate for CN=127.0.0.1 (password "test") for the TLS server.</summary>
        private const string TlsPfx = "MIIJSQIBAzCCCQ8GCSqGSIb3DQEHAaCCCQAEggj8MIII+DCCA68GCSqGSIb3DQEHBqCCA6AwggOcAgEAMIIDlQYJKoZIhvcNAQcBMBwGCiqGSIb3DQEMAQMwDgQIgWKwH2eO7RcCAggAgIIDaIm3LtoSXdmR3qNoEEKmW6d4O8g9OTaq1A4mMisuynwD8a4StpDjfTIQpQNAXB4LuFt9eFjsPGAgY7cHxPEMeC9hSXY9Ndm0Y8RPXpNl0ItV+lVuMJbgkfN77mVZashuDniQspkKZrfL420ynMfwSeCCmyL4aflgXzsc5GGH+nTuRzHcPW9H+5iHmW7UUcuw4NY3Bm8AAZcVHA/3tKK8VZvkyjTYm4zUAYECMg+z8aFzVEEH6n9abHnlvJ54Z/E5rv6KQkOSPRtHskR2+U5hWtQppXA3LaxBONPhNhrhsRhAcLgCQirFaqGMBZF5QTTN8PHuY8A84RMAadb6Rws6SW7u9NKzJjD6C9lCoAPAcegQQcZ5d97BWbMqYLziS8DZ0k110uJFTjTBxWl1IF/N+fQCRicX21bWlN9rneyS4T1RgF1hpqAf9wNtS1yGBU+cs8i2Ed+p5H8BOtXG4JJPF1lnA4130JTJb/YsqLcGRDG+bZIbsePXdDChGBUjOXA2Qmv5Bj7CrRa5TZ3IJEJNADhci66GiKu0oB3SBsbrvDfaihQmxqPL/CsflqrGFROI8fzzhtissz2O1xSQnJYU6TxS7fjX2cUJ6+vboKNmHSN+OJR+sLnE/xjqH95Dr11t9dsOuqlYxrVrsAC/xqJU4KffgXBXX1YIxCDC33HlQP7nVHJMIhz1igbvJ8I1q3oiYuxREu2h7bVxyU6mnDMqf8ELf4eS1E/LV8d36NXilXVzjCR3KTzmWmLyvULKA48CXeWcFBXFcXOXv1kvhbSvAe6zinL9Ag2qmMhKOkJqTOEHPopUIsxahU4TKq0ShXAxDxa/Rms08jhm4QWE53Ne6VDPVPDRuoVEtxJ04btIy1mgBjoRF1f6+/+ZH9DUbpG6No2gHFofP4AkZXDjTBKHZ+GALaNyFN4E1TLZczusamDPEeUK3BUhYkpNFtWQNUwmbxDtL17VGvyOfERZWRYwzGCOj5bZkYgyZDUqtzaqVFQw3CAoE1UYbxvSqzF07yfkOItk95EuMLgaQ/8/FNH4rNQswej8fHr2vhWIEprQN0Q4I+I8knSzXcfNcWndSD8ivfhJfsGdNtEoAkKr6QlXWpT+JKbSJyC6zwNX61wcdByQuSRXdsk4i19+XLnWhHLApEDiyJyrgq4tMIIFQQYJKoZIhvcNAQcBoIIFMgSCBS4wggUqMIIFJgYLKoZIhvcNAQwKAQKgggTuMIIE6jAcBgoqhkiG9w0BDAEDMA4ECBvO9JCyR9HGAgIIAASCBMhsGmYxAdXZ+G0np1BIlEzF8kZRIJvbkTb9R4lWP79l0TuJlDQZ9BwkPsX3kxJlbog7cqZBr/VcyHtpA3LMpMXnqwqEH41GYluxf2ASZTsTjjYK81kVC0so3V86/y84wtHfXmo6AJ6bmAunUswG9Ms1qIz/DTGEWlIsiMbVUS+2e9MBRXCu/7O3ZPYhVcEalXHDi+R19ItGgTDS9kNRbPSW6wUNp+J0tkTayvGQJKDgqpH9//hQQI47EpuBG6YjkECqwVDvkhXe/obSwvTsntlzCyvf5BPDaFbdxj7zqn9w/hLtwTwFUF8vR5nHFcMBT/9mpu+JJWpShddDEExrNwshb/rt6YtSNBgVkR6K//rqb/2xLtCM7v7pCgTQ/gyfw8LxfdLuJLyuBcj3F9+2r4OT7gnKpuQ3B/BVVT7tTRUUCxcRHFw+qNM49r7QsKgrkwnf4t3Ezg4wga/UFbGVnMiG1RCFiMoih0/vNBLgcbqi0ehqsQn8eAVjZOhNgQShl+Dk2XbeYhZOoI3pyN7tH6s0GxShhVqUzd0hinHYtNOU9JRMp3Wm1b9RbnHB2UYRzSfaANTNWD7zlwGVEHEkSYmpkz4YHujdR3rHG6e0TjLiW24AQqJ1k441G+Y+2kKspD9PzW1FXEPHHW+1X2uC4Ass+jedllH6R928Z1wqOY7CJVGSt8vZGY94xXLFtco/HXUU4QjsPO7ym3tAOJangfC3iDHjhM8XIJnCgqsPXaZkAm53DbjEM6IuZ9MIf8Nsfg8Dfef2Y891oLdHRuVL8yn79UB617cj7MNQz/+lKB52zyEWcXtAhXiqW8uRB8yXAmuCuGM6MaKV4znIFk/ILHxOAT7++sMZpA5Am/CM2WMU6DU6yKQHM+6jsh5zAqPAfqtw3dyeSRTMRCg5xcs7ykD1wdhmLYXrmCJ0FeIv11qalsRdKJMMEfTO58YZNSDJWb7DYJdOit/AoWpoeEFE+O4FW64gRF8m8ARhG4el3OQ6pBeD671c5JVCCfdlC+I2Yr9WlBsB429g6dTXTKKjen9RpVrKef5zGQuEpfkyVloKG6av++BqsQoT2veOW1PIKwYRV0kZJQdiOgwukUL21jAfCvF9isNPsAkoQY8nWVzXsy89eMR/YiROxwXuAYIxgi77f1k7xOPIHLH9PMnMs9JWqLmUnoYBLSzNHZBlUgZKUVHhbX/Y+Mdn75TsJj00WGfGTzR/BlesKgFwTKtLxzq76a5U22wRX8NHU6SpT3BGTCqJ5ZdOK5vNvaTpz2bPz6HQcmi+oce4lKcTttEvf2wYVpIsGw1Jf2HtrJfRFAxXJXoB/U4W5fDgMQ6EnK1ohVr2Ynb/DyObAhLAy0Iqja7zDIY+GExskOQ1aZ5Rjm2+M/m8Gpepn59GH0xSUEKq4ul+8jL437ie0Pnbg+Qv0cbzXEzwShvK74Pka8nmq2lGuzJ9LcjVHqnPK+cZIL6SoYZOf/D13HIHYEgMxOvcg0E8oGNgFLH+V8ukRuYHVjpIYelGR/7dOlCDa7OgW3XN7hQrQR7qw9Nm9D5NQabS3xkZ+TP70uTeiNSmceLO1ZLKUnXG5r4j0wBn5LsUhYEAOwn1J9xe/Rk9P+SQNK5tVA8itYk8mfgsUDQxJTAjBgkqhkiG9w0BCRUxFgQU2Q7W8hGOFaSY2KgrBekGMczQxKYwMTAhMAkGBSsOAwIaBQAEFHDUrICqTeYPMat42cTj/9ldJZz1BAjMnITCOuRHlwICCAA=";
    }
}
