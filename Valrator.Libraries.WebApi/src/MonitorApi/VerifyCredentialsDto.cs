/*
 * Carries the credentials to check against a device: the mac, ip, username and password keys of
 * RegisterDeviceDto without its register flag, so the two serialize alike apart from that key.
 */
using Newtonsoft.Json;

namespace Valrator.Libraries.WebApi.MonitorApi
{
    [JsonObject]
    public class VerifyCredentialsDto
    {
        private string macAddress;
        private string ipAddress;
        private string username;
        private string password;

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



        /// <summary>
        /// All four keys are required, and the password is stored exactly as given, with none of
        /// the Base64 encoding that SolarWindsConfigurationDto.Password applies.
        /// </summary>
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
