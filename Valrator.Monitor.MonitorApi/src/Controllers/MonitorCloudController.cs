/*
 * Exposes an authorized HTTP API that reads and changes the unit's cloud reporting, update and
 * proxy settings, and registers the unit with a cloud account. Most actions first await
 * EnsureMonitorAgentIsReadyAsync, then read or write the shared settings, account, unit-data and
 * certificate services. Actions that change settings build their response from the new values,
 * then start a background task that calls the inherited _reload delegate about 100 ms later.
 * Registration resolves a target API URI, either a named preset or a premise server whose
 * config.json names the API host, optionally pins that server's certificate by thumbprint, calls
 * the cloud units and accounts APIs, and only then stores the results locally. Failures are logged
 * at Fatal and surface as HttpResponseException, passing through the cloud's status code where one
 * was received.
 */
using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.CoreFramework.Helpers;
using Valrator.Libraries.Core.Services;
using Valrator.Libraries.Core.Settings;
using Valrator.Libraries.Model;
using Valrator.Libraries.Monitoring.Services;
using Valrator.Libraries.WebApi;
using Valrator.Libraries.WebApi.CloudApi;
using Valrator.Libraries.WebApi.MonitorApi;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;

namespace Valrator.Monitor.MonitorApi.Controllers
{
    /// <summary>
    /// Every action needs an authenticated caller, and all routes below are relative to
    /// api/monitorcloud.
    /// </summary>
    [Authorize]
    [RoutePrefix("api/monitorcloud")]
    public class MonitorCloudController : MonitorApiController
    {
        /// <summary>
        /// Each injected service is required; the constructor throws ArgumentNullException for any
        /// null one.
        /// </summary>
        private readonly IUnitKeyService _unitKeyService;
        private readonly ISettingsService _settingsService;
        private readonly ICloudApiClientService _cloudApiClientService;
        private readonly IUnitDataService _unitDataService;
        private readonly IAccountService _accountService;
        private readonly ICertificateService _certificateService;

        /// <summary>
        /// The reload delegate goes to the base class and is reached here through the inherited
        /// _reload field; the setting actions and RegisterUnit call it after replying.
        /// </summary>
        public MonitorCloudController(Logger logger, IAppStateService appStateService, IUnitKeyService unitKeyService, 
            ISettingsService settingsService, ICloudApiClientService cloudApiClientService, 
            IUnitDataService unitDataService, IAccountService accountService, ICertificateService certificateService, 
            Action reload) : base(logger, appStateService, reload)
        {
            _unitKeyService = unitKeyService ?? throw new ArgumentNullException("unitKeyService");
            _settingsService = settingsService ?? throw new ArgumentNullException("settingsService");
            _cloudApiClientService = cloudApiClientService ?? throw new ArgumentNullException("cloudApiClientService");
            _unitDataService = unitDataService ?? throw new ArgumentNullException("unitDataService");
            _accountService = accountService ?? throw new ArgumentNullException("accountService");
            _certificateService = certificateService ?? throw new ArgumentNullException("certificateService");
        }

