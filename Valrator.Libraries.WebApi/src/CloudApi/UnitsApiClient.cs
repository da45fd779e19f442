/*
 * Wraps the cloud API's unit endpoints as thin request builders over the inherited GET, DELETE and
 * JSON POST/PUT helpers. Each call returns the raw HttpResponseMessage for the caller to check and
 * read. Most operations come in pairs: one form addressed by unit id or key, and one scoped to an
 * account by an account/{id} path segment. Register, update, warranty and VMS-service calls send
 * JSON bodies, while the rest carry everything in the path.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Valrator.Libraries.WebApi.CloudApi
{
    public class UnitsApiClient : CloudApiClient
    {
        public UnitsApiClient(WebApiClientOptions options)
          : base(options)
        {
        }

        public Task<HttpResponseMessage> RegisterUnitAsync(
          RegisterUnitDto registerUnitDto,
          CancellationToken cancelToken = default(CancellationToken))
        {
            // Plain registration and assembly registration go to separate paths, each with its own
            // DTO as the JSON body.
            return this.PostAsJsonAsync("api/units/register", registerUnitDto, cancelToken);
        }

        public Task<HttpResponseMessage> RegisterAssemblyUnitAsync(
          RegisterAssemblyUnitDto registerAssemblyUnitDto,
          CancellationToken cancelToken = default(CancellationToken))
        {
            return this.PostAsJsonAsync("api/units/register/assembly", registerAssemblyUnitDto, cancelToken);
        }

        public Task<HttpResponseMessage> GetUnitsAsync(CancellationToken cancelToken = default(CancellationToken))
        {
            return GetAsync("api/units", cancelToken);
        }

        public Task<HttpResponseMessage> GetUnitsAsync(long accountId, CancellationToken cancelToken = default(CancellationToken))
        {
            return GetAsync(string.Format("api/units/account/{0}", (object)accountId), cancelToken);
        }

        /// <summary>
        /// The id or key is concatenated into the path without escaping, so it must already be
        /// path-safe. For example, 15 gives api/units/15.
        /// </summary>
        public Task<HttpResponseMessage> GetUnitAsync(string unitIdOrKey, CancellationToken cancelToken = default(CancellationToken))
        {
            return GetAsync("api/units/" + unitIdOrKey, cancelToken);
        }

        /// <summary>
        /// The unit comes before the account in the path. For example, account 3 and key abc give
        /// api/units/abc/account/3.
        /// </summary>
        public Task<HttpResponseMessage> GetUnitAsync(long accountId, string unitIdOrKey, CancellationToken cancelToken = default(CancellationToken))
        {
            return GetAsync(string.Format("api/units/{0}/account/{1}", (object)unitIdOrKey, (object)accountId), cancelToken);
        }

        public Task<HttpResponseMessage> UpdateUnitAsync(
          long unitId,
          UpdateUnitDto updateUnitDto,
          CancellationToken cancelToken = default(CancellationToken))
        {
            // The unit id goes in the path and the DTO in the PUT body. In the account form, for
            // example, unit 9 and account 3 give api/units/9/account/3.
            return this.PutAsJsonAsync(string.Format("api/units/{0}", (object)unitId), updateUnitDto, cancelToken);
        }

        public Task<HttpResponseMessage> UpdateUnitAsync(
          long accountId,
          long unitId,
          UpdateUnitDto updateUnitDto,
          CancellationToken cancelToken = default(CancellationToken))
        {
            return this.PutAsJsonAsync(string.Format("api/units/{0}/account/{1}", (object)unitId, (object)accountId), updateUnitDto, cancelToken);
        }

        public Task<HttpResponseMessage> DeleteUnitAsync(long unitId, CancellationToken cancelToken = default(CancellationToken))
        {
            return DeleteAsync(string.Format("api/units/{0}", (object)unitId), cancelToken);
        }

        public Task<HttpResponseMessage> DeleteUnitAsync(long accountId, long unitId, CancellationToken cancelToken = default(CancellationToken))
        {
            return DeleteAsync(string.Format("api/units/{0}/account/{1}", (object)unitId, (object)accountId), cancelToken);
        }

        /// <summary>
        /// Although named Get, this sends a PUT with the account id array as the JSON body. An
        /// empty array is still sent as-is.
        /// </summary>
        public Task<HttpResponseMessage> GetAccountsVmsServicesAsync(
          long[] accountIds,
          CancellationToken cancelToken = default(CancellationToken))
        {
            return this.PutAsJsonAsync("api/units/vms-services/accounts", accountIds, cancelToken);
        }

        public Task<HttpResponseMessage> GetUnitFieldsAsync(string unitKey, CancellationToken cancelToken = default(CancellationToken))
        {
            // The key is inserted unescaped. For example, abc gives api/units/abc/fields.
            return GetAsync("api/units/" + unitKey + "/fields", cancelToken);
        }

        public Task<HttpResponseMessage> GetUnitFieldsAsync(long accountId, long unitId, CancellationToken cancelToken = default(CancellationToken))
        {
            return GetAsync(string.Format("api/units/{0}/account/{1}/fields", (object)unitId, (object)accountId), cancelToken);
        }

        /// <summary>
        /// Sends the warranty DTO as a PUT body to the unit's warranty path. For example, key abc
        /// gives api/units/abc/warranty.
        /// </summary>
        public Task<HttpResponseMessage> UpdateUnitWarranty(
          string unitKey,
          UnitWarrantyDto warrantyDto,
          CancellationToken cancelToken = default(CancellationToken))
        {
            return this.PutAsJsonAsync("api/units/" + unitKey + "/warranty", warrantyDto, cancelToken);
        }

        public Task<HttpResponseMessage> UpdateUnitWarranty(
          long accountId,
          long unitId,
          UnitWarrantyDto warrantyDto,
          CancellationToken cancelToken = default(CancellationToken))
        {
            return this.PutAsJsonAsync(string.Format("api/units/{0}/account/{1}/warranty", (object)unitId, (object)accountId), warrantyDto, cancelToken);
        }
    }
}
