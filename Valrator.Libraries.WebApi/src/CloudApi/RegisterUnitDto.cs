/*
 * Registration request for a unit. Serial number and model name must be present and non-null when
 * deserialized; name, account, location, tag ids and a full Unit are optional.
 */
using Newtonsoft.Json;
using Valrator.Libraries.Model;
using System.Collections.Generic;

namespace Valrator.Libraries.WebApi.CloudApi
{
	[JsonObject]
	public class RegisterUnitDto
	{
		[JsonProperty("serialNumber")]
		[JsonRequired]
		public string SerialNumber { get; set; }

		[JsonProperty("modelName")]
		[JsonRequired]
		public string ModelName { get; set; }

		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("accountId")]
		public long? AccountId { get; set; }

		[JsonProperty("locationId")]
		public long? LocationId { get; set; }

		[JsonProperty("tagIds")]
		public List<long> TagIds { get; set; }

		[JsonProperty("unit")]
		public Unit Unit { get; set; }
	}
}
