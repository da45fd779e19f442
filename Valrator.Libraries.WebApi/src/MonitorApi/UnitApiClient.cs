/*
 * Calls the unit endpoints through the base client's HttpClient. It is set up like
 * SolarWindsApiClient, with "NTLM", the credentials and a null last argument.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Net;

namespace Valrator.Libraries.WebApi.MonitorApi
{
    public class UnitApiClient : BasicWebApiClient
    {
        public UnitApiClient(Uri apiUri, NetworkCredential credentials) :
            base(apiUri, "NTLM", credentials, null)
        {
        }

        public Task<HttpResponseMessage> GetUnit()
        {
            return HttpClient.GetAsync("api/unit");
        }

        public Task<HttpResponseMessage> EnableReporting(bool enabled)
        {
            // The bool lands in the path as True or False, and the PUT has no body. As with every
            // method here, the response comes back unchecked.
            return HttpClient.PutAsync($"api/monitorcloud/enable/{enabled}", null);
        }

        public Task<HttpResponseMessage> RegisterUnit(RegisterUnitDto registerDto)
        {
            return HttpClient.PutAsJsonAsync("api/monitorcloud/register/unit", registerDto);
        }

        public Task<HttpResponseMessage> Reload()
        {
            return HttpClient.GetAsync("api/unit/reload");
        }
    }
}
