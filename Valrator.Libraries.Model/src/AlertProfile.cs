/*
 * Defines a named, switchable rule that decides which alerts reach its recipients, filtering by
 * alert type, unit location and unit tags. Both MatchesAlert overloads apply these filters in
 * order and stop at the first one that fails. An empty filter list means no restriction. The lists
 * must be non-null when matching, since they are read without null checks.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valrator.Libraries.Model
{
    [JsonObject]
    public class AlertProfile : ICloneable
    {
        [JsonProperty("alertProfileId"), JsonRequired]
        public long AlertProfileId { get; set; }
        [JsonProperty("accountId"), JsonRequired]
        public long AccountId { get; set; }
        [JsonProperty("name"), JsonRequired]
        public string Name { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }
        [JsonProperty("enabled"), JsonRequired]
        public bool Enabled { get; set; }       
        [JsonProperty("matchType"), JsonRequired]
        public MatchType MatchType { get; set; }
        [JsonProperty("lastNotificationTimestamp")]
        public DateTime? LastNotificationTimestamp { get; set; }
        [JsonProperty("alertTypes")]
        public List<AlertType> AlertTypes { get; set; }
        [JsonProperty("locations")]
        public List<Location> Locations { get; set; }
        [JsonProperty("tags")]
        public List<Tag> Tags { get; set; }
        [JsonProperty("recipients")]
        public List<AlertProfileRecipient> Recipients { get; set; }

        public bool MatchesAlert(Alert alert)
        {
            if (alert == null) throw new ArgumentNullException(nameof(alert));

            if (!Enabled) return false;

            // An empty AlertTypes list accepts every alert type; otherwise the alert's type id
            // must appear in the list.
            if (AlertTypes.Any() && !AlertTypes.Any(at => at.AlertTypeId == alert.AlertTypeId)) return false;

            return true;
        }
        /// <summary>
        /// Also checks the unit. Its LocationId must be among Locations when that list is
        /// non-empty, and its tags are compared with Tags according to MatchType.
        /// </summary>
        public bool MatchesAlert(Alert alert, Unit unit)
        {
            if (alert == null) throw new ArgumentNullException(nameof(alert));
            if (unit == null) throw new ArgumentNullException(nameof(unit));

            if (!Enabled) return false;
            if (AlertTypes.Any() && !AlertTypes.Any(at => at.AlertTypeId == alert.AlertTypeId)) return false;
            if (Locations.Any() && !Locations.Any(l => l.LocationId == unit.LocationId)) return false;
            // With profile tags 1 and 2 and unit tags 2 and 3, All fails because tag 1 is missing,
            // Any passes on tag 2, and None fails because tag 2 is shared. Any other MatchType
            // value skips the tag test.
            if (Tags.Any())
            {
                if (MatchType == MatchType.All && !Tags.All(t => unit.Tags.Any(ut => t.TagId == ut.TagId))) return false;
                if (MatchType == MatchType.Any && !Tags.Any(t => unit.Tags.Any(ut => t.TagId == ut.TagId))) return false;
                if (MatchType == MatchType.None && !Tags.All(t => unit.Tags.All(ut => t.TagId != ut.TagId))) return false;
            }

            return true;
        }
        public override string ToString()
        {
            return $"[{AlertProfileId}] {Name}";
        }
        /// <summary>
        /// Lists are new List instances holding the same element objects. Adding to a copy's list
        /// leaves the source alone, but changing an element changes both.
        /// </summary>
        public AlertProfile Clone()
        {
            return new AlertProfile
            {
                AlertProfileId = AlertProfileId,
                AccountId = AccountId,
                Name = Name,
                Description = Description,
                Enabled = Enabled,
                MatchType = MatchType,
                AlertTypes = AlertTypes?.ToList(),
                Locations = Locations?.ToList(),
                Tags = Tags?.ToList(),
                Recipients = Recipients?.ToList(),
            };
        }
        object ICloneable.Clone()
        {
            return Clone();
        }
    }
}
