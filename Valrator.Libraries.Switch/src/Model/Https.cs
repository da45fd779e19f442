/*
 * Holds HTTP and HTTPS settings as a Newtonsoft.Json model, where each property maps one JSON key
 * onto a private backing field with no logic in the accessors. The flags are nullable, so a key
 * missing from the JSON stays null rather than false.
 */
namespace Valrator.Libraries.Switch.Model
{
    using Newtonsoft.Json;

    [JsonObject]
    public class Https
    {
        [JsonProperty("certificate")]
        public Certificate Certificate
        {
            get
            {
                return this.certificate;
            }

            set
            {
                this.certificate = value;
            }
        }

        [JsonProperty("http")]
        public bool? HttpEnabled
        {
            get
            {
                return this.httpEnabled;
            }

            set
            {
                this.httpEnabled = value;
            }
        }

        [JsonProperty("https")]
        public bool? HttpsEnabled
        {
            get
            {
                return this.httpsEnabled;
            }
            set
            {
                this.httpsEnabled = value;

            }
        }

        /// <summary>
        /// Typed as object, so Json.NET keeps whatever value arrives under key, such as a string,
        /// or a JToken for an object or array, and callers must check its runtime type.
        /// </summary>
        [JsonProperty("key")]
        public object Key
        {
            get
            {
                return this.key;
            }

            set
            {
                this.key = value;
            }
        }

        [JsonProperty("keyMatchesCertificate")]
        public bool? KeyMatchesCertificate
        {
            get
            {
                return this.keyMatchesCertificate;
            }

            set
            {
                this.keyMatchesCertificate = value;
            }
        }

        Certificate certificate;
        bool? httpEnabled;
        bool? httpsEnabled;
        object key;
        bool? keyMatchesCertificate;
    }
}
