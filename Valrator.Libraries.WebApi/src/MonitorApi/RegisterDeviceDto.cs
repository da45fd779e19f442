/*
 * Models a device registration request as one JSON object with the keys mac, ip, register,
 * username and password. Each value sits in a private backing field behind a plain getter and
 * setter.
 */
using Newtonsoft.Json;

namespace Valrator.Libraries.WebApi.MonitorApi
{
    [JsonObject]
    public class RegisterDeviceDto
    {
        private string macAddress;
        private string ipAddress;
        private bool register;
        private string username;
        private string password;

        /// <summary>
        /// JsonRequired makes Json.NET reject a payload whose key is missing or null, and it
        /// refuses to write a null value. All five must therefore be set before sending.
        /// </summary>
        [JsonProperty("mac")]
        [JsonRequired]
        public string MacAddress
        {
            get { return macAddress; }
            set { macAddress = value; }
        }

        [JsonProperty("ip")]
        [JsonRequired]
        public string IPAddress
        {
            get
            {
                return ipAddress;
            }
            set { ipAddress = value; }
        }

        /// <summary>
        /// The bool counts as required too: a payload without the register key fails rather than
        /// falling back to false.
        /// </summary>
        [JsonProperty("register")]
        [JsonRequired]
        public bool Register
        {
            get
            {
                return register;
            }
            set { register = value; }
        }

        [JsonProperty("username")]
        [JsonRequired]
        public string Username
        {
            get
            {
                return username;
            }
            set { username = value; }
        }

        [JsonProperty("password")]
        [JsonRequired]
        public string Password
        {
            get
            {
                return password;
            }
            set { password = value; }
        }
    }
}
