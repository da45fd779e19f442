using Newtonsoft.Json;
using System;
using System.Text;

namespace Valrator.Libraries.WebApi.MonitorApi
{
    [JsonObject]
    public class SolarWindsConfigurationDto
    {
        private bool enabled;
        private string serverUri;
        private string username;
        private string password;
        

        [JsonProperty("enabled", NullValueHandling = NullValueHandling.Ignore)]
        public bool Enabled
        {
            get
            {
                return enabled;
            }
            set
            {
                enabled = value;
            }
        }

        [JsonProperty("serverUri", NullValueHandling = NullValueHandling.Ignore)]
        public string ServerUri
        {
            get
            {
                return serverUri;
            }
            set
            {
                serverUri = value;
            }
        }


        [JsonProperty("username", NullValueHandling = NullValueHandling.Ignore)]
        public string Username
        {
            get
            {
                return username;
            }
            set
            {
                username = value;

            }
        }

        [JsonProperty("password", NullValueHandling = NullValueHandling.Ignore)]
        public string Password
        {
            get
            {
                return password;
            }
            // Stores the Base64 of the UTF-8 bytes, so the getter returns the encoded form, never
            // the plain text: "abc" reads back as "YWJj". A null value stays null, and a value
            // read back from JSON gets encoded a second time.
            set
            {
                password = value == null ? null : Convert.ToBase64String(Encoding.UTF8.GetBytes(value));

            }
        }

       
    }
}
