namespace Valrator.Libraries.Switch.Model
{
    using Newtonsoft.Json;

    /// <summary>
    /// Error response received from Atrium APIs
    /// </summary>
    [JsonObject]
    public class Error
    {
        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>
        /// The message.
        /// </value>
        [JsonProperty("message")]
        public string Message
        {
            // Null when the error reply carries no "message".
            get
            {
                return this.message;
            }

            set
            {
                this.message = value;
            }
        }

        /// <summary>
        /// Gets or sets the message key.
        /// </summary>
        /// <value>
        /// The message key.
        /// </value>
        [JsonProperty("messageKey")]
        public string MessageKey
        {
            // Null when absent; a key suited to matching errors in code rather than the display
            // text.
            get
            {
                return this.messageKey;
            }

            set
            {
                this.messageKey = value;
            }
        }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>
        /// The status.
        /// </value>
        [JsonProperty("status")]
        public int? Status
        {
            // Nullable so an error body without "status" stays distinct from a zero status.
            get
            {
                return this.status;
            }

            set
            {
                this.status = value;
            }
        }

        /// <summary>
        /// Gets or sets the source.
        /// </summary>
        /// <value>
        /// The source.
        /// </value>
        [JsonProperty("source")]
        public string Source
        {
            // Null when the reply omits "source".
            get
            {
                return this.source;
            }

            set
            {
                this.source = value;
            }
        }

        /// <summary>
        /// Gets or sets the line.
        /// </summary>
        /// <value>
        /// The line.
        /// </value>
        [JsonProperty("line")]
        public int? Line
        {
            // Nullable so a missing "line" stays distinct from line zero.
            get
            {
                return this.line;
            }

            set
            {
                this.line = value;
            }
        }

        /// <summary>
        /// The message
        /// </summary>
        string message;

        /// <summary>
        /// The message key
        /// </summary>
        string messageKey;

        /// <summary>
        /// The status
        /// </summary>
        int? status;

        /// <summary>
        /// The source
        /// </summary>
        string source;

        /// <summary>
        /// The line
        /// </summary>
        int? line;
    }
}
