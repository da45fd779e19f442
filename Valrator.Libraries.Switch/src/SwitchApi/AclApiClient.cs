/*
 * Wraps the switch's ACL route. Like the other switch clients, it is built from credentials or
 * from a ready HttpClient, issues one GET, and returns the raw response without checking the
 * status or parsing the body.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Valrator.Libraries.WebApi;

namespace Valrator.Libraries.Switch.SwitchApi
{

    public class AclApiClient : SwitchWebApiClient
    {

        public AclApiClient(Uri uri, string username, string password)
            : base(uri, username, password)
        {
        }

        public AclApiClient(Uri uri, NetworkCredential credentials)
            : base(uri, credentials)
        {
        }

        public AclApiClient(HttpClient httpClient)
            : base(httpClient)
        {
        }

        public Task<HttpResponseMessage> GetAclAsync(CancellationToken cancelToken = default(CancellationToken))
        {
            // The returned response belongs to the caller, who must read its status and dispose of
            // it.
            return HttpClient.GetAsync("api/acl", cancelToken);
        }
    }
}
