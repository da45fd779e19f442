/*
 * Carries one password change as JSON under the keys mac, ip, username, oldPassword and
 * newPassword, pairing the account's old and new password with a MAC and an IP address.
 */
using Newtonsoft.Json;

namespace Valrator.Libraries.WebApi.MonitorApi
{
    [JsonObject]
    public class ChangePasswordDto
    {
        private string macAddress;
        private string ipAddress;
        private string username;
        private string oldPassword;
        private string newPassword;

        /// <summary>
        /// All five properties are JsonRequired, so Json.NET rejects a payload where any of them is
        /// missing or null, and serializing an instance with a null value throws as well.
        /// </summary>
        [JsonProperty("mac"), JsonRequired]
        public string MacAddress
        {
            get { return macAddress; }
            set { macAddress = value; }
        }

        [JsonProperty("ip"), JsonRequired]
        public string IPAddress
        {
            get { return ipAddress; }
            set { ipAddress = value; }
        }

        [JsonProperty("username"), JsonRequired]
        public string Username
        {
            get { return username; }
            set { username = value; }
        }

        [JsonProperty("oldPassword"), JsonRequired]
        public string OldPassword
        {
            get { return oldPassword; }
            set { oldPassword = value; }
        }

        [JsonProperty("newPassword"), JsonRequired]
        public string NewPassword
        {
            get { return newPassword; }
            set { newPassword = value; }
        }
    }
}
