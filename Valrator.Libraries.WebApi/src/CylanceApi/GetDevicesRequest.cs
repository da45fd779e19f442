/*
 * Request body whose only member, query_options, is left out of the JSON when null, giving an
 * empty object {}.
 */
using Newtonsoft.Json;

namespace Valrator.Libraries.WebApi.CylanceApi
{
	[JsonObject]
	public class GetDevicesRequest
	{
		private QueryOptions queryOptions;

		[JsonProperty("query_options", NullValueHandling = NullValueHandling.Ignore)]
		public QueryOptions QueryOptions
		{
			get
			{
				return this.queryOptions;
			}
			set
			{
				this.queryOptions = value;
			}
		}
	}
}
