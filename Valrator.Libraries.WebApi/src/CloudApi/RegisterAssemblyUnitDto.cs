/*
 * Pairs a Unit with a reseller id string. Deserialization fails if either key is absent or null.
 */
using Newtonsoft.Json;
using Valrator.Libraries.Model;

namespace Valrator.Libraries.WebApi.CloudApi
{
	[JsonObject]
	public class RegisterAssemblyUnitDto
	{
		[JsonProperty("unit")]
		[JsonRequired]
		public Unit Unit { get; set; }

		[JsonProperty("resellerId")]
		[JsonRequired]
		public string ResellerId { get; set; }
	}
}
