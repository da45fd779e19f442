using System;
using Newtonsoft.Json;

namespace Valrator.Libraries.WebApi
{
    /// <summary>
    /// A bearer token as the token endpoints answer it (OAuth password grant: access_token,
    /// .issued, .expires in UTC). A new instance is empty: no token, Issued and Expires at
    /// DateTime.MinValue.
    /// </summary>
    [JsonObject]
    public class AuthenticationToken
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty(".issued")]
        public DateTime Issued { get; set; }

        [JsonProperty(".expires")]
        public DateTime Expires { get; set; }
    }
}
