/*
 * Sends SolarWinds settings requests through the base client's HttpClient. The constructor sets
 * that client up with the scheme name "NTLM", the given credentials and a null last argument.
 */
using System;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net;

namespace Valrator.Libraries.WebApi.MonitorApi
{
    public class SolarWindsApiClient : BasicWebApiClient
    {
        public SolarWindsApiClient(Uri apiUri, NetworkCredential credentials) :
            base(apiUri, "NTLM", credentials, null)
        {
        }

        /// <summary>
        /// Each method returns the raw response without checking its status and takes no
        /// cancellation token, so callers must inspect the result themselves.
        /// </summary>
        public Task<HttpResponseMessage> GetSolarWinds()
        {
            return HttpClient.GetAsync("api/solarwinds");
        }

        public Task<HttpResponseMessage> SetSolarWinds(SolarWindsConfigurationDto configDto)
        {
            return HttpClient.PutAsJsonAsync("api/solarwinds", configDto);
        }

       public Task<HttpResponseMessage> EnableSolarWinds(bool enabled)
        {
            // The bool is formatted into the path as True or False, and the PUT carries no body.
            return HttpClient.PutAsync($"api/solarwinds/enable/{enabled}", null);
        }

        public Task<HttpResponseMessage> TestSyslog(TestSyslogDto syslogDto)
        {
            return HttpClient.PutAsJsonAsync("api/solarwinds/testSyslog", syslogDto);
        }

        public Task<HttpResponseMessage> GetSolarWindsLogs()
        {
            return HttpClient.GetAsync("api/solarwinds/logs");
        }
    }
}
