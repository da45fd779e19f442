/*
 * Represents one Milestone event entry for JSON. Each property wraps a private field, and ToString
 * puts the type, time and description on one line.
 */
using Newtonsoft.Json;
using System;

namespace Valrator.Libraries.Monitoring.Integration
{
    [JsonObject()]
    public class MilestoneLogEntry
    {
        #region Fields

        private DateTime timestamp;

        private string eventType;

        private string description;

        private string details;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Required.Always makes Newtonsoft.Json reject input that lacks this value or gives it as
        /// null. So every deserialized entry has a timestamp, type and description, and Details
        /// alone is optional.
        /// </summary>
        [JsonProperty("timestamp", Required = Required.Always)]
        public DateTime Timestamp { get => timestamp; set => timestamp = value; }

        [JsonProperty("eventType", Required = Required.Always)]
        public string EventType { get => eventType; set => eventType = value; }

        [JsonProperty("description", Required = Required.Always)]
        public string Description { get => description; set => description = value; }

        [JsonProperty("details", NullValueHandling = NullValueHandling.Ignore)]
        public string Details { get => details; set => details = value; }

        #endregion Properties

        #region Methods

        public override string ToString()
        {
            // The timestamp is formatted with the current culture's default DateTime format.
            return $"[{eventType} ({timestamp})] {description}";
        }

        #endregion Methods
    }
}
