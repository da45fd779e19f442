/*
 * Reads, registers, toggles and fetches logs for the cloud monitoring service over a Web API,
 * using the HttpClient set up by BasicWebApiClient with the NTLM scheme name and credentials. The
 * methods do not depend on one another; each returns the unawaited HttpClient task.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Valrator.Libraries.WebApi.MonitorApi
{
    public class MonitorCloudApiClient : BasicWebApiClient
    {
        public MonitorCloudApiClient(Uri apiUri, NetworkCredential credentials)
            :base(apiUri, "NTLM", credentials)
        {
        }

        public Task<HttpResponseMessage> GetMonitorCloud()
        {
            return HttpClient.GetAsync("api/monitorcloud");
        }

        /// <summary>
        /// PUTs a RegisterUnitDto. Any failure is reported only through the returned status.
        /// </summary>
        public Task<HttpResponseMessage> RegisterUnit(RegisterUnitDto registerDto)
        {
            return HttpClient.PutAsJsonAsync("api/monitorcloud/register/unit", registerDto);
        }

        /// <summary>
        /// The flag is formatted into the path, giving enable/False when disabling, and the request
        /// is sent with null content.
        /// </summary>
        public Task<HttpResponseMessage> EnableMonitorCloud(bool enabled)
        {
            return HttpClient.PutAsync(string.Format("api/monitorcloud/enable/{0}", enabled), null);
        }

        public Task<HttpResponseMessage> GetMonitorCloudLogs()
        {
            return HttpClient.GetAsync("api/monitorcloud/logs");
        }
    }
}
