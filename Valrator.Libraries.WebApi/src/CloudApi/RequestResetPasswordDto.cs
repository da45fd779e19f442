/*
 * Carries an email, required on deserialization, and an optional captcha token.
 */
using Newtonsoft.Json;

namespace Valrator.Libraries.WebApi.CloudApi
{
	[JsonObject]
	public class RequestResetPasswordDto
	{
		[JsonProperty("email")]
		[JsonRequired]
		public string Email { get; set; }

		[JsonProperty("captchaToken")]
		public string CaptchaToken { get; set; }
	}
}
