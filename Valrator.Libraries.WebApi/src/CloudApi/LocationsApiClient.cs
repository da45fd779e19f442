/*
 * Two GET calls through the inherited GetAsync: one for all of api/locations, and one narrowed to
 * a single account by putting its numeric id in the path. Each returns the raw response for the
 * caller to check.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Valrator.Libraries.WebApi.CloudApi
{
	public class LocationsApiClient : CloudApiClient
	{
		public LocationsApiClient(WebApiClientOptions options) : base(options)
		{
		}

		public Task<HttpResponseMessage> GetLocationsAsync(CancellationToken cancelToken = default)
		{
			return GetAsync("api/locations", cancelToken);
		}

		public Task<HttpResponseMessage> GetLocationsAsync(long accountId, CancellationToken cancelToken = default)
		{
			return GetAsync($"api/locations/account/{accountId}", cancelToken);
		}
	}
}
