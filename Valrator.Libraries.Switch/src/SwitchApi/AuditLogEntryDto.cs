/*
 * One audit log record as read from the switch's audit route. Timestamp, username, verb and
 * objectName are required, so a record missing any of them makes deserialization throw. mimeType
 * and parameters may be absent, in which case they stay null.
 */
using System;
using Newtonsoft.Json;

namespace Valrator.Libraries.Switch.SwitchApi
{
    [JsonObject]
    public class AuditLogEntryDto
    {
        private DateTime timestamp;
        private string username;
        private string verb;
        private string objectName;
        private string mimeType;
        /// <summary>
        /// Held as a plain string; nothing here parses what it contains.
        /// </summary>
        private string parameters;

        /// <summary>
        /// DateTime is a value type and can never be null, so JsonRequired here only guards against
        /// the property being absent.
        /// </summary>
        [JsonProperty("timestamp")]
        [JsonRequired]
        public DateTime Timestamp
        {
            get => timestamp;
            set => timestamp = value;
        }

        [JsonProperty("username")]
        [JsonRequired]
        public string Username
        {
            get => username;
            set => username = value;
        }

        [JsonProperty("verb")]
        [JsonRequired]
        public string Verb
        {
            get => verb;
            set => verb = value;
        }

        [JsonProperty("objectName")]
        [JsonRequired]
        public string ObjectName
        {
            get => objectName;
            set => objectName = value;
        }

        [JsonProperty("mimeType")]
        public string MimeType
        {
            get => mimeType;
            set => mimeType = value;
        }

        [JsonProperty("parameters")]
        public string Parameters
        {
            get => parameters;
            set => parameters = value;
        }
    }
}
