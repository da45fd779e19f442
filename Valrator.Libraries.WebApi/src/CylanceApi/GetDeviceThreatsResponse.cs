/*
 * Response page of ThreatData: data is required but may be an empty array, total is a required
 * long, and query_options is optional. A missing or null data key throws on read; nothing checks
 * total against data.Count.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Valrator.Libraries.WebApi.CylanceApi
{
	[JsonObject]
	public class GetDeviceThreatsResponse
	{
		private List<ThreatData> data;

		private long total;

		private QueryOptions queryOptions;

		[JsonProperty("data")]
		[JsonRequired]
		public List<ThreatData> Data
		{
			get
			{
				return this.data;
			}
			set
			{
				this.data = value;
			}
		}

		[JsonProperty("total")]
		[JsonRequired]
		public long Total
		{
			get
			{
				return this.total;
			}
			set
			{
				this.total = value;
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
