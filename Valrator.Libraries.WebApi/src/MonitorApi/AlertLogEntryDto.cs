using System;
using Newtonsoft.Json;

namespace Valrator.Libraries.WebApi.MonitorApi
{
    /// <summary>
    /// One entry of the alert log.
    /// </summary>
    [JsonObject]
    public class AlertLogEntryDto
    {
        /// <summary>
        /// Date stamp for event in UTC
        /// </summary>
        [JsonProperty("timestamp"), JsonRequired]
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// Event type: Camera Not Connected, eg.
        /// </summary>
        [JsonProperty("eventType"), JsonRequired]
        public string EventType { get; set; }

        /// <summary>
        /// Identifier within the client application as to what emitted the message: Camera 192.168.1.145, eg.
        /// </summary>
        [JsonProperty("eventSource", NullValueHandling = NullValueHandling.Ignore)]
        public string EventSource { get; set; }

        /// <summary>
        /// Message: Camera 192.168.1.145 has gone down or is not reachable
        /// </summary>
        [JsonProperty("description"), JsonRequired]
        public string Description { get; set; }

        /// <summary>
        /// Free-form extra text; left out of JSON when null.
        /// </summary>
        [JsonProperty("details", NullValueHandling = NullValueHandling.Ignore)]
        public string Details { get; set; }
    }
}
