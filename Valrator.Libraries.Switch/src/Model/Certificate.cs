/*
 * Describes one certificate as JSON: identity text fields, the signature algorithm, a validity
 * window and a version number. The values are only stored; nothing here parses the fingerprint or
 * checks the dates.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace Valrator.Libraries.Switch.Model
{
    [JsonObject]
    public class Certificate
    {
        /// <summary>
        /// Kept exactly as the payload gave it. Nothing here normalizes its case or spacing before
        /// it is compared elsewhere.
        /// </summary>
        private string fingerprint;

        [JsonProperty("fingerprint")]
        public string Fingerprint
        {
            get { return fingerprint; }
            set { fingerprint = value; }
        }

        private string issuer;

        [JsonProperty("issuer")]
        public string Issuer
        {
            get { return issuer; }
            set { issuer = value; }
        }

        private string serialNumber;

        [JsonProperty("serialNumber")]
        public string SerialNumber
        {
            get { return serialNumber; }
            set { serialNumber = value; }
        }

        private string signatureAlgorithm;

        [JsonProperty("signatureAlgorithm")]
        public string SignatureAlgorithm
        {
            get { return signatureAlgorithm; }
            set { signatureAlgorithm = value; }
        }

        private string subject;

        [JsonProperty("subject")]
        public string Subject
        {
            get { return subject; }
            set { subject = value; }
        }

        /// <summary>
        /// Json.NET parses the date string into a DateTime, and a missing key leaves
        /// DateTime.MinValue. The resulting Kind depends on whether the string carries an offset
        /// and on the serializer's DateTimeZoneHandling.
        /// </summary>
        private DateTime validFrom;

        [JsonProperty("validFrom")]
        public DateTime ValidFrom
        {
            get { return validFrom; }
            set { validFrom = value; }
        }

        /// <summary>
        /// Nothing enforces that ValidTo is later than ValidFrom. An expiry test such as ValidTo
        /// &lt; DateTime.UtcNow must account for the Kind set during parsing.
        /// </summary>
        private DateTime validTo;

        [JsonProperty("validTo")]
        public DateTime ValidTo
        {
            get { return validTo; }
            set { validTo = value; }
        }

        /// <summary>
        /// Zero when the key is absent.
        /// </summary>
        private int version;

        [JsonProperty("version")]
        public int Version
        {
            get { return version; }
            set { version = value; }
        }

    }

}
