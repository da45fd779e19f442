/*
 * Response page of DeviceData, shaped like the threat responses. It has no JsonObject attribute,
 * which changes nothing here because every member carries JsonProperty. A missing or null data or
 * total fails deserialization.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Valrator.Libraries.WebApi.CylanceApi
{
	public class GetDevicesResponse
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
