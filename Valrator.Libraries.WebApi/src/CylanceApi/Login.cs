using Newtonsoft.Json;

namespace Valrator.Libraries.WebApi.CylanceApi
{
    /// <summary>
    /// JSON body of the token request.
    /// </summary>
    [JsonObject]
    public class Login
    {
        /// <summary>
        /// The JSON names are fixed by JsonProperty, so renaming the properties leaves the body
        /// {"username": …, "password": …} unchanged.
        /// </summary>
        public Login(string username, string password)
        {
            Username = username;
            Password = password;
        }

        [JsonProperty("username")]
        public string Username { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }
    }
}
