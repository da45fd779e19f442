/*
 * SearchAccountFilter narrows a search to one account and, optionally, to lists of unit, location,
 * tag, service, recording server and camera ids within it. Only AccountId is required in JSON. The
 * copy constructor, which Clone uses, duplicates each id list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;


namespace Valrator.Libraries.Model
{
    [JsonObject]
    public class SearchAccountFilter : ICloneable
    {
        [JsonProperty("accountId"), JsonRequired]
        public long AccountId { get; set; }

        [JsonProperty("unitIds")]
        public List<long> UnitIds { get; set; }

        [JsonProperty("locationIds")]
        public List<long> LocationIds { get; set; }

        [JsonProperty("tagIds")]
        public List<long> TagIds { get; set; }

        [JsonProperty("vmsServiceIds")]
        public List<long> VmsServiceIds { get; set; }

        [JsonProperty("recordingServerIds")]
        public List<long> RecordingServerIds { get; set; }

        [JsonProperty("cameraIds")]
        public List<long> CameraIds { get; set; }


        public SearchAccountFilter()
        {}

        /// <summary>
        /// Convenience constructor that sets only the account and leaves every id list null.
        /// </summary>
        public SearchAccountFilter(long accountId)
        {
            AccountId = accountId;
        }

        public SearchAccountFilter(SearchAccountFilter other)
        {
            // Copying from null produces an empty filter with AccountId 0 and all lists null.
            if (other == null)
                return;

            AccountId = other.AccountId;
            // The lists hold longs, so each ToList gives a fully independent copy. A null list
            // stays null instead of becoming empty.
            UnitIds = other.UnitIds?.ToList();
            LocationIds = other.LocationIds?.ToList();
            TagIds = other.TagIds?.ToList();
            VmsServiceIds = other.VmsServiceIds?.ToList();
            RecordingServerIds = other.RecordingServerIds?.ToList();
            CameraIds = other.CameraIds?.ToList();
        }

        /// <summary>
        /// Virtual so subclasses can override the copy. It delegates to the copy constructor.
        /// </summary>
        public virtual SearchAccountFilter Clone() => new SearchAccountFilter(this);

        object ICloneable.Clone() => Clone();
    }
}
