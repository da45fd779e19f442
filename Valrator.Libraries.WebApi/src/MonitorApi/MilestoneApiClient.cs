/*
 * Calls one integration's Web API routes through the HttpClient inherited from BasicWebApiClient,
 * constructed with the NTLM scheme name and credentials. Every method returns the pending response
 * task without checking its status.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Valrator.Libraries.WebApi.MonitorApi
{
    public class MilestoneApiClient : BasicWebApiClient
    {
        public MilestoneApiClient(Uri apiUri, NetworkCredential credentials)
            :base(apiUri, "NTLM", credentials)
        {
        }

        public Task<HttpResponseMessage> GetMilestone()
        {
            return HttpClient.GetAsync("api/milestone");
        }

        public Task<HttpResponseMessage> SetMilestone(MilestoneConfigurationDto configDto)
        {
            return HttpClient.PutAsJsonAsync("api/milestone", configDto);
        }

        /// <summary>
        /// string.Format renders a bool as True or False, so enabling requests the path ending in
        /// enable/True; the PUT carries no body.
        /// </summary>
        public Task<HttpResponseMessage> EnableMilestone(bool enabled)
        {
            return HttpClient.PutAsync(string.Format("api/milestone/enable/{0}", enabled), null);
        }

        public Task<HttpResponseMessage> GetMilestoneLogs()
        {
            return HttpClient.GetAsync("api/milestone/logs");
        }
    }
}
