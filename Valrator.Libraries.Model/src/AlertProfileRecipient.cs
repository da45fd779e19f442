/*
 * Describes one person who receives notifications for an alert profile, with contact details,
 * channel preferences and an optional email frequency, for JSON exchange. Clone copies every field
 * directly.
 */
using Newtonsoft.Json;
using System;

namespace Valrator.Libraries.Model
{
    [JsonObject]
    public class AlertProfileRecipient : ICloneable
    {
        /// <summary>
        /// The JSON key is alertRecipientId although the property is AlertProfileRecipientId, so
        /// payloads must use that key or deserialization fails.
        /// </summary>
        [JsonProperty("alertRecipientId"), JsonRequired]
        public long AlertProfileRecipientId { get; set; }
        [JsonProperty("alertProfileId"), JsonRequired]
        public long AlertProfileId { get; set; }
        [JsonProperty("name"), JsonRequired]
        public string Name { get; set; }
        [JsonProperty("email")]
        public string Email { get; set; }
        [JsonProperty("phone")]
        public string Phone { get; set; }
        /// <summary>
        /// EmailPreferred and PhonePreferred are separate required flags; nothing here stops both
        /// or neither from being true.
        /// </summary>
        [JsonProperty("emailPreferred"), JsonRequired]
        public bool EmailPreferred { get; set; }
        [JsonProperty("phonePreferred"), JsonRequired]
        public bool PhonePreferred { get; set; }
        /// <summary>
        /// Nullable, so null stands for no frequency set and is written to JSON as null.
        /// </summary>
        [JsonProperty("alertEmailFrequencyType")]
        public AlertEmailFrequencyType? AlertEmailFrequencyType { get; set; }

        public override string ToString()
        {
            return $"[{AlertProfileRecipientId}][{AlertProfileId}] {Name}";
        }
        public AlertProfileRecipient Clone()
        {
            return new AlertProfileRecipient
            {
                AlertProfileRecipientId = AlertProfileRecipientId,
                AlertProfileId = AlertProfileId,
                Name = Name,
                Email = Email,
                Phone = Phone,
                EmailPreferred = EmailPreferred,
                PhonePreferred = PhonePreferred,
                AlertEmailFrequencyType = AlertEmailFrequencyType,
            };
        }
        object ICloneable.Clone()
        {
            return Clone();
        }
    }
}
