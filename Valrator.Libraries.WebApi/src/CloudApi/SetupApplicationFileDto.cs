/*
 * Describes one downloadable setup file by id, key, vendor, product name and product version; no
 * property is marked required.
 */
using Newtonsoft.Json;

namespace Valrator.Libraries.WebApi.CloudApi
{
	public class SetupApplicationFileDto
	{
		[JsonProperty("id")]
		public string Id { get; set; }

		[JsonProperty("key")]
		public string Key { get; set; }

		[JsonProperty("vendor")]
		public string Vendor { get; set; }

		[JsonProperty("productName")]
		public string ProductName { get; set; }

		[JsonProperty("productVersion")]
		public string ProductVersion { get; set; }
	}
}
