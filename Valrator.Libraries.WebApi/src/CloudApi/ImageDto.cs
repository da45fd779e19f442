/*
 * Carries one image as a string under the JSON key imageData, which must be present and non-null
 * when deserialized.
 */
using Newtonsoft.Json;

namespace Valrator.Libraries.WebApi.CloudApi
{
	[JsonObject]
	public class ImageDto
	{
		[JsonProperty("imageData")]
		[JsonRequired]
		public string ImageData { get; set; }
	}
}
