using Newtonsoft.Json;

namespace Valrator.Libraries.WebApi.MonitorApi
{
    /// <summary>
    /// Error body returned by the monitor API.
    /// </summary>
    [JsonObject]
    public class ApiErrorDto
    {
        private int errorCode;
        private string message;
        private string detail;

        /// <summary>
        /// Codes are: 1 - Invalid user auth, 2 - No users enabled, 3 - Method not allowed
        /// </summary>
        [JsonProperty("code"), JsonRequired]
        public int ErrorCode
        {
            get { return errorCode; }
            set { errorCode = value; }
        }

        /// <summary>
        /// User friendly readable error code (i.e. Invalid user auth; bad_password, etc.)
        /// </summary>
        [JsonProperty("message", NullValueHandling = NullValueHandling.Ignore)]
        public string Message
        {
            get { return message; }
            set { message = value; }
        }

        /// <summary>
        /// Detail for the error code (i.e. Provided username/password combination does not exist.)
        /// </summary>
        [JsonProperty("detail", NullValueHandling = NullValueHandling.Ignore)]
        public string Detail
        {
            get { return detail; }
            set { detail = value; }
        }

        /// <summary>
        /// Needed for deserialization.
        /// </summary>
        public ApiErrorDto()
        {
        }

        /// <summary>
        /// Message and detail stay null, so they are left out of the JSON.
        /// </summary>
        public ApiErrorDto(int errorCode)
        {
            this.errorCode = errorCode;
        }

        public ApiErrorDto(int errorCode, string message, string detail)
        {
            this.errorCode = errorCode;
            this.message = message;
            this.detail = detail;
        }
    }
}
