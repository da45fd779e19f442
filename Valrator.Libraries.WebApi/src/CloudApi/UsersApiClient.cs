/*
 * Sends GET requests for users through the inherited GetAsync: all users, one account's users, or
 * the current user. It returns raw responses.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Valrator.Libraries.WebApi.CloudApi
{
  public class UsersApiClient : CloudApiClient
  {
    public UsersApiClient(WebApiClientOptions options)
      : base(options)
    {
    }

    public Task<HttpResponseMessage> GetUsersAsync(CancellationToken cancelToken = default (CancellationToken))
    {
      return this.GetAsync("api/users", cancelToken);
    }

    public Task<HttpResponseMessage> GetUsersAsync(long accountId, CancellationToken cancelToken = default (CancellationToken))
    {
      // The account id follows api/users/ directly, with no account segment. For example, 5 gives
      // api/users/5.
      return this.GetAsync(string.Format("api/users/{0}", (object) accountId), cancelToken);
    }

    public Task<HttpResponseMessage> GetCurrentUserAsync(CancellationToken cancelToken = default (CancellationToken))
    {
      return this.GetAsync("api/users/current", cancelToken);
    }
  }
}
