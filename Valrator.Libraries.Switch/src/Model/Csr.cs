/*
 * Carries three subject fields, common name, country and organization, as plain strings keyed by
 * their camelCase JSON names.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Valrator.Libraries.Switch.Model
{
    [JsonObject]
    public class Csr
    {
        /// <summary>
        /// Each field is null when its key is missing, and no length or format rule is applied
        /// here.
        /// </summary>
        private string commonName;

        [JsonProperty("commonName")]
        public string CommonName
        {
            get { return commonName; }
            set { commonName = value; }
        }

        private string country;

        [JsonProperty("country")]
        public string Country
        {
            get { return country; }
            set { country = value; }
        }

        private string organization;

        [JsonProperty("organization")]
        public string Organization
        {
            get { return organization; }
            set { organization = value; }
        }


    }

}
