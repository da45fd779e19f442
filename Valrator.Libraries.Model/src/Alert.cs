/*
 * Represents one alert raised for an account and optionally a unit, with acknowledgement and
 * closure details, for JSON exchange. The type name and category are not stored; they are read
 * through AlertType.GetAlertType from AlertTypeId. Clone deep-copies the related unit and users.
 * The extension class filters alert sequences by alert type or by status.
 */
using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Valrator.Libraries.Model
{
    [JsonObject]
    public class Alert : ICloneable
    {
        [JsonProperty("alertId"), JsonRequired]
        public long AlertId { get; set; }
        [JsonProperty("accountId"), JsonRequired]
        public long AccountId { get; set; }
        [JsonProperty("unitId")]
        public long? UnitId { get; set; }
        [JsonProperty("alertTypeId"), JsonRequired]
        public long AlertTypeId { get; set; }
        /// <summary>
        /// Computed from AlertTypeId each time it is read and has no setter, so serialization
        /// writes it but deserialization cannot set it.
        /// </summary>
        [JsonProperty("alertTypeName")]
        public string AlertTypeName => AlertType.GetAlertType(AlertTypeId).Name;
        [JsonProperty("alertTypeCategory")]
        public string AlertTypeCategory => AlertType.GetAlertType(AlertTypeId).Category;
        [JsonProperty("timestamp")]
        public DateTime? Timestamp { get; set; }
        [JsonProperty("status"), JsonRequired]
        public AlertStatus Status { get; set; }
        [JsonProperty("message"), JsonRequired]
        public string Message { get; set; }
        [JsonProperty("sourceKey")]
        public string SourceKey { get; set; }
        [JsonProperty("sourcePort")]
        public int? SourcePort { get; set; }
        [JsonProperty("acknowledgedTimestamp")]
        public DateTime? AcknowledgedTimestamp { get; set; }
        [JsonProperty("acknowledgedUserId")]
        public long? AcknowledgedUserId { get; set; }
        [JsonProperty("closedTimestamp")]
        public DateTime? ClosedTimestamp { get; set; }
        [JsonProperty("closedUserId")]
        public long? ClosedUserId { get; set; }
        [JsonProperty("unit")]
        public Unit Unit { get; set; }
        [JsonProperty("acknowledgedUser")]
        public User AcknowledgedUser { get; set; }
        [JsonProperty("closedUser")]
        public User ClosedUser { get; set; }
        /// <summary>
        /// Any status other than Closed counts as open. Because JsonObject opts public properties
        /// in by default, this flag is serialized too.
        /// </summary>
        public bool IsOpen => Status != AlertStatus.Closed;
        public override string ToString()
        {
            return $"({AlertId}) [{UnitId}/{AlertTypeId}] {Timestamp} -- {Message}";
        }
        /// <summary>
        /// Copies stored fields only, so the derived type name and category follow from the copied
        /// AlertTypeId. Unit and both users are cloned through their own Clone when not null.
        /// </summary>
        public virtual Alert Clone()
        {
            return new Alert
            {
                AlertId = this.AlertId,
                AccountId = this.AccountId,
                UnitId = this.UnitId,
                AlertTypeId = this.AlertTypeId,
                Timestamp = this.Timestamp,
                Status = this.Status,
                Message = this.Message,
                SourceKey = this.SourceKey,
                SourcePort = this.SourcePort,
                AcknowledgedTimestamp = this.AcknowledgedTimestamp,
                AcknowledgedUserId = this.AcknowledgedUserId,
                ClosedTimestamp = this.ClosedTimestamp,
                ClosedUserId = this.ClosedUserId,
                Unit = this.Unit?.Clone(),
                AcknowledgedUser = this.AcknowledgedUser?.Clone(),
                ClosedUser = this.ClosedUser?.Clone(),
            };
        }
        object ICloneable.Clone()
        {
            return Clone();
        }
    }
    public static class AlertExtensions
    {
        /// <summary>
        /// Keeps alerts whose AlertTypeId equals that of any given type. Filtering is deferred
        /// until enumeration, and passing no types yields no alerts.
        /// </summary>
        public static IEnumerable<Alert> OfType(this IEnumerable<Alert> source, params AlertType[] alertTypes)
        {
            return source.Where(a => alertTypes.Any(aa => a.AlertTypeId == aa.AlertTypeId));
        }
        /// <summary>
        /// Keeps alerts whose status is among those given, so calling it with no statuses returns
        /// an empty sequence.
        /// </summary>
        public static IEnumerable<Alert> OfType(this IEnumerable<Alert> source, params AlertStatus[] statuses)
        {
            return source.Where(a => statuses.Contains(a.Status));
        }
    }
}
