#region Using Directives

using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

#endregion

namespace Valrator.Libraries.WebApi.CloudApi
{
    /// <summary>
    /// Typed calls for the account endpoints; each returns the raw response and leaves status
    /// checks and body parsing to the caller.
    /// </summary>
    public class AccountsApiClient : CloudApiClient
    {
        public AccountsApiClient(WebApiClientOptions options) : base(options)
        {
        }

        /// <summary>
        /// Returns the set of WebApiAccounts that the user has access to.
        /// </summary>
        public Task<HttpResponseMessage> GetAccountsAsync(CancellationToken cancelToken = default(CancellationToken))
        {
            return this.GetAsync("api/accounts", cancelToken);
        }

        /// <summary>
        /// Returns the WebApiAccount with the given ID.
        /// </summary>
        /// <param name="accountId">The ID of the WebAccount to return.</param>
        public Task<HttpResponseMessage> GetAccountAsync(long accountId, CancellationToken cancelToken = default(CancellationToken))
        {
            // The ID goes into the route, so 42 requests "api/accounts/42/data" in the call below
            // and "api/accounts/42" here.
            return this.GetAsync(string.Format("api/accounts/{0}", accountId), cancelToken);
        }

        /// <summary>
        /// Returns the WebApiAccount with that matches user.accountId
        /// </summary>
        public Task<HttpResponseMessage> GetCurrentAccountAsync(CancellationToken cancelToken = default(CancellationToken))
        {
            return this.GetAsync("api/accounts/current", cancelToken);
        }

        /// <summary>
        /// Returns the {Units, Locations, Tags} for the given account.
        /// </summary>
        /// <param name="accountId">The ID of the WebAccount to return.</param>
        public Task<HttpResponseMessage> GetAccountDataAsync(long accountId, CancellationToken cancelToken = default(CancellationToken))
        {
            return this.GetAsync(string.Format("api/accounts/{0}/data", accountId), cancelToken);
        }

        /// <summary>
        /// Returns the {Units, Locations, Tags} for the account with that matches user.accountId
        /// </summary>
        public Task<HttpResponseMessage> GetCurrentAccountDataAsync(CancellationToken cancelToken = default(CancellationToken))
        {
            return this.GetAsync("api/accounts/current/data", cancelToken);
        }

        /// <summary>
        /// Returns the {Units, Locations, Tags} for the accounts with the IDs specified.
        /// </summary>
        /// <param name="accountIds">A list of Account IDs for which you want to get the {Units, Locations, Tags}.</param>
        public Task<HttpResponseMessage> GetAccountsDataAsync(List<long> accountIds, CancellationToken cancelToken = default(CancellationToken))
        {
            // Sent as PUT so the ID list can travel in the JSON body instead of the URL.
            return this.PutAsJsonAsync<List<long>>("api/accounts/data", accountIds, cancelToken);
        }

        /// <summary>
        /// Returns the {Units, Locations, Tags} without specifying any account IDs.
        /// </summary>
        public Task<HttpResponseMessage> GetAccountsDataAsync(CancellationToken cancelToken = default(CancellationToken))
        {
            // Same endpoint as the overload above, but the body is a JSON null instead of an ID
            // list.
            return this.PutAsJsonAsync<List<long>>("api/accounts/data", null, cancelToken);
        }
    }
}
