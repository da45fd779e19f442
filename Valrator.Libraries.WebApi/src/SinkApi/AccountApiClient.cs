/*
 * Fetches one unit's account with GET api/account/{unitKey} through the inherited sink client and
 * returns the response unread.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Valrator.Libraries.WebApi.SinkApi
{
    public class AccountApiClient : SinkApiClient
    {
        public AccountApiClient(WebApiClientOptions options) : base(options)
        {
        }

        public Task<HttpResponseMessage> GetAccountAsync(string unitKey, CancellationToken cancelToken = default)
        {
            return GetAsync(string.Format("api/account/{0}", unitKey), cancelToken);
        }
    }
}
