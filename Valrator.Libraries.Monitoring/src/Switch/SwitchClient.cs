/*
 * Sends management reads and commands to a network switch over one of two transports: an HTTP API
 * or a UDP bridge client, chosen once when the object is built. The parameterless constructor uses
 * HTTP only when all four Switch app settings are present, and otherwise opens a bridge client;
 * the Uri constructors always use HTTP. Each public operation branches on useHttp. The HTTP branch
 * wraps the shared HttpClient in a per-call API client, checks the status code and deserializes
 * the body. The bridge branch wraps the shared bridge client in a per-call repository and runs it
 * to completion through AsyncContext.Run. Dispose releases whichever transport was created and
 * nulls its field.
 */
using Newtonsoft.Json;
using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.Model;
using Valrator.Libraries.Switch;
using Valrator.Libraries.Switch.Bridge;
using Valrator.Libraries.Switch.Model;
using Valrator.Libraries.Switch.SwitchApi;
using System;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Threading;
using System.Threading.Tasks;

namespace Valrator.Libraries.Monitoring.Switch
{
    /// <summary>
    /// Holds one long-lived transport per instance and shares it across all operations, so one
    /// instance serves many calls and should be disposed once at the end.
    /// </summary>
    public class SwitchClient : IDisposable
    {
        /// <summary>
        /// A single static logger shared by all instances; only the parameterless constructor
        /// writes to it.
        /// </summary>
        private static readonly Logger log = Logger.GetCurrentClassLogger();
        
        /// <summary>
        /// Built-in fallback credentials used by the Uri-only constructor, with realm "switch", the
        /// same realm the username/password overload uses.
        /// </summary>
        private static readonly NetworkCredential defaultCredentials = new NetworkCredential("admin", "admin", "switch");
        /// <summary>
        /// Fixed at construction and read by every operation to pick a transport; when true only
        /// httpClient is set, when false only udpClient is set.
        /// </summary>
        private readonly bool useHttp;
        /// <summary>
        /// Shared by every HTTP call; created with disposeHandler true, so disposing it also
        /// releases the handler and its credential cache.
        /// </summary>
        private HttpClient httpClient;
        /// <summary>
        /// Opened once in the parameterless constructor and handed to each repository; only set
        /// when the app settings are incomplete.
        /// </summary>
        private SwitchBridgeClient udpClient;
        /// <summary>
        /// Guards Dispose(bool) so a second Dispose call does nothing.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Builds the client from app settings alone. Callers cannot tell from outside which
        /// transport was chosen.
        /// </summary>
        public SwitchClient()
        {
            // Missing keys come back as null, and IsNullOrEmpty below treats null and empty the
            // same way.
            string uri = ConfigurationManager.AppSettings["SwitchUri"];
            string username = ConfigurationManager.AppSettings["SwitchUser"];
            string password = ConfigurationManager.AppSettings["SwitchPass"];
            string realm = ConfigurationManager.AppSettings["SwitchRealm"];

            // All four settings must be non-empty for HTTP. For example, if SwitchUri and
            // SwitchUser are set but SwitchRealm is missing, the client falls through to the UDP
            // bridge.
            if (!string.IsNullOrEmpty(uri) && !string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password) && !string.IsNullOrEmpty(realm))
            {
                useHttp = true;
                // Throws UriFormatException if the configured value is not an absolute URI, so a
                // malformed setting fails construction instead of falling back to the bridge.
                Uri baseAddress = new Uri(uri);
                NetworkCredential credentials = new NetworkCredential(username, password, realm);
                // Logs the address, user name and realm; the password is not included in the
                // message.
                log.Log(LogLevel.INFO, $"SwitchApi: {baseAddress} - {credentials.UserName} ({credentials.Domain})");
                httpClient = CreateHttpClient(baseAddress, credentials);
            }
            else
            {
                // The bridge client is opened here, before any call, so later operations assume it
                // is ready to use.
                udpClient = new SwitchBridgeClient();
                udpClient.Open();
            }
        }

