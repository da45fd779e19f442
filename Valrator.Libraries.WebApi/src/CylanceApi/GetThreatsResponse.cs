/*
 * Response page of ThreatData shaped like GetDeviceThreatsResponse, with a required data list, a
 * long total and optional query_options. Each element is read as ThreatData, so one element
 * missing a required key fails the whole response.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Valrator.Libraries.WebApi.CylanceApi
{
	[JsonObject]
	public class GetThreatsResponse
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
