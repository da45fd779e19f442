/*
 * Wraps device registration and configuration routes of a Web API, passing the NTLM scheme name
 * and the credentials to BasicWebApiClient. Each method starts one request on the inherited
 * HttpClient and returns its task unawaited. The relative paths resolve against
 * HttpClient.BaseAddress, and a non-success status does not throw, so callers must check the
 * response.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Formatting;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Valrator.Libraries.WebApi.MonitorApi
{
    public class EndpointDefenderClient : BasicWebApiClient
    {
        public EndpointDefenderClient(Uri apiUri, NetworkCredential credentials)
            : base(apiUri, "NTLM", credentials)
        {
        }

        public Task<HttpResponseMessage> GetRegisteredDevices()
        {
            return HttpClient.GetAsync("api/endpointDefender/registered");
        }

        public Task<HttpResponseMessage> GetDiscoveredDevices()
        {
            return HttpClient.GetAsync("api/endpointDefender/discovered");
        }

        public Task<HttpResponseMessage> RegisterDevice(RegisterDeviceDto registerDto)
        {
            return HttpClient.PostAsJsonAsync("api/endpointDefender/register", registerDto);
        }

        /// <summary>
        /// The DTO's six properties are Required.Always, so a null one makes the request body fail
        /// to serialize.
        /// </summary>
        public Task<HttpResponseMessage> NetworkConfig(NetworkConfigurationDto networkConfigDto)
        {
            return HttpClient.PutAsJsonAsync("api/endpointDefender/networkConfig", networkConfigDto);
        }

		public Task<HttpResponseMessage> VerifyCredentials(VerifyCredentialsDto verifyCredentialsDto)
		{
			return HttpClient.PutAsJsonAsync("api/endpointDefender/verifyCredentials",verifyCredentialsDto);
		}

		public Task<HttpResponseMessage> ChangePassword(ChangePasswordDto changePasswordDto)
		{
			return HttpClient.PutAsJsonAsync("api/endpointDefender/changePassword",changePasswordDto);
		}
    }
}
