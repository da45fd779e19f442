/*
 * Four GET requests under api/setup, each returning the raw response without checking its status.
 * Unlike the cloud clients, this one derives from WebApiClient directly.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace Valrator.Libraries.WebApi.CloudApi
{
	public class SetupApiClient : WebApiClient
	{
		public SetupApiClient(WebApiClientOptions options) : base(options)
		{
		}

		public Task<HttpResponseMessage> GetSetupAsync(CancellationToken cancelToken = default)
		{
			return HttpClient.GetAsync("api/setup", cancelToken);
		}

		public Task<HttpResponseMessage> GetSetupVersionAsync(CancellationToken cancelToken = default)
		{
			return HttpClient.GetAsync("api/setup/version", cancelToken);
		}

		public Task<HttpResponseMessage> GetSetupAppFilesAsync(CancellationToken cancelToken = default)
		{
			return HttpClient.GetAsync("api/setup/app-files", cancelToken);
		}

		public Task<HttpResponseMessage> GetSetupAppFileAsync(string id, CancellationToken cancelToken = default)
		{
			// ResponseHeadersRead makes the call return once headers arrive, so the file body is
			// streamed. The caller must dispose the response to free the connection.
			return HttpClient.GetAsync($"api/setup/app-file/{id}", HttpCompletionOption.ResponseHeadersRead, cancelToken);
		}
	}
}
