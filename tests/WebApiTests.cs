using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Authentication;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CloudSinkServer;
using Newtonsoft.Json.Linq;
using Valrator.Libraries.Core.Settings;
using Valrator.Libraries.CoreFramework.Exceptions;
using Valrator.Libraries.Model;
using Valrator.Libraries.WebApi;
using Valrator.Libraries.WebApi.CloudApi;
using Valrator.Libraries.WebApi.CylanceApi;
using Valrator.Libraries.WebApi.RecaptchaApi;
using Valrator.Libraries.WebApi.SinkApi;
using Xunit;
using static Valrator.Tests.TestSupport;
using CloudSetupApiClient = Valrator.Libraries.WebApi.CloudApi.SetupApiClient;
using SinkUnitApiClient = Valrator.Libraries.WebApi.SinkApi.UnitApiClient;

namespace Valrator.Tests
{
    /// <summary>The cloud/sink stand-in server (stubs/CloudSinkServer) on two free loopback ports.</summary>
    public sealed class CloudSinkFixture : IDisposable
    {
        public StandInServer Server { get; }

        public CloudSinkFixture()
        {
            Server = StartCloudSink();
        }

        public void Dispose() => Server.Dispose();
    }

    /// <summary>The WebApi clients (Valrator.Libraries.WebApi) against the cloud, sink, Cylance and reCAPTCHA stand-ins.</summary>
    public class WebApiTests : IClassFixture<CloudSinkFixture>
    {
        private readonly StandInServer _server;

        public WebApiTests(CloudSinkFixture fixture)
        {
            _server = fixture.Server;
        }

        private WebApiClientOptions Options(Uri apiUri, string username, string password) => new WebApiClientOptions
        {
            ApiUri = apiUri,
            Username = username,
            Password = password,
            AuthenticationToken = new AuthenticationToken(),
            TokenSemaphore = new SemaphoreSlim(1, 1)
        };

        private WebApiClientOptions CloudOptions(string password = "installer-pass") => Options(_server.CloudUri, "installer@example.test", password);

        private WebApiClientOptions SinkOptions() => Options(_server.SinkUri, "VS-0001", "APS7");

        private static async Task<T> Read<T>(WebApiClient client, Task<HttpResponseMessage> call)
        {
            using (var response = await client.EnsureSuccessResponse(call))
                return await response.Content.ReadAsAsync<T>();
        }

        private void SetUnavailable(string api, bool unavailable)
        {
            lock (_server.Store)
            {
                if (unavailable) _server.Store.Unavailable.Add(api); else _server.Store.Unavailable.Remove(api);
            }
        }

        [Fact]
        public async Task CloudAccountsLocationsTagsAndUsersShareOneTokenUntilLogout()
        {
            var options = CloudOptions();
            using (var accounts = new AccountsApiClient(options))
            using (var locations = new LocationsApiClient(options))
            using (var tags = new TagsApiClient(options))
            using (var users = new UsersApiClient(options))
            {
                var data = await Read<List<Account>>(accounts, accounts.GetAccountsDataAsync());
                Assert.Equal(new long[] { 1, 2 }, data.Select(a => a.AccountId));
                Assert.All(data, a => Assert.False(a.Subscription.IsPaid));
                Assert.Equal("Warehouse", data[1].Locations.Single().Name);
                // The web client's view of an account without a provider account clones too.
                data[1].Stat = new AccountStat();
                Assert.Equal("Demo Site", new AccountDto(data[1]).Clone().Name);
                Assert.Equal("Demo Site", (await Read<Account>(accounts, accounts.GetAccountAsync(2))).Name);
                Assert.Equal("Demo Integrator", (await Read<Account>(accounts, accounts.GetCurrentAccountAsync())).Name);
                var token = options.AuthenticationToken.AccessToken;

                Assert.Equal("Warehouse", (await Read<List<Location>>(locations, locations.GetLocationsAsync(2))).Single().Name);
                Assert.Equal("lobby", (await Read<List<Tag>>(tags, tags.GetTagsAsync())).Single().Name);
                Assert.Equal("installer@example.test", (await Read<User>(users, users.GetCurrentUserAsync())).Email);
                Assert.Equal(token, options.AuthenticationToken.AccessToken);

                Assert.Equal("1.0.0", (string)(await Read<JObject>(accounts, accounts.GetVersionAsync()))["version"]);
                (await accounts.LogoutAsync()).EnsureSuccessStatusCode();
                Assert.Null(options.AuthenticationToken.AccessToken);
            }
        }

