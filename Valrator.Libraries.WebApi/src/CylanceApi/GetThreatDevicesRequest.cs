/*
 * Request body keyed by a required sha256 string, passed through with no format or length check,
 * plus optional query_options that is omitted when null.
 */
using Newtonsoft.Json;

namespace Valrator.Libraries.WebApi.CylanceApi
{
	[JsonObject]
	public class GetThreatDevicesRequest
	{
		private string sha256;

		private QueryOptions queryOptions;

		[JsonProperty("sha256")]
		[JsonRequired]
		public string Sha256
		{
			get
			{
				return this.sha256;
			}
			set
			{
				this.sha256 = value;
			}
		}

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
