/*
 * Wraps a single JSON value of any type under the required key value.
 */
using Newtonsoft.Json;

namespace Valrator.Libraries.WebApi.CloudApi
{
	[JsonObject]
	public class SimpleValue
	{
		[JsonProperty("value")]
		[JsonRequired]
		public dynamic Value { get; set; }
	}
}
