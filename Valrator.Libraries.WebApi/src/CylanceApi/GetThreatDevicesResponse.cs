/*
 * Response page of DeviceData records: data and total are required on read, so a missing or null
 * key throws, while query_options is optional. An empty data array with total 0 is still a valid
 * page.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Valrator.Libraries.WebApi.CylanceApi
{
	[JsonObject]
	public class GetThreatDevicesResponse
	{
		private List<DeviceData> data;

		private long total;

		private QueryOptions queryOptions;

		[JsonProperty("data")]
		[JsonRequired]
		public List<DeviceData> Data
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
