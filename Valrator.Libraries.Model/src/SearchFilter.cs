/*
 * SearchFilter is the JSON request shape for a search. It combines per-account filters, lists of
 * types, statuses and ids, an optional time window, a free-text term, a sort direction and paging.
 * No member is required. Every scalar is nullable and every list may be null, so an unset
 * criterion is distinguishable from false, 0 or an empty list. The copy constructor, which Clone
 * calls, duplicates each list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;


namespace Valrator.Libraries.Model
{
    [JsonObject]
    public class SearchFilter : ICloneable
    {
        /// <summary>
        /// Holds SearchAccountFilter objects. The copy constructor copies this list but not the
        /// filters inside it.
        /// </summary>
        [JsonProperty("accounts")]
        public List<SearchAccountFilter> Accounts { get; set; }

        [JsonProperty("accountTypes")]
        public List<AccountType> AccountTypes { get; set; }

        [JsonProperty("accountStatuses")]
        public List<AccountStatus> AccountStatuses { get; set; }

        [JsonProperty("accountSubscriptionTypes")]
        public List<AccountSubscriptionType> AccountSubscriptionTypes { get; set; }

        [JsonProperty("accountSubscriptionStatuses")]
        public List<AccountSubscriptionStatus> AccountSubscriptionStatuses { get; set; }

        [JsonProperty("providerAccountIds")]
        public List<long> ProviderAccountIds { get; set; }

        [JsonProperty("userIds")]
        public List<long> UserIds { get; set; }

        [JsonProperty("userTypes")]
        public List<UserType> UserTypes { get; set; }

        [JsonProperty("userStatuses")]
        public List<UserStatus> UserStatuses { get; set; }

        [JsonProperty("unitStatuses")]
        public List<UnitStatus> UnitStatuses { get; set; }

        [JsonProperty("cameraStreamStatuses")]
        public List<CameraStreamStatus> CameraStreamStatuses { get; set; }

        [JsonProperty("recordingServerStatuses")]
        public List<RecordingServerStatus> RecordingServerStatuses { get; set; }

        [JsonProperty("alertTypeIds")]
        public List<long> AlertTypeIds { get; set; }

        [JsonProperty("alertStatuses")]
        public List<AlertStatus> AlertStatuses { get; set; }

        [JsonProperty("manageTaskTypeIds")]
        public List<long> ManageTaskTypeIds { get; set; }

        [JsonProperty("manageTaskStatuses")]
        public List<ManageTaskStatus> ManageTaskStatuses { get; set; }

        [JsonProperty("updateTypeIds")]
        public List<long> UpdateTypeIds { get; set; }

        /// <summary>
        /// StartTimestamp and EndTimestamp are independent nullables, so either end of the window
        /// can be left unset.
        /// </summary>
        [JsonProperty("startTimestamp")]
        public DateTime? StartTimestamp { get; set; }

        [JsonProperty("endTimestamp")]
        public DateTime? EndTimestamp { get; set; }

        [JsonProperty("searchTerm")]
        public string SearchTerm { get; set; }

        /// <summary>
        /// Tri-state: null, true or false are all distinct values that can be sent.
        /// </summary>
        [JsonProperty("includeExpiredApplianceDefense")]
        public bool? IncludeExpiredApplianceDefense { get; set; }

        [JsonProperty("sortAsc")]
        public bool? SortAsc { get; set; }

        /// <summary>
        /// Paging members are nullable, so an absent page number or size stays null here rather
        /// than becoming 0.
        /// </summary>
        [JsonProperty("pageNumber")]
        public int? PageNumber { get; set; }

        [JsonProperty("pageSize")]
        public int? PageSize { get; set; }


        public SearchFilter()
        {}

        /// <summary>
        /// Copy constructor behind Clone. The order of assignments does not matter because each
        /// member is copied independently.
        /// </summary>
        public SearchFilter(SearchFilter other)
        {
            // A null source gives a filter with every criterion unset.
            if (other == null)
                return;

            // Only the outer list is new. Each SearchAccountFilter is shared, so changing, for
            // example, an account's UnitIds through the copy also changes the original. A deep
            // copy would need each element's Clone.
            Accounts = other.Accounts?.ToList();
            // The enum and long lists below hold values, so each ToList copy is fully independent
            // of the source.
            AccountTypes = other.AccountTypes?.ToList();
            AccountStatuses = other.AccountStatuses?.ToList();
            AccountSubscriptionTypes = other.AccountSubscriptionTypes?.ToList();
            AccountSubscriptionStatuses = other.AccountSubscriptionStatuses?.ToList();
            ProviderAccountIds = other.ProviderAccountIds?.ToList();
            UserIds = other.UserIds?.ToList();
            UserTypes = other.UserTypes?.ToList();
            UserStatuses = other.UserStatuses?.ToList();
            UnitStatuses = other.UnitStatuses?.ToList();
            CameraStreamStatuses = other.CameraStreamStatuses?.ToList();
            RecordingServerStatuses = other.RecordingServerStatuses?.ToList();
            ManageTaskStatuses = other.ManageTaskStatuses?.ToList();
            ManageTaskTypeIds = other.ManageTaskTypeIds?.ToList();
            AlertTypeIds = other.AlertTypeIds?.ToList();
            AlertStatuses = other.AlertStatuses?.ToList();
            UpdateTypeIds = other.UpdateTypeIds?.ToList();
            // Nullable value types and the string are assigned directly, since none of them can be
            // mutated in place.
            StartTimestamp = other.StartTimestamp;
            EndTimestamp = other.EndTimestamp;
            SearchTerm = other.SearchTerm;
            IncludeExpiredApplianceDefense = other.IncludeExpiredApplianceDefense;
            SortAsc = other.SortAsc;
            PageNumber = other.PageNumber;
            PageSize = other.PageSize;
        }

        /// <summary>
        /// Virtual copy entry point that delegates to the copy constructor.
        /// </summary>
        public virtual SearchFilter Clone() => new SearchFilter(this);

        object ICloneable.Clone() => Clone();
    }
}