        /// <summary>
        /// Chains to the credential overload with the static default credentials, so the same null
        /// checks apply.
        /// </summary>
        public SwitchClient(Uri uri) : this(uri, defaultCredentials) { }
        
        /// <summary>
        /// The realm is always "switch" for this overload; use the NetworkCredential overload to
        /// pass a different realm.
        /// </summary>
        public SwitchClient(Uri uri, string username, string password) : this(uri, new NetworkCredential(username, password, "switch")) { }

        /// <summary>
        /// Always uses HTTP; udpClient stays null for instances built this way.
        /// </summary>
        public SwitchClient(Uri uri, NetworkCredential credentials)
        {
            // Both checks run before any client is created, so a failed argument leaves nothing to
            // dispose.
            if (uri == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }
            if (credentials == null)
            {
                throw new ArgumentNullException(nameof(credentials));
            }

            useHttp = true;
            httpClient = CreateHttpClient(uri, credentials);
        }

        /// <summary>
        /// Reads the switch overview. Any non-success status throws HttpRequestException from
        /// EnsureSuccessStatusCode.
        /// </summary>
        public async Task<Overview> GetOverviewAsync(CancellationToken cancelToken = default(CancellationToken))
        {
            if (useHttp)
            {
                HttpResponseMessage response = null;
                // The API client is disposed before the response body is read; only the response
                // object is kept past the using block.
                using (var client = new OverviewApiClient(httpClient))
                {
                    response = await client.GetOverviewAsync(cancelToken);
                }
                response.EnsureSuccessStatusCode();
                // ReadAsAsync deserializes the body with the System.Net.Http.Formatting
                // formatters, which pick a formatter from the response content type.
                return await response.Content.ReadAsAsync<Overview>();
            }
            else
            {
                // AsyncContext.Run blocks the calling thread on a private single-threaded context
                // until the repository task finishes, then returns its result. This branch
                // therefore completes synchronously even though the method is async, and the
                // cancellation token is not passed on this path.
                return Nito.AsyncEx.AsyncContext.Run(async () =>
                {
                    using (OverviewApiRepository repo = new OverviewApiRepository(udpClient))
                    {
                        return await repo.GetOverview();
                    }
                });
            }
        }

