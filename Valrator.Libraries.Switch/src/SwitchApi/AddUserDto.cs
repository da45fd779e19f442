/*
 * JSON body for the admin security route that adds a user. Both fields are required, so a missing
 * one makes deserialization throw and a null one makes serialization throw.
 */
using Newtonsoft.Json;

namespace Valrator.Libraries.Switch.SwitchApi
{
    [JsonObject]
    public class AddUserDto
    {
        private string username;
        private string password;

        [JsonProperty("username")]
        [JsonRequired]
        public string Username
        {
            get => username;
            set => username = value;
        }

        [JsonProperty("password")]
        [JsonRequired]
        public string Password
        {
            get => password;
            set => password = value;
        }
    }
}
