/*
 * Carries credential data as a JSON object: a username, the current and new password and a list of
 * user names, all plain strings that serialize exactly as held.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Valrator.Libraries.Switch.Model
{
    [Newtonsoft.Json.JsonObject]
    public class Security
    {
        [Newtonsoft.Json.JsonProperty("newPassword")]
        public string NewPassword { get => newPassword; set => newPassword = value; }
        [Newtonsoft.Json.JsonProperty("password")]
        public string Password { get => password; set => password = value; }
        [Newtonsoft.Json.JsonProperty("username")]
        public string Username { get => username; set => username = value; }
        /// <summary>
        /// Null, not empty, when "users" is absent from the payload.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("users")]
        public List<string> Users { get => users; set => users = value; }
        private string newPassword;
        private string password;
        private string username;
        private List<string> users;
    }
}
