/*
 * Request body for the threat list; like GetDevicesRequest it serializes to {} when QueryOptions
 * is null.
 */
using Newtonsoft.Json;

namespace Valrator.Libraries.WebApi.CylanceApi
{
	[JsonObject]
	public class GetThreatsRequest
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