        /// <summary>
        /// Returns account, provisioning flag, reporting, updating and proxy settings, plus the
        /// MonitorCloud alert log entries, because includeLogs defaults to true.
        /// </summary>
        [HttpGet]
        [Route]
        [ResponseType(typeof(MonitorCloudDataDto))]
        public async Task<IHttpActionResult> GetMonitorCloudData()
        {
            try
            {
                await EnsureMonitorAgentIsReadyAsync();

                var dataDto = GetMonitorCloudDataDto();

                return Ok(dataDto);
            }
            catch (Exception ex)
            {
                // The client only ever sees this fixed 500 text; the exception details go to the
                // log alone.
                _logger.Log(LogLevel.Fatal, ex, "Unable to get the MonitorCloud data.");

                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, "Unable to get the MonitorCloud data."));
            }
        }

        /// <summary>
        /// The {enabled:bool} route constraint means a segment that is not a boolean does not match
        /// this action at all.
        /// </summary>
        [HttpPut]
        [Route("enable/{enabled:bool}")]
        [ResponseType(typeof(MonitorCloudDataDto))]
        public async Task<IHttpActionResult> EnableMonitorCloud(bool enabled)
        {
            if (!ModelState.IsValid)
                return BadRequest(ModelState);

            try
            {
                await EnsureMonitorAgentIsReadyAsync();

                _logger.Log(LogLevel.Info, $"{(enabled ? "Enabling" : "Disabling")} MonitorCloud reporting.");

                _settingsService.MonitoringSettings.ReportingEnabled = enabled;

                // Enabling reporting forces updating on, while disabling reporting leaves updating
                // as it was; EnableCheckingForUpdates keeps the mirror rule, so reporting on
                // always comes with updating on when set through these two actions.
                if (enabled)
                    _settingsService.MonitoringSettings.UpdatingEnabled = true;

                // The unit status is set to ReportError on both enable and disable, before the
                // reload picks up the new settings.
                _unitDataService.SetStatus(UnitStatus.ReportError);

                // Logs are left out so the reply skips reading the alert log; the DTO already
                // shows the values assigned just above.
                var dataDto = GetMonitorCloudDataDto(false);

                // The task is not awaited, so Ok(dataDto) returns at once and _reload runs on a
                // pool thread after the delay; nothing here waits for or sees its outcome.
                var _ = Task.Run(async () => 
                {
                    // Pause for a response to be send back to the client first
                    await Task.Delay(TimeSpan.FromMilliseconds(100)).ConfigureAwait(false);

                    _reload();

                    return;
                });

                return Ok(dataDto);
            }
            catch(Exception ex)
            {
                _logger.Log(LogLevel.Fatal, ex, $"Unable to {(enabled ? "enable" : "disable")} MonitorCloud reporting.");

                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, $"Unable to {(enabled ? "enable" : "disable")} MonitorCloud reporting."));
            }
        }

        /// <summary>
        /// Same pattern as EnableMonitorCloud, with the dependency between the two flags applied in
        /// the opposite direction.
        /// </summary>
        [HttpPut]
        [Route("updates/{enabled:bool}")]
        [ResponseType(typeof(MonitorCloudDataDto))]
        public async Task<IHttpActionResult> EnableCheckingForUpdates(bool enabled)
        {
            if (!ModelState.IsValid)
                return BadRequest(ModelState);

            try
            {
                await EnsureMonitorAgentIsReadyAsync();

                _logger.Log(LogLevel.Info, $"{(enabled ? "Enabling" : "Disabling")} checking for updates.");

                _settingsService.MonitoringSettings.UpdatingEnabled = enabled;

                // Turning updates off also turns reporting off, since enabled is false here;
                // turning updates on leaves reporting unchanged.
                if(!enabled)
                    _settingsService.MonitoringSettings.ReportingEnabled = enabled;

                _unitDataService.SetStatus(UnitStatus.ReportError);

                var dataDto = GetMonitorCloudDataDto(false);

                var _ = Task.Run(async () =>
                {
                    // Pause for a response to be send back to the client first
                    await Task.Delay(TimeSpan.FromMilliseconds(100)).ConfigureAwait(false);

                    _reload();

                    return;
                });

                return Ok(dataDto);
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Fatal, ex, $"Unable to {(enabled ? "enable" : "disable")} checking for updates.");

                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, $"Unable to {(enabled ? "enable" : "disable")} checking for updates."));
            }
        }

        /// <summary>
        /// Sets or clears the outbound proxy that GetRegisterTargetUri and the reload later use.
        /// </summary>
        [HttpPut]
        [Route("proxy")]
        [ResponseType(typeof(MonitorCloudDataDto))]
        public async Task<IHttpActionResult> SetProxy([FromBody] string proxy)
        {
            if (!ModelState.IsValid)
                return BadRequest(ModelState);

            try
            {
                await EnsureMonitorAgentIsReadyAsync();

                // A null, empty or whitespace-only body becomes null, which clears the proxy; any
                // other value is stored trimmed of surrounding whitespace.
                proxy = !string.IsNullOrEmpty(proxy?.Trim()) ? proxy.Trim() : null;

                // A non-null value that does not parse as an absolute URI gives 400 before the
                // setting is touched.
                if (proxy != null && !Uri.TryCreate(proxy, UriKind.Absolute, out Uri _))
                    return BadRequest($"Proxy is invalid: {proxy}");
                
                _settingsService.MonitoringSettings.Proxy = proxy;

                _logger.Log(LogLevel.Info, $"Set the MonitorCloud proxy: {proxy}");

                var _ = Task.Run(async () =>
                {
                    // Pause for a response to be send back to the client first
                    await Task.Delay(TimeSpan.FromMilliseconds(100)).ConfigureAwait(false);

                    _reload();

                    return;
                });

                // Unlike the two toggle actions, the unit status is left unchanged here; the DTO
                // is built after the new proxy is stored.
                return Ok(GetMonitorCloudDataDto(false));
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Fatal, ex, "Unable to set the MonitorCloud proxy.");

                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, "Unable to set the MonitorCloud proxy."));
            }
        }

        /// <summary>
        /// Downloads the MonitorCloud alert log as a plain-text file named MonitorCloud.log.
        /// </summary>
        [HttpGet]
        [Route("logs")]
        [ResponseType(typeof(FileStreamActionResult))]
        public async Task<IHttpActionResult> GetMonitorCloudLogs()
        {
            try
            {
                await EnsureMonitorAgentIsReadyAsync();

                // The stream comes from the inherited GetAlertLogFileStream and is handed to
                // FileStreamActionResult to write out.
                return new FileStreamActionResult("MonitorCloud.log", MediaTypeHeaderValue.Parse("text/plain"), GetAlertLogFileStream("MonitorCloud"));
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Fatal, ex, "Unable to get the MonitorCloud logs.");

                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, "Unable to get the MonitorCloud logs."));
            }

        }

        /// <summary>
        /// Checks a premise URI or preset name before registration and, for https, returns the
        /// server's certificate so its thumbprint can be sent back to GetRegisterData and
        /// RegisterUnit; this action does not wait for the monitor agent.
        /// </summary>
        [HttpPut]
        [Route("register/uri")]
        [ResponseType(typeof(CheckUriDto))]
        public async Task<IHttpActionResult> CheckUri([FromBody] string monitorUri)
        {
            if (!ModelState.IsValid)
                return BadRequest(ModelState);

            // An empty or null body is rejected here, so the preset mapping of "" to Prod in
            // GetRegisterTargetUri is never reached from this action.
            if (string.IsNullOrEmpty(monitorUri))
                return BadRequest("The MonitorPremise URI must be specified.");

            try
            {
                Certificate cert = null;

                // Get the cert if an https URI was specified
                if (monitorUri.ToLower().StartsWith("https://"))
                {
                    // The https prefix test is case-insensitive, and the certificate is requested
                    // for everything after the eight characters of that prefix.
                    var httpsCert = _certificateService.GetHttpsCertificate(monitorUri.Substring("https://".Length));
                    if (httpsCert == null)
                    {
                        throw new InvalidOperationException("Unable to get the Monitor https certificate.");
                    }

                    // The raw certificate is wrapped in the Certificate model that CheckUriDto
                    // returns to the client.
                    cert = new Certificate(httpsCert);
                }

                // Get the registration target URI
                var _ = await GetRegisterTargetUri(targetUriAddress: monitorUri, certificateValidator: GetCertificateValidator(thumbprint: cert?.Thumbprint));

                // Reaching this line means GetRegisterTargetUri succeeded; its result is dropped
                // because the call only serves as a check that throws on a bad or unreachable
                // address. A preset name such as "prod" makes no network call, and for https the
                // validator pins the certificate just fetched, so a self-signed premise
                // certificate passes.
                var result = new CheckUriDto()
                {
                    Uri = monitorUri,
                    Certificate = cert
                };

                return Ok(result);
            }
            catch (HttpResponseException httpResponseEx)
            {
                // HttpResponseException already carries its status, 400 from GetRegisterTargetUri
                // or the cloud's own code, so it is logged and rethrown unchanged; only other
                // exceptions become a 500.
                _logger.Log(LogLevel.Fatal, httpResponseEx, $"{httpResponseEx.Response.StatusCode}: {httpResponseEx.Message}");

                throw;
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Fatal, ex, "Unable to check the Monitor URI.");

                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, "Unable to check the Monitor URI."));
            }
        }

        /// <summary>
        /// Returns the accounts reachable with the given credentials on the resolved cloud API; an
        /// id from this list can be passed as AccountId to RegisterUnit.
        /// </summary>
        [HttpPut]
        [Route("register/data")]
        [ResponseType(typeof(IList<Account>))]
        public async Task<IHttpActionResult> GetRegisterData(GetRegisterDataDto getRegisterDataDto)
        {
            if (!ModelState.IsValid)
                return BadRequest(ModelState);

            // Email and password are required; the premise URI may be empty, in which case the
            // Prod preset is used.
            if (getRegisterDataDto == null || string.IsNullOrEmpty(getRegisterDataDto.Email) || string.IsNullOrEmpty(getRegisterDataDto.Password))
                return BadRequest("The registration username and password must be specfied.");

            try
            {
                await EnsureMonitorAgentIsReadyAsync();

                // With no thumbprint the validator accepts only certificates without policy
                // errors; the same validator is used for URI resolution and the accounts client.
                var certificateValidator = GetCertificateValidator(getRegisterDataDto.Thumbprint);

                // Get the registration target URI
                var registerApiUri = await GetRegisterTargetUri(getRegisterDataDto.MonitorPremiseUri, certificateValidator);

                // Get the accounts
                var webApiClientOptions = new WebApiClientOptions()
                {
                    ApiUri = registerApiUri,
                    Username = getRegisterDataDto.Email,
                    Password = getRegisterDataDto.Password,
                    CertificateValidator = certificateValidator
                };

                // The client is disposed as soon as the accounts are read or a failure is thrown.
                using (var client = new Valrator.Libraries.WebApi.CloudApi.AccountsApiClient(webApiClientOptions))
                {
                    var getAccountsResponse = await client.GetAccountsDataAsync().ConfigureAwait(false);
                    if(!getAccountsResponse.IsSuccessStatusCode)
                    {
                        // The cloud's status code is passed through, with its response body as the
                        // error message.
                        throw new HttpResponseException(Request.CreateErrorResponse(getAccountsResponse.StatusCode, await getAccountsResponse.Content.ReadAsStringAsync()));
                    }

                    var accountItems = await getAccountsResponse.Content.ReadAsAsync<List<Account>>();

                    return Ok(accountItems);
                }
            }
            catch (HttpResponseException httpResponseEx)
            {
                _logger.Log(LogLevel.Fatal, httpResponseEx, $"{httpResponseEx.Response.StatusCode}: {httpResponseEx.Message}");

                throw;
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Fatal, ex, $"Unable to get the registration data.");

                // The friendlier message is chosen only by finding the text "invalid credentials"
                // in the exception message; any other failure gets the generic text.
                throw new HttpResponseException(
                    Request.CreateErrorResponse(
                        HttpStatusCode.InternalServerError, ex.Message.Contains("invalid credentials") ? "The credentials provided are not valid." : "Unable to get the registration data."));
            }
        }

        /// <summary>
        /// Registers this unit with the cloud, then saves the returned sink URI, the pinned
        /// certificate, the activation, account and unit fields, and schedules a reload.
        /// </summary>
        [HttpPut]
        [Route("register/unit")]
        [ResponseType(typeof(Account))]
        public async Task<IHttpActionResult> RegisterUnit(Valrator.Libraries.WebApi.MonitorApi.RegisterUnitDto registerUnitDto)
        {
            if (!ModelState.IsValid)
                return BadRequest(ModelState);

            if (registerUnitDto == null || string.IsNullOrEmpty(registerUnitDto.Email) || string.IsNullOrEmpty(registerUnitDto.Password))
                return BadRequest("The registration details must be specified.");

            // A thumbprint is meaningless without a URI, because it is compared against the
            // certificate fetched from that URI below.
            if (!string.IsNullOrEmpty(registerUnitDto.Thumbprint) && string.IsNullOrEmpty(registerUnitDto.MonitorPremiseUri))
                return BadRequest("The Monitor URI must be specified when the certificate thumbprint is specified.");

            try
            {
                X509Certificate2 cert = null;

                // Make sure the specified cert matches that of the MonitorPremise if one was specified
                if (!string.IsNullOrEmpty(registerUnitDto.Thumbprint))
                {
                    cert = _certificateService.GetHttpsCertificate(registerUnitDto.MonitorPremiseUri.Substring("https://".Length));
                    if (cert == null || !cert.Thumbprint.Equals(registerUnitDto.Thumbprint))
                        return BadRequest("The Monitor certificate thumbprint does not match the specified certificate thumbprint.");
                }

                // The agent wait comes after the certificate check, so a thumbprint mismatch is
                // answered without waiting.
                await EnsureMonitorAgentIsReadyAsync();

                _logger.Log(LogLevel.Info, $"Registering unit.");

                // For the unit type checked here the service tag is sent as the model name; every
                // other unit sends ModelName, and UnitKey is always sent as the serial number.
                var unitModelName = _unitKeyService.UnitType == UnitType.Dell ? _unitKeyService.DellServiceTag : _unitKeyService.ModelName;

                var registerDto = new Valrator.Libraries.WebApi.CloudApi.RegisterUnitDto()
                {
                    SerialNumber = _unitKeyService.UnitKey,
                    ModelName = unitModelName,
                    Unit = _unitDataService.Unit
                };

                // Apply the optional settings

                if (!string.IsNullOrEmpty(registerUnitDto.Name))
                    registerDto.Name = registerUnitDto.Name;
                
                // Optional fields are copied only when supplied, so the cloud's defaults apply to
                // anything omitted.
                if(registerUnitDto.AccountId.HasValue)
                    registerDto.AccountId = registerUnitDto.AccountId.Value;

                if (registerUnitDto.LocationId.HasValue)
                    registerDto.LocationId = registerUnitDto.LocationId.Value;

                // Zero ids are removed and TagIds stays unset when none remain: [0, 5, 0, 7] sends
                // [5, 7], while [0, 0] or an empty list sends nothing.
                if (registerUnitDto.TagIds != null)
                {
                    if (registerUnitDto.TagIds.Any(tagId => tagId != 0))
                        registerDto.TagIds = registerUnitDto.TagIds.Where(tagId => tagId != 0).ToList();
                }

                // Get the registration target URI
                var certificateValidator = GetCertificateValidator(registerUnitDto.Thumbprint);

                // The same validator serves URI resolution and both API clients below, so one
                // pinned certificate covers every call.
                var registerApiUri = await GetRegisterTargetUri(registerUnitDto.MonitorPremiseUri, certificateValidator);

                var webApiClientOptions = new WebApiClientOptions()
                {
                    ApiUri = registerApiUri,
                    Username = registerUnitDto.Email,
                    Password = registerUnitDto.Password,
                    CertificateValidator = certificateValidator
                };

                // Results are declared outside the using blocks so they outlive the disposed
                // clients.
                string registeredSinkApiUri = null;
                UnitFields unitFields = null;
                Account account = null;

                // Register the unit
                using (var client = new Valrator.Libraries.WebApi.CloudApi.UnitsApiClient(webApiClientOptions))
                {
                    _logger.Log(LogLevel.Debug, $"Registering unit with cloud Api: {registerApiUri}");

                    var registerResponse = await client.RegisterUnitAsync(registerDto).ConfigureAwait(false);
                    if (!registerResponse.IsSuccessStatusCode)
                    {
                        throw new HttpResponseException(Request.CreateErrorResponse(registerResponse.StatusCode, await registerResponse.Content.ReadAsStringAsync()));
                    }

                    // If the body has a Value, its string form is the sink API URI stored later; a
                    // null body or Value leaves the current sink URI setting unchanged.
                    var simpleValue = await registerResponse.Content.ReadAsAsync<SimpleValue>();

                    // Get the SinkApiUri
                    registeredSinkApiUri = simpleValue?.Value?.ToString();

                    // The unit fields are fetched by the serial number just registered, so this
                    // call depends on the registration having succeeded.
                    var unitFieldsResponse = await client.GetUnitFieldsAsync(registerDto.SerialNumber).ConfigureAwait(false);
                    if (!unitFieldsResponse.IsSuccessStatusCode)
                    {
                        throw new HttpResponseException(Request.CreateErrorResponse(unitFieldsResponse.StatusCode, await unitFieldsResponse.Content.ReadAsStringAsync()));
                    }

                    unitFields = await unitFieldsResponse.Content.ReadAsAsync<UnitFields>();
                }


                // Get the activated account
                using (var client = new Valrator.Libraries.WebApi.CloudApi.AccountsApiClient(webApiClientOptions))
                {
                    // An explicit AccountId fetches that account; otherwise the current account
                    // for the credentials is used.
                    var getAccountResponse =
                        registerUnitDto.AccountId.HasValue
                        ? await client.GetAccountAsync(registerUnitDto.AccountId.Value).ConfigureAwait(false)
                        : await client.GetCurrentAccountAsync().ConfigureAwait(false);
                    if (!getAccountResponse.IsSuccessStatusCode)
                    {
                        throw new HttpResponseException(Request.CreateErrorResponse(getAccountResponse.StatusCode, await getAccountResponse.Content.ReadAsStringAsync()));
                    }

                    account = await getAccountResponse.Content.ReadAsAsync<Account>();
                }

                // Local changes start only here, after every remote call has succeeded, so a
                // failure above leaves settings and trusted certificates as they were. The
                // previously recorded premise certificate is removed and its setting cleared even
                // when it is the same certificate, which is then added again below.
                if (!string.IsNullOrEmpty(_settingsService.MonitoringSettings.PremiseCertificate))
                {
                    var existingCert = _certificateService.GetTrustedCertificate(_settingsService.MonitoringSettings.PremiseCertificate);
                    if (existingCert != null)
                    {
                        _certificateService.RemoveTrustedCertificate(existingCert);
                    }

                    _settingsService.MonitoringSettings.PremiseCertificate = null;
                }

                if (cert != null)
                {
                    var cloudCert = _certificateService.GetTrustedCertificate(cert.Thumbprint);
                    // If the store already holds this certificate without it being the recorded
                    // premise certificate, it is left as is and PremiseCertificate stays null, so
                    // a later registration will not remove it.
                    if (cloudCert == null)
                    {
                        _certificateService.AddTrustedCertificate(cert);

                        _settingsService.MonitoringSettings.PremiseCertificate = cert.Thumbprint;
                    }
                }

                if (!string.IsNullOrEmpty(registeredSinkApiUri))
                {
                    // new Uri throws for a value that is not an absolute URI; the generic catch
                    // then returns 500 after the certificate changes above have already been made.
                    await _settingsService.SetSinkApiUriAsync(new Uri(registeredSinkApiUri));
                }
                

                // Update the activation
                var newActivation = _accountService.Activation?.Clone() ?? new Activation();
                // The existing activation is cloned, or a new one made, and only these four fields
                // are replaced; the code is derived from ModelName and SerialNumber, not from the
                // UnitKey sent to the cloud.
                newActivation.ActivationCode = ActivationCode.GetActivationCode(_unitKeyService.ModelName, _unitKeyService.SerialNumber);
                newActivation.IsPendingProvisioning = false;
                newActivation.ActivatedAccount = account;
                newActivation.ActivatedUnitFields = unitFields;

                // The activation is stored first, then the same account and unit-fields objects
                // are also set on their own.
                _accountService.SetActivation(newActivation);

                // Apply the account and unit fields
                _accountService.SetAccount(account);
                _accountService.SetUnitFields(unitFields);



                // Reload sleeps 100 ms on a pool thread before calling _reload, so Ok(account) is
                // normally sent before the reload starts.
                var _ = Task.Run(Reload);


                // Return the result
                return Ok(account);
            }
            catch (HttpResponseException httpResponseEx)
            {
                _logger.Log(LogLevel.Fatal, httpResponseEx, $"{httpResponseEx.Response.StatusCode}: {httpResponseEx.Message}");

                throw;
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Fatal, ex, $"Unable to register the unit with Valrator MonitorCloud.");

                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, "Unable to register the unit with Valrator MonitorCloud."));
            }
        }

        /// <summary>
        /// Takes a snapshot of settings and account state at call time; passing false leaves Logs
        /// null.
        /// </summary>
        private MonitorCloudDataDto GetMonitorCloudDataDto(bool includeLogs = true)
        {
            var monitoringSettings = _settingsService.MonitoringSettings;

            return new MonitorCloudDataDto()
            {
                Account = _accountService.GetActivatedAccount(),
                IsPendingProvisioning = _accountService.Activation?.IsPendingProvisioning ?? false,
                ReportingEnabled = monitoringSettings.ReportingEnabled,
                UpdatingEnabled = monitoringSettings.UpdatingEnabled,
                Proxy = monitoringSettings.Proxy,
                Logs = includeLogs ? GetAlertLogEntries("MonitorCloud") : null
            };
        }

        /// <summary>
        /// Maps a preset name to a stored cloud API URI, or treats the input as a premise server
        /// address and reads the API host from its UI config file.
        /// </summary>
        private async Task<Uri> GetRegisterTargetUri(string targetUriAddress, Func<HttpRequestMessage, X509Certificate2, System.Security.Cryptography.X509Certificates.X509Chain, SslPolicyErrors, bool> certificateValidator = null)
        {
            // Matching ignores case and surrounding whitespace: " Dev " becomes "dev" and returns
            // the Dev URI, while null or blank becomes "" and returns Prod.
            switch(targetUriAddress?.ToLower().Trim() ?? "")
            {
                case "current":
                    // "current" returns whatever API URI the agent is configured with now, not a
                    // fixed preset.
                    return _settingsService.AgentSettings.CloudApiUri;
                case "default":
                    return MonitorAgentSettings.Default.CloudApiUri;
                case "local":
                    return MonitorAgentSettings.Local.CloudApiUri;
                case "dev":
                    return MonitorAgentSettings.Dev.CloudApiUri;
                case "sat":
                    return MonitorAgentSettings.Sat.CloudApiUri;
                case "prod":
                case "":
                    return MonitorAgentSettings.Prod.CloudApiUri;
            }

            var error = "The MonitorPremise URI is not valid.";

            // An address that fails absolute parsing or is not well formed as given, for example
            // one with unescaped spaces, gives 400.
            if (!Uri.TryCreate(targetUriAddress, UriKind.Absolute, out Uri targetUri) || !targetUri.IsWellFormedOriginalString())
            {
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.BadRequest, error));
            }

            var httpHandler = new HttpClientHandler();

            // The configured proxy is applied only when it parses as an absolute URI; otherwise
            // the handler keeps its default proxy behaviour.
            if (!string.IsNullOrEmpty(_settingsService.MonitoringSettings.Proxy) && Uri.TryCreate(_settingsService.MonitoringSettings.Proxy, UriKind.Absolute, out Uri proxyUri))
            {
                httpHandler.Proxy = new WebProxy(_settingsService.MonitoringSettings.Proxy);
            }

            if(certificateValidator != null)
            {
                // Setting this callback replaces the handler's default server certificate
                // validation for every request made through it.
                httpHandler.ServerCertificateCustomValidationCallback = certificateValidator;
            }

            // Passing true makes the client dispose the handler along with itself.
            using (var client = new HttpClient(httpHandler, true)
            {
                BaseAddress = targetUri
            })
            {
                // The leading slash resolves from the host root, so a path in targetUri is
                // dropped: a base with path /premise/ still requests /assets/config/config.json at
                // the root.
                using (var response = await client.GetAsync("/assets/config/config.json").ConfigureAwait(false))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        // Any non-success status becomes the same 400 message, and the remote
                        // status code is not passed on.
                        throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.BadRequest, error));
                    }

                    var uiConfig = await response.Content.ReadAsAsync<MonitorCloudUIConfigFile>().ConfigureAwait(false);
                    // ApiHost must be an absolute URI; otherwise new Uri throws and the caller's
                    // generic catch returns 500.
                    return new Uri(uiConfig.ApiHost);
                }
            }
        }

        /// <summary>
        /// Accepts a certificate with no policy errors. With a thumbprint it also accepts one whose
        /// only error is a chain ending in an untrusted root, if its thumbprint matches exactly. A
        /// self-signed server yields one UntrustedRoot status and passes only on a match, while a
        /// name mismatch, alone or combined with chain errors, always fails because errors is
        /// compared for equality.
        /// </summary>
        private Func<HttpRequestMessage, X509Certificate2, System.Security.Cryptography.X509Certificates.X509Chain, SslPolicyErrors, bool> GetCertificateValidator(string thumbprint)
        {
            return new Func<HttpRequestMessage, X509Certificate2, System.Security.Cryptography.X509Certificates.X509Chain, SslPolicyErrors, bool>((request, certificate, chain, errors) =>
            {
                return 
                    errors == SslPolicyErrors.None || 
                        (!string.IsNullOrEmpty(thumbprint)
                            && errors == SslPolicyErrors.RemoteCertificateChainErrors
                            && chain.ChainStatus.Length == 1 
                            && chain.ChainStatus[0].Status == X509ChainStatusFlags.UntrustedRoot
                            && certificate.Thumbprint.Equals(thumbprint));
            });
        }

        /// <summary>
        /// Blocks a pool thread for 100 ms rather than awaiting, then calls the base reload
        /// delegate; RegisterUnit runs it through Task.Run.
        /// </summary>
        private void Reload()
        {
            System.Threading.Thread.Sleep(100);

            _reload();
        }
    }
}
