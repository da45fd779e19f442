/*
 * Body for a password change: the current username and password plus the replacement. All three
 * are required, so leaving newPassword null makes serialization throw before any request is sent.
 */
using Newtonsoft.Json;

namespace Valrator.Libraries.Switch.SwitchApi
{
    [JsonObject]
    public class ChangeSwitchPasswordDto
    {
        private string username;
        private string password;
        private string newPassword;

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

        [JsonProperty("newPassword")]
        [JsonRequired]
        public string NewPassword
        {
            get => newPassword;
            set => newPassword = value;
        }
    }
}
