/*
 * Reads alert logs from the monitor API with plain GETs on relative paths, answering the server's
 * authentication challenge with NTLM and the given credentials; each call returns the response
 * unread.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Valrator.Libraries.WebApi.MonitorApi
{
    public class AlertLogApiClient : BasicWebApiClient
    {
        public AlertLogApiClient(Uri apiUri, NetworkCredential credentials) : base(apiUri, "NTLM", credentials, null)
        {
        }

        public Task<HttpResponseMessage> GetAlertLog()
        {
            return HttpClient.GetAsync("api/alertlogs");
        }

        public Task<HttpResponseMessage> DownloadLog()
        {
            // Returns the log download from api/alertlogs/download.
            return HttpClient.GetAsync("api/alertlogs/download");
        }
    }
}
