/*
 * Names the user to remove. The required username is the entire DELETE body, shaped as
 * {"username": ...}.
 */
using Newtonsoft.Json;

namespace Valrator.Libraries.Switch.SwitchApi
{
    [JsonObject]
    public class DeleteUserDto
    {
        private string username;

        [JsonProperty("username")]
        [JsonRequired]
        public string Username
        {
            get => username;
            set => username = value;
        }
    }
}
