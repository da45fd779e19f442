/*
 * Describes an account's subscription plan and its state for JSON exchange, plus two derived
 * flags. Copying is centralized in the copy constructor, which Clone calls, so a new stored field
 * needs adding only there.
 */
using Newtonsoft.Json;
using System;

namespace Valrator.Libraries.Model
{
    [JsonObject]
    public class AccountSubscription : ICloneable
    {
        [JsonProperty("accountId"), JsonRequired]
        public long AccountId { get; set; }
        [JsonProperty("type"), JsonRequired]
        public AccountSubscriptionType Type { get; set; }
        [JsonProperty("status"), JsonRequired]
        public AccountSubscriptionStatus Status { get; set; }
        [JsonProperty("maxDevices")]
        public int? MaxDevices { get; set; }
        [JsonProperty("startDate")]
        public DateTime? StartDate { get; set; }
        [JsonProperty("endDate")]
        public DateTime? EndDate { get; set; }
        [JsonProperty("daysAlertSent")]
        public int? DaysAlertSent { get; set; }
        [JsonProperty("timestamp")]   
        public DateTime? Timestamp { get; set; }       
        /// <summary>
        /// Recomputed on every read from Type and Status and has no setter, so it is written to
        /// JSON but cannot be set from it. For example, Type Monitor with Status Expiring gives
        /// true, while Type None gives false for any status.
        /// </summary>
        [JsonProperty("isValid")]
        public bool IsValid => Type != AccountSubscriptionType.None && (Status == AccountSubscriptionStatus.Active || Status == AccountSubscriptionStatus.Expiring);
        /// <summary>
        /// True only for the Monitor and Manage types, whatever the Status.
        /// </summary>
        [JsonProperty("isPaid")]
        public bool IsPaid => Type == AccountSubscriptionType.Monitor || Type == AccountSubscriptionType.Manage;

        public AccountSubscription()
        {
            
        }
        /// <summary>
        /// A null source yields an instance with all defaults instead of throwing; the derived
        /// flags need no copying.
        /// </summary>
        public AccountSubscription(AccountSubscription other)
        {
            if (other != null)
            {
                AccountId = other.AccountId;
                Type = other.Type;
                Status = other.Status;
                MaxDevices = other.MaxDevices;
                StartDate = other.StartDate;
                EndDate = other.EndDate;
                DaysAlertSent = other.DaysAlertSent;
                Timestamp = other.Timestamp;
            }
        }
        public override string ToString()
        {
            return $"[{Type}] Status: {Status} - Start: {StartDate} - End: {EndDate} - Devices: {MaxDevices}";
        }
        public virtual AccountSubscription Clone()
        {
            return new AccountSubscription(this);
        }
        object ICloneable.Clone()
        {
            return Clone();
        }
    }
}
