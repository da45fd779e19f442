/*
 * Sends a setup registration to api/setup/register as a JSON POST. It uses the inherited
 * HttpClient directly and returns the raw response for the caller to check.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Valrator.Libraries.WebApi.CloudApi
{
	public class RegistrationApiClient : CloudApiClient
	{
		public RegistrationApiClient(WebApiClientOptions options) : base(options)
		{
		}

		public Task<HttpResponseMessage> PostRegisterAsync(SetupRegistrationDto registrationDto, CancellationToken cancelToken = default)
		{
			return HttpClient.PostAsJsonAsync("api/setup/register", registrationDto, cancelToken);
		}
	}
}
