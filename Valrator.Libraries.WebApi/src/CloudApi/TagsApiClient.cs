/*
 * Sends GET requests for tags through the inherited GetAsync: either all tags or one account's
 * tags. It returns the raw HttpResponseMessage without checking it.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Valrator.Libraries.WebApi.CloudApi
{
    public class TagsApiClient : CloudApiClient
    {
        public TagsApiClient(WebApiClientOptions options)
          : base(options)
        {
        }

        public Task<HttpResponseMessage> GetTagsAsync(CancellationToken cancelToken = default(CancellationToken))
        {
            return GetAsync("api/tags", cancelToken);
        }

        public Task<HttpResponseMessage> GetTagsAsync(long accountId, CancellationToken cancelToken = default(CancellationToken))
        {
            // The account id is formatted into the path. For example, 42 gives
            // api/tags/account/42.
            return GetAsync(string.Format("api/tags/account/{0}", (object)accountId), cancelToken);
        }
    }
}