        /// <summary>
        /// Unlike most reads, this returns null when the switch answers 400 Bad Request, so callers
        /// must handle a null container.
        /// </summary>
        public async Task<LldpNeighborsContainer> GetLldpNeighborsAsync(CancellationToken cancelToken = default(CancellationToken))
        {
            if (useHttp)
            {
                HttpResponseMessage response = null;
                using (var client = new LldpNeighborsApiClient(httpClient))
                {
                    response = await client.GetLldpNeighborsAsync(cancelToken);
                }
                // A 400 response is turned into null before EnsureSuccessStatusCode, so only other
                // error codes throw.
                if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    return null;
                }
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsAsync<LldpNeighborsContainer>();
            }
            else
            {
                return Nito.AsyncEx.AsyncContext.Run(async () =>
                {
                    using (LldpNeighborsApiRepository repo = new LldpNeighborsApiRepository(udpClient))
                    {
                        return await repo.GetLldpNeighbors();
                    }
                });
            }
        }

        /// <summary>
        /// Like the LLDP read, this returns null on 400 Bad Request and throws on every other
        /// non-success status.
        /// </summary>
        public async Task<MacTableContainer> GetMacTableAsync(CancellationToken cancelToken = default(CancellationToken))
        {
            if (useHttp)
            {
                HttpResponseMessage response = null;
                using (var client = new MacTableApiClient(httpClient))
                {
                    response = await client.GetMacTableAsync(cancelToken);
                }
                if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    return null;
                }
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsAsync<MacTableContainer>();
            }
            else
            {
                return Nito.AsyncEx.AsyncContext.Run(async () =>
                {
                    using (MacTableApiRepository repo = new MacTableApiRepository(udpClient))
                    {
                        return await repo.GetMacTable();
                    }
                });
            }
        }

        /// <summary>
        /// Reads PoE cable data; a non-success status throws instead of returning null.
        /// </summary>
        public async Task<PoECable> GetPoECableAsync(CancellationToken cancelToken = default(CancellationToken))
        {
            if (useHttp)
            {
                HttpResponseMessage response = null;
                using (var client = new PoECableApiClient(httpClient))
                {
                    response = await client.GetPoECableAsync(cancelToken);
                }
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsAsync<PoECable>();
            }
            else
            {
                return Nito.AsyncEx.AsyncContext.Run(async () =>
                {
                    using (PoECableApiRepository repo = new PoECableApiRepository(udpClient))
                    {
                        return await repo.GetPoECable();
                    }
                });
            }
        }

        /// <summary>
        /// Reads the switch's HTTPS settings using the same pattern as the other single-object
        /// reads.
        /// </summary>
        public async Task<Https> GetHttpsAsync(CancellationToken cancelToken = default(CancellationToken))
        {
            if (useHttp)
            {
                HttpResponseMessage response = null;
                using (var client = new HttpsApiClient(httpClient))
                {
                    response = await client.GetHttpsAsync(cancelToken);
                }
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsAsync<Https>();
            }
            else
            {
                return Nito.AsyncEx.AsyncContext.Run(async () =>
                {
                    using (HttpsApiRepository repo = new HttpsApiRepository(udpClient))
                    {
                        return await repo.GetHttps();
                    }
                });
            }
        }

        /// <summary>
        /// Reads the network settings. GetSwitchIPAddressAsync and the static GetSwitchIPAddress
        /// build on this call.
        /// </summary>
        public async Task<Network> GetNetworkAsync(CancellationToken cancelToken = default(CancellationToken))
        {
            if (useHttp)
            {
                HttpResponseMessage response = null;
                using (var client = new NetworkApiClient(httpClient))
                {
                    response = await client.GetNetworkAsync(cancelToken);
                }
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsAsync<Network>();
            }
            else
            {
                return Nito.AsyncEx.AsyncContext.Run(async () =>
                {
                    using (NetworkApiRepository repo = new NetworkApiRepository(udpClient))
                    {
                        return await repo.GetNetwork();
                    }
                });
            }
        }

        /// <summary>
        /// Writes a network configuration. The HTTP path maps to SetConfigurationAsync on the same
        /// API client type used for reads.
        /// </summary>
        public async Task SetNetworkAsync(Libraries.Switch.Model.Configuration configuration, CancellationToken cancelToken = default(CancellationToken))
        {
            if (useHttp)
            {
                HttpResponseMessage response = null;
                using (var client = new NetworkApiClient(httpClient))
                {
                    response = await client.SetConfigurationAsync(configuration, cancelToken);
                }
                response.EnsureSuccessStatusCode();
            }
            else
            {
                // The void overload of AsyncContext.Run waits for the write to finish before the
                // method returns, so any repository exception surfaces here.
                Nito.AsyncEx.AsyncContext.Run(async () =>
                {
                    using (NetworkApiRepository repo = new NetworkApiRepository(udpClient))
                    {
                        await repo.SetConfiguration(configuration);
                    }
                });
            }
        }

        /// <summary>
        /// Reads camera-defense settings; whitelist violations come from the same API client and
        /// repository types, via GetWhitelistViolationsAsync.
        /// </summary>
        public async Task<CameraDefense> GetCameraDefenseAsync(CancellationToken cancelToken = default(CancellationToken))
        {
            if (useHttp)
            {
                HttpResponseMessage response = null;
                using (var client = new CameraDefenseApiClient(httpClient))
                {
                    response = await client.GetCameraDefenseAsync(cancelToken);
                }
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsAsync<CameraDefense>();
            }
            else
            {
                return Nito.AsyncEx.AsyncContext.Run(async () =>
                {
                    using (CameraDefenseApiRepository repo = new CameraDefenseApiRepository(udpClient))
                    {
                        return await repo.GetCameraDefense();
                    }
                });
            }
        }

        /// <summary>
        /// Reads admin data through the admin API client, which also backs the user, password,
        /// register and device-control operations below.
        /// </summary>
        public async Task<Admin> GetAdminAsync(CancellationToken cancelToken = default(CancellationToken))
        {
            if (useHttp)
            {
                HttpResponseMessage response = null;
                using (var client = new AdminApiClient(httpClient))
                {
                    response = await client.GetAdminAsync(cancelToken);
                }
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsAsync<Admin>();
            }
            else
            {
                return Nito.AsyncEx.AsyncContext.Run(async () =>
                {
                    using (AdminApiRepository repo = new AdminApiRepository(udpClient))
                    {
                        return await repo.GetAdmin();
                    }
                });
            }
        }

        /// <summary>
        /// Reads whitelist violations through the camera-defense API client on HTTP and the
        /// camera-defense repository on the bridge.
        /// </summary>
        public async Task<WhitelistViolations> GetWhitelistViolationsAsync(CancellationToken cancelToken = default(CancellationToken))
        {
            if (useHttp)
            {
                HttpResponseMessage response = null;
                using (var client = new CameraDefenseApiClient(httpClient))
                {
                    response = await client.GetWhitelistViolationsAsync(cancelToken);
                }
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsAsync<WhitelistViolations>();
            }
            else
            {
                return Nito.AsyncEx.AsyncContext.Run(async () =>
                {
                    using (CameraDefenseApiRepository repo = new CameraDefenseApiRepository(udpClient))
                    {
                        return await repo.GetWhitelistViolations();
                    }
                });
            }
        }

        /// <summary>
        /// Returns the audit log as a raw string rather than a typed model. A null startTime is
        /// passed through unchanged on both paths.
        /// </summary>
        public async Task<string> GetAuditLogsAsync(DateTime? startTime, CancellationToken cancelToken = default(CancellationToken))
        {
            if (useHttp)
            {
                HttpResponseMessage response = null;
                // The start time travels in a DTO on HTTP but as a plain argument on the bridge.
                GetAuditLogsDto getAuditLogsDto = new GetAuditLogsDto() { StartTime = startTime };
                using (var client = new AdminApiClient(httpClient))
                {
                    response = await client.GetAuditLogsAsync(getAuditLogsDto, cancelToken);
                }
                response.EnsureSuccessStatusCode();
                // The body is read as text without deserialization, so its format is whatever the
                // switch sends.
                return await response.Content.ReadAsStringAsync();
            }
            else
            {
                return Nito.AsyncEx.AsyncContext.Run(async () =>
                {
                    using (AdminApiRepository repo = new AdminApiRepository(udpClient))
                    {
                        return await repo.GetAuditLogs(startTime);
                    }
                });
            }
        }

        // Obtains the Switch's IP Address for access
        public async Task<IPAddress> GetSwitchIPAddressAsync(CancellationToken cancelToken = default(CancellationToken))
        {
            // Uses whichever transport this instance was built with. Any exception from
            // GetNetworkAsync propagates unchanged.
            Network network = await GetNetworkAsync(cancelToken);
            // IPAddress.Parse throws FormatException for text that is not an address and
            // ArgumentNullException for a null IP. A null Configuration throws
            // NullReferenceException.
            return IPAddress.Parse(network.Configuration.IP);
        }

        /// <summary>
        /// Reads the media watcher settings; the matching write is SetMediaWatcherAsync.
        /// </summary>
        public async Task<MediaWatcher> GetMediaWatcherAsync(CancellationToken cancelToken = default(CancellationToken))
        {
            if (useHttp)
            {
                HttpResponseMessage response = null;
                using (var client = new MediaWatcherApiClient(httpClient))
                {
                    response = await client.GetMediaWatcherAsync(cancelToken);
                }
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsAsync<MediaWatcher>();
            }
            else
            {
                return Nito.AsyncEx.AsyncContext.Run(async () =>
                {
                    using (MediaWatcherApiRepository repo = new MediaWatcherApiRepository(udpClient))
                    {
                        return await repo.GetMediaWatcher();
                    }
                });
            }
        }

        /// <summary>
        /// Sends the media watcher object as given; nothing in this method checks it before the
        /// call.
        /// </summary>
        public async Task SetMediaWatcherAsync(MediaWatcher mediaWatcher, CancellationToken cancelToken = default(CancellationToken))
        {
            if (useHttp)
            {
                HttpResponseMessage response = null;
                using (var client = new MediaWatcherApiClient(httpClient))
                {
                    response = await client.SetMediaWatcherAsync(mediaWatcher, cancelToken);
                }
                response.EnsureSuccessStatusCode();
            }
            else
            {
                Nito.AsyncEx.AsyncContext.Run(async () =>
                {
                    using (MediaWatcherApiRepository repo = new MediaWatcherApiRepository(udpClient))
                    {
                        await repo.SetMediaWatcher(mediaWatcher);
                    }
                });
            }
        }

        /// <summary>
        /// Changes a switch password. On HTTP the DTO is sent as is.
        /// </summary>
        public async Task ChangePasswordAsync(ChangeSwitchPasswordDto changeSwitchPasswordDto, CancellationToken cancelToken = default(CancellationToken))
        {
            if (useHttp)
            {
                HttpResponseMessage response = null;
                using (var client = new AdminApiClient(httpClient))
                {
                    response = await client.ChangePasswordAsync(changeSwitchPasswordDto, cancelToken);
                }
                response.EnsureSuccessStatusCode();
            }
            else
            {
                Nito.AsyncEx.AsyncContext.Run(async () =>
                {
                    using (AdminApiRepository repo = new AdminApiRepository(udpClient))
                    {
                        // Copies the DTO's user name, current password and new password into the
                        // bridge's Security model.
                        await repo.ChangePassword(new Valrator.Libraries.Switch.Model.Security() { Username = changeSwitchPasswordDto.Username, Password = changeSwitchPasswordDto.Password, NewPassword = changeSwitchPasswordDto.NewPassword });
                    }
                });
            }
        }

        /// <summary>
        /// Registers a machine with the switch. The bridge path copies all five DTO fields into a
        /// Register model.
        /// </summary>
        public async Task RegisterAsync(RegisterDto registerDto, CancellationToken cancelToken = default(CancellationToken))
        {
            if (useHttp)
            {
                HttpResponseMessage response = null;
                using (var client = new AdminApiClient(httpClient))
                {
                    response = await client.RegisterAsync(registerDto, cancelToken);
                }
                response.EnsureSuccessStatusCode();
            }
            else
            {
                Nito.AsyncEx.AsyncContext.Run(async () =>
                {
                    using (AdminApiRepository repo = new AdminApiRepository(udpClient))
                    {
                        await repo.Register(new Valrator.Libraries.Switch.Model.Register()
                        {
                            Id = registerDto.Id,
                            MachineName = registerDto.MachineName,
                            MacAddress = registerDto.MacAddress,
                            IPAddress = registerDto.IPAddress,
                            SerialNumber = registerDto.SerialNumber
                        });
                    }
                });
            }
        }

        /// <summary>
        /// Takes the same DTO as RegisterAsync, but the bridge path copies only Id, so the other
        /// fields are ignored there.
        /// </summary>
        public async Task UnregisterAsync(RegisterDto registerDto, CancellationToken cancelToken = default(CancellationToken))
        {
            if (useHttp)
            {
                HttpResponseMessage response = null;
                using (var client = new AdminApiClient(httpClient))
                {
                    response = await client.UnregisterAsync(registerDto, cancelToken);
                }
                response.EnsureSuccessStatusCode();
            }
            else
            {
                Nito.AsyncEx.AsyncContext.Run(async () =>
                {
                    using (AdminApiRepository repo = new AdminApiRepository(udpClient))
                    {
                        await repo.Unregister(new Valrator.Libraries.Switch.Model.Register()
                        {
                            Id = registerDto.Id
                        });
                    }
                });
            }
        }

        /// <summary>
        /// Adds a switch user. The bridge path copies only the user name and password into a
        /// Security model.
        /// </summary>
        public async Task AddUserAsync(AddUserDto addUserDto, CancellationToken cancelToken = default(CancellationToken))
        {
            if (useHttp)
            {
                HttpResponseMessage response = null;
                using (var client = new AdminApiClient(httpClient))
                {
                    response = await client.AddUserAsync(addUserDto, cancelToken);
                }
                response.EnsureSuccessStatusCode();
            }
            else
            {
                Nito.AsyncEx.AsyncContext.Run(async () =>
                {
                    using (AdminApiRepository repo = new AdminApiRepository(udpClient))
                    {
                        await repo.AddUser(new Valrator.Libraries.Switch.Model.Security() { Username = addUserDto.Username, Password = addUserDto.Password });
                    }
                });
            }
        }

        /// <summary>
        /// Deletes a switch user. Only the user name is sent on the bridge path.
        /// </summary>
        public async Task DeleteUserAsync(DeleteUserDto deleteUserDto, CancellationToken cancelToken = default(CancellationToken))
        {
            if (useHttp)
            {
                HttpResponseMessage response = null;
                using (var client = new AdminApiClient(httpClient))
                {
                    response = await client.DeleteUserAsync(deleteUserDto, cancelToken);
                }
                response.EnsureSuccessStatusCode();
            }
            else
            {
                Nito.AsyncEx.AsyncContext.Run(async () =>
                {
                    using (AdminApiRepository repo = new AdminApiRepository(udpClient))
                    {
                        await repo.DeleteUser(new Valrator.Libraries.Switch.Model.Security() { Username = deleteUserDto.Username });
                    }
                });
            }
        }

        /// <summary>
        /// Asks the switch to reset to factory defaults; the call returns once the request
        /// succeeds, not once the switch has finished resetting.
        /// </summary>
        public async Task ResetToFactoryDefaultAsync(CancellationToken cancelToken = default(CancellationToken))
        {
            if (useHttp)
            {
                HttpResponseMessage response = null;
                using (var client = new AdminApiClient(httpClient))
                {
                    response = await client.ResetToFactoryDefaultAsync(cancelToken);
                }
                response.EnsureSuccessStatusCode();
            }
            else
            {
                Nito.AsyncEx.AsyncContext.Run(async () =>
                {
                    using (AdminApiRepository repo = new AdminApiRepository(udpClient))
                    {
                        await repo.ResetToFactoryDefault();
                    }
                });
            }
        }

        /// <summary>
        /// Asks the switch to reboot. As with the reset, success here means the request was
        /// accepted.
        /// </summary>
        public async Task RebootAsync(CancellationToken cancelToken = default(CancellationToken))
        {
            if (useHttp)
            {
                HttpResponseMessage response = null;
                using (var client = new AdminApiClient(httpClient))
                {
                    response = await client.RebootAsync(cancelToken);
                }
                response.EnsureSuccessStatusCode();
            }
            else
            {
                Nito.AsyncEx.AsyncContext.Run(async () =>
                {
                    using (AdminApiRepository repo = new AdminApiRepository(udpClient))
                    {
                        await repo.Reboot();
                    }
                });
            }
        }

        /// <summary>
        /// Follows the standard dispose pattern: release managed resources, then tell the GC no
        /// finalization is needed.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Builds a temporary client from app settings, so it uses whichever transport those
        /// settings select. It returns IPAddress.Any when an InvalidOperationException is thrown.
        /// Other exceptions propagate, including HttpRequestException on a bad status and
        /// FormatException on an unparsable IP.
        /// </summary>
        public static async Task<System.Net.IPAddress> GetSwitchIPAddress(CancellationToken cancelToken = default(CancellationToken))
        {
            // IPAddress.Any is the fallback value that callers can test for when the lookup
            // failed.
            var switchIP = IPAddress.Any;

            try
            {

                // The using block disposes the temporary client, and its transport, even when the
                // lookup throws.
                using (var switchClient = new Monitoring.Switch.SwitchClient())
                {
                    var network = await switchClient.GetNetworkAsync(cancelToken);
                    switchIP = System.Net.IPAddress.Parse(network.Configuration.IP);
                }
            }
            catch (System.InvalidOperationException)
            {
            }

            return switchIP;
        }
        public static NetworkInterface GetU1Interface()
        {
            // SingleOrDefault returns null when no interface description contains both substrings,
            // and throws InvalidOperationException when more than one does. The match is
            // case-sensitive.
            return NetworkInterface.GetAllNetworkInterfaces().SingleOrDefault(n => n.Description.Contains("Intel") && n.Description.Contains("Gigabit Network"));
        }

        /// <summary>
        /// Only the transport chosen at construction is released, because the other field is always
        /// null. Setting disposed at the end makes repeat calls no-ops.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    if (useHttp)
                    {
                        // The empty using block disposes httpClient on exit; a null field would
                        // simply be skipped. Because the handler was passed with disposeHandler
                        // true, this also disposes the handler.
                        using (httpClient)
                        {

                         }
                        // Clearing the field drops the reference, so a later HTTP call on this
                        // instance fails on a null client.
                        httpClient = null;
                    }
                    else
                    {
                        // Same pattern for the bridge client: the empty block disposes it on exit.
                        using (udpClient)
                        {

                        }
                        udpClient = null;
                    }
                }
                disposed = true;
            }
        }

        /// <summary>
        /// Builds the one HttpClient per instance with Digest authentication scoped to the base
        /// address and a custom certificate check.
        /// </summary>
        private HttpClient CreateHttpClient(Uri baseAddress, NetworkCredential credentials)
        {
            // The credential cache answers only Digest challenges for URIs under baseAddress;
            // other schemes or hosts get no credentials from it.
            var credCache = new CredentialCache
            {
                { baseAddress, "Digest", credentials },
            };
            // WebRequestHandler is the .NET Framework handler that exposes
            // ServerCertificateValidationCallback per handler instead of process-wide.
            WebRequestHandler handler = new WebRequestHandler()
            {
                Credentials = credCache
            };
            // Accepts the certificate in two cases: when there are no policy errors at all, or
            // when the only error is a name mismatch and the subject starts with the given CN
            // prefix. Any other combination, such as a chain error together with a name mismatch,
            // is rejected, because the flags value then no longer equals
            // RemoteCertificateNameMismatch alone.
            handler.ServerCertificateValidationCallback += (sender, certificate, chain, sslPolicyErrors) =>
            {
                // Allow for the certificate to fail but where an IP is being used instead of the certificate name
                if (sslPolicyErrors == SslPolicyErrors.None ||
                    (sslPolicyErrors == SslPolicyErrors.RemoteCertificateNameMismatch &&
                     certificate.Subject.StartsWith("CN=Valrator Software API")))
                {
                    return true;
                }

                return false;
            };
            // ExpectContinue false sends bodies without waiting for a 100-continue reply.
            // ConnectionClose true adds Connection: close, so each request opens a new connection
            // instead of reusing one.
            return new HttpClient(handler, true)
            {
                BaseAddress = baseAddress,
                DefaultRequestHeaders =
                {
                    ExpectContinue = false,
                    ConnectionClose = true
                }
            };
        }
    }
}
