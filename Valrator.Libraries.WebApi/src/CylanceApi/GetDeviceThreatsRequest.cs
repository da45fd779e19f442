/*
 * Request body pairing a required serial_number with optional query_options; a null SerialNumber
 * makes serialization throw, and a null QueryOptions omits the key.
 */
using Newtonsoft.Json;

namespace Valrator.Libraries.WebApi.CylanceApi
{
	[JsonObject]
	public class GetDeviceThreatsRequest
	{
		private string serialNumber;

		private QueryOptions queryOptions;

		[JsonProperty("serial_number")]
		[JsonRequired]
		public string SerialNumber
		{
			get
			{
				return this.serialNumber;
			}
			set
			{
				this.serialNumber = value;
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
