/*
 * Request body that pairs an Account with a User and a reCAPTCHA response token; Newtonsoft.Json
 * rejects JSON in which any of the three is missing or null.
 */
#region Using Directives

using Newtonsoft.Json;
using Valrator.Libraries.Model;

#endregion

namespace Valrator.Libraries.WebApi.CloudApi
{
    [JsonObject]
    public class CreateAccountDto
    {
        [JsonProperty("account")]
        [JsonRequired]
        public Account Account { get; set; }

        [JsonProperty("user")]
        [JsonRequired]
        public User User { get; set; }

        [JsonProperty("reCaptchaResponseToken")]
        [JsonRequired]
        public string ReCaptchaResponseToken { get; set; }
    }
}
