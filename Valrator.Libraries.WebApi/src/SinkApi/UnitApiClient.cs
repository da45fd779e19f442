/*
 * Updates a unit by PUT of the Unit as JSON to api/unit/{unitKey} and reads the unit's fields with
 * GET api/unit/{unitKey}/fields; both return the response unread.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Valrator.Libraries.Model;

namespace Valrator.Libraries.WebApi.SinkApi
{
    public class UnitApiClient : SinkApiClient
    {
        public UnitApiClient(WebApiClientOptions options) : base(options)
        {
        }

        public Task<HttpResponseMessage> UpdateAsync(string unitKey, Unit unit, CancellationToken cancelToken = default)
        {
            // A null unitKey formats as empty text, so the request would go to api/unit/ with no
            // key.
            return PutAsJsonAsync(string.Format("api/unit/{0}", unitKey), unit, cancelToken);
        }

        public Task<HttpResponseMessage> GetUnitFieldsAsync(string unitKey, CancellationToken cancelToken = default)
        {
            return GetAsync(string.Format("api/unit/{0}/fields", unitKey), cancelToken);
        }
    }
}
