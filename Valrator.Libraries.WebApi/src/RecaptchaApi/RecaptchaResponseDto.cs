/*
 * Holds the verification reply parsed from JSON. RecaptchaHelper tests Success and writes this
 * object's ToString into the exception it throws for a failed token.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Valrator.Libraries.WebApi.RecaptchaApi
{
    [JsonObject]
    public class RecaptchaResponseDto
    {
        private bool success;
        /// <summary>
        /// challenge_ts is JsonRequired like success, so a reply that lacks it fails to deserialize
        /// even when success is present.
        /// </summary>
        private DateTime challengeTs;
        private string hostname;
        /// <summary>
        /// Filled from the hyphenated error-codes key; without an initializer it stays null when
        /// the reply omits that key.
        /// </summary>
        private List<string> errorCodes;

        /// <summary>
        /// Whether challenge was successful
        /// </summary>
        [JsonProperty("success"), JsonRequired]
        public bool Success
        {
            get { return success; }
            set { success = value; }
        }

        /// <summary>
        /// Challenge timestamp
        /// </summary>
        [JsonProperty("challenge_ts"), JsonRequired]
        public DateTime ChallengeTs
        {
            get { return challengeTs; }
            set { challengeTs = value; }
        }

        /// <summary>
        /// Hostname that served the reCaptcha widget that generated the challenge response
        /// </summary>
        [JsonProperty("hostname", NullValueHandling = NullValueHandling.Ignore)]
        public string Hostname
        {
            get { return hostname; }
            set { hostname = value; }
        }

        /// <summary>
        /// Error codes if applicable
        /// </summary>
        [JsonProperty("error-codes", NullValueHandling = NullValueHandling.Ignore)]
        public List<string> ErrorCodes
        {
            get { return errorCodes; }
            set { errorCodes = value; }
        }

        public override string ToString()
        {
            // Error codes are joined with " || ", so a list of a and b prints as a || b, and the
            // timestamp uses the current culture's DateTime format.
            return string.Format("Success: {0}, ChallengeTs: {1}, Hostname: {2}, ErrorCodes: {3}", Success, ChallengeTs, Hostname, string.Join(" || ", ErrorCodes));
        }
    }
}