        [Fact]
        public async Task CloudUnitIsRegisteredUpdatedGivenAWarrantyAndDeleted()
        {
            using (var units = new UnitsApiClient(CloudOptions()))
            {
                var sink = await Read<JObject>(units, units.RegisterUnitAsync(new Valrator.Libraries.WebApi.CloudApi.RegisterUnitDto { SerialNumber = "VS-1001", ModelName = "APS7", AccountId = 2 }));
                Assert.Equal(_server.SinkUri.ToString(), (string)sink["value"]);
                var fields = await Read<UnitFields>(units, units.GetUnitFieldsAsync("VS-1001"));
                Assert.Equal(2, fields.AccountId);

                await Read<JObject>(units, units.UpdateUnitAsync(fields.UnitId, new UpdateUnitDto { Name = "Gate recorder", LocationId = 2 }));
                Assert.Equal("Gate recorder", (string)(await Read<JObject>(units, units.GetUnitAsync(2, "VS-1001")))["name"]);

                var expiry = new DateTime(2030, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                var warranty = await Read<UnitFields>(units, units.UpdateUnitWarranty("VS-1001", new UnitWarrantyDto { UnitKey = "VS-1001", WarrantyExpiration = expiry }));
                Assert.Equal(expiry, warranty.WarrantyExpiration);

                await units.EnsureSuccessResponse(units.DeleteUnitAsync(fields.UnitId));
                Assert.Equal(HttpStatusCode.NotFound, (await units.GetUnitAsync("VS-1001")).StatusCode);
            }
        }

        [Fact]
        public async Task CloudSetupRegistersAUnitWithANewUnpaidAccountAndServesAppFiles()
        {
            var options = new WebApiClientOptions { ApiUri = _server.CloudUri };
            using (var registration = new RegistrationApiClient(options))
            using (var setup = new CloudSetupApiClient(options))
            {
                var result = await Read<SetupRegistrationResultDto>(registration, registration.PostRegisterAsync(new SetupRegistrationDto
                {
                    UnitModelName = "APS7",
                    UnitSerialNumber = "VS-2001",
                    RegistrationAccount = new Account { Name = "New Site" },
                    RegistrationUser = new User { Email = "owner@example.test" }
                }));
                Assert.True(result.Success, string.Join(" ", result.Errors));
                Assert.False(result.RegisteredAccount.Subscription.IsValid);
                Assert.Equal("VS-2001", result.UnitFields.UnitKey);

                var file = (await Read<List<SetupApplicationFileDto>>(setup, setup.GetSetupAppFilesAsync())).Single();
                using (var content = await setup.EnsureSuccessResponse(setup.GetSetupAppFileAsync(file.Id)))
                    Assert.Equal("agent", await content.Content.ReadAsStringAsync());
            }
        }

        [Fact]
        public async Task BearerTokenIsRenewedWhenAboutToExpireOrRefusedWith401()
        {
            var options = CloudOptions();
            using (var accounts = new AccountsApiClient(options))
            {
                await Read<Account>(accounts, accounts.GetCurrentAccountAsync());
                var first = options.AuthenticationToken.AccessToken;

                options.AuthenticationToken.Expires = DateTime.UtcNow.AddSeconds(30);
                await Read<Account>(accounts, accounts.GetCurrentAccountAsync());
                Assert.NotEqual(first, options.AuthenticationToken.AccessToken);

                options.AuthenticationToken.AccessToken = "no-longer-known";
                Assert.Equal(1, (await Read<Account>(accounts, accounts.GetCurrentAccountAsync())).AccountId);
                Assert.NotEqual("no-longer-known", options.AuthenticationToken.AccessToken);
            }
        }

        [Fact]
        public async Task SinkUnitReadsSettingsAndAccountAndSendsUnitAlertAndPing()
        {
            var options = SinkOptions();
            using (var settings = new SettingsApiClient(options))
            using (var account = new AccountApiClient(options))
            using (var unit = new SinkUnitApiClient(options))
            using (var alerts = new AlertApiClient(options))
            using (var license = new LicenseApiClient(options))
            using (var ping = new PingApiClient(options))
            using (var setup = new Valrator.Libraries.WebApi.SinkApi.SetupApiClient(options))
            {
                Assert.Equal(_server.SinkUri, (await Read<MonitorAgentSettings>(settings, settings.GetSettingsAsync("VS-0001"))).SinkApiUri);
                Assert.False((await Read<Account>(account, account.GetAccountAsync("VS-0001"))).Subscription.IsPaid);

                await unit.EnsureSuccessResponse(unit.UpdateAsync("VS-0001", NewUnit("VS-0001", "APS7")));
                Assert.Equal(1, (await Read<UnitFields>(unit, unit.GetUnitFieldsAsync("VS-0001"))).UnitId);
                await alerts.EnsureSuccessResponse(alerts.CreateAlertAsync("VS-0001", new Alert { AlertTypeId = AlertType.DiskHealth.AlertTypeId, Message = "Disk 2 failed" }));
                // No licence is issued by the stand-in: the refusal path.
                Assert.Equal(HttpStatusCode.NotFound, (await license.GetLicenseAsync("VS-0001")).StatusCode);
                await ping.EnsureSuccessResponse(ping.PingAsync("VS-0001"));

                Assert.Equal("1.0.0", (string)(await Read<JObject>(setup, setup.GetSetupVersionAsync()))["version"]);
                Assert.Equal("1.0.0", (string)(await Read<JObject>(setup, setup.GetVersionAsync()))["version"]);
                await setup.EnsureSuccessResponse(setup.LogoutAsync());
            }
        }

        [Fact]
        public async Task SinkManageTaskGoesFromScheduledThroughStartUploadToComplete()
        {
            using (var tasks = new ManageTaskApiClient(SinkOptions()))
            {
                var task = await Read<ManageTaskInstanceDto>(tasks, tasks.GetScheduledTaskAsync("VS-0001"));
                Assert.Equal("Collect logs", task.ManageTaskName);
                Assert.Equal(ManageTaskStatus.Executing, (await Read<ManageTaskInstanceDto>(tasks, tasks.StartTaskAsync("VS-0001", task))).Status);

                using (var file = await tasks.EnsureSuccessResponse(tasks.GetTaskFileAsync("VS-0001", task.ManageTaskFiles.Single())))
                    Assert.Equal("collect logs", await file.Content.ReadAsStringAsync());

                task.OutputFiles = new List<ManageTaskFile> { new ManageTaskFile { FileName = "out.txt", ContentBytes = Encoding.UTF8.GetBytes("done") } };
                await tasks.EnsureSuccessResponse(tasks.UploadTaskFileAsync("VS-0001", task));
                task.Status = ManageTaskStatus.Succeeded;
                var done = await Read<ManageTaskInstanceDto>(tasks, tasks.CompleteTaskAsync("VS-0001", task));
                Assert.Equal(ManageTaskStatus.Succeeded, done.Status);
                Assert.Equal("done", Encoding.UTF8.GetString(done.OutputFiles.Single().ContentBytes));
                Assert.Equal(HttpStatusCode.NoContent, (await tasks.GetScheduledTaskAsync("VS-0001")).StatusCode);
            }
        }

        [Fact]
        public async Task CylanceSignsInAndPagesDevicesAndDeviceThreats()
        {
            using (var cylance = new CylanceApiClient(Options(_server.CylanceUri, "cylance-app", "cylance-secret")))
            {
                var devices = await Read<GetDevicesResponse>(cylance, cylance.GetDevicesAsync(new GetDevicesRequest { QueryOptions = new QueryOptions { PageNumber = 2, PageSize = 1 } }));
                Assert.Equal(2, devices.Total);
                Assert.Equal("D-2", devices.Data.Single().SerialNumber);
                var threats = await Read<GetDeviceThreatsResponse>(cylance, cylance.GetDeviceThreatsAsync(new GetDeviceThreatsRequest { SerialNumber = "D-1" }));
                Assert.Equal("bad.exe", threats.Data.Single().ThreatName);
            }
        }

        [Fact]
        public async Task RecaptchaResponseTokenVerifiesOnceAndIsThenRefused()
        {
            string token;
            using (var widget = new HttpClient())
                token = (string)JObject.Parse(await (await widget.PostAsync(new Uri(_server.RecaptchaUri, "widget/solve"), null)).Content.ReadAsStringAsync())["token"];

            await RecaptchaHelper.EnsureResponseTokenIsValid("site-secret", token, _server.RecaptchaUri);
            var refused = await Assert.ThrowsAsync<Exception>(() => RecaptchaHelper.EnsureResponseTokenIsValid("site-secret", token, _server.RecaptchaUri));
            Assert.Contains("invalid-input-response", refused.Message);
        }

        [Fact]
        public async Task ErrorAnswersReachTheCallerAsTheExceptionsItsCodeExpects()
        {
            // 400 from a token endpoint: bad credentials.
            using (var accounts = new AccountsApiClient(CloudOptions("wrong")))
                Assert.Contains("invalid credentials", (await Assert.ThrowsAsync<AuthenticationException>(() => accounts.GetCurrentAccountAsync())).Message);
            using (var cylance = new CylanceApiClient(Options(_server.CylanceUri, "cylance-app", "wrong")))
                await Assert.ThrowsAsync<AuthenticationException>(() => cylance.GetThreatsAsync());

            // 503: Cylance's token request, and a sink answer checked by EnsureSuccessResponse.
            using (var cylance = new CylanceApiClient(Options(_server.CylanceUri, "cylance-app", "cylance-secret")))
            using (var ping = new PingApiClient(SinkOptions()))
            {
                await ping.EnsureSuccessResponse(ping.PingAsync("VS-0001"));
                try
                {
                    SetUnavailable(StandInServer.Cylance, true);
                    SetUnavailable(StandInServer.Sink, true);
                    await Assert.ThrowsAsync<ServiceUnavailableException>(() => cylance.GetThreatsAsync());
                    var error = await Assert.ThrowsAsync<HttpRequestException>(() => ping.EnsureSuccessResponse(ping.PingAsync("VS-0001")));
                    Assert.Contains("service unavailable", error.Message);
                }
                finally
                {
                    SetUnavailable(StandInServer.Cylance, false);
                    SetUnavailable(StandInServer.Sink, false);
                }
            }
        }

        /// <summary>A unit with the members its JSON form requires.</summary>
        private static Unit NewUnit(string unitKey, string modelName) => new Unit
        {
            UnitKey = unitKey,
            SerialNumber = unitKey,
            ModelName = modelName,
            Name = unitKey,
            Manufacturer = "Valrator",
            MachineName = "recorder",
            OperatingSystem = "Linux",
            TimeZone = "UTC",
            Bios = "1.0",
            Memory = new Memory { Name = "DIMM" },
            PowerSupplies = new List<PowerSupply>(),
            Disks = new List<Disk>(),
            Volumes = new List<Volume>()
        };
    }
}
