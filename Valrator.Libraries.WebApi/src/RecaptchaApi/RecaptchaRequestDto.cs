/*
 * Holds the secret and the challenge token for one verification call; RecaptchaApiClient.Verify
 * reads Secret and ResponseToken and sends them as query string parameters rather than as a JSON
 * body.
 */
using Newtonsoft.Json;

namespace Valrator.Libraries.WebApi.RecaptchaApi
{
    [JsonObject]
    public class RecaptchaRequestDto
    {
        private string secret;
        private string responseToken;
        /// <summary>
        /// remoteip is left out of serialized JSON when null, while secret and responseToken are
        /// required when deserializing.
        /// </summary>
        private string remoteip;

        /// <summary>
        /// Private site key
        /// </summary>
        [JsonProperty("secret"), JsonRequired]
        public string Secret
        {
            get { return secret; }
            set { secret = value; }
        }

        /// <summary>
        /// Challenge token from client
        /// </summary>
        [JsonProperty("responseToken"), JsonRequired]
        public string ResponseToken
        {
            get { return responseToken; }
            set { responseToken = value; }
        }

        /// <summary>
        /// Remote IP address (optional)
        /// </summary>
        [JsonProperty("remoteip", NullValueHandling = NullValueHandling.Ignore)]
        public string RemoteIP
        {
            get { return remoteip; }
            set { remoteip = value; }
        }
    }
}
