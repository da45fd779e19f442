/*
 * Holds a registration token together with an account email and password as JSON strings.
 */
using Newtonsoft.Json;

namespace Valrator.Libraries.WebApi.CloudApi
{
	public class SetupRegistrationTokenDto
	{
		[JsonProperty("token")]
		public string Token { get; set; }

		[JsonProperty("accountEmail")]
		public string AccountEmail { get; set; }

		[JsonProperty("accountPassword")]
		public string AccountPassword { get; set; }
	}
}
