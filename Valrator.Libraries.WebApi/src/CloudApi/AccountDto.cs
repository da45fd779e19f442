/*
 * Builds a flat, JSON-named view of an Account: besides the inherited fields it carries image URLs
 * built from tokens, one location string, the provider account's name and favicon URL, counts read
 * from Stat and fields read from Subscription. The copying constructor reads all of these from a
 * source Account when it runs, so later changes to that account or its related objects do not
 * reach the DTO. The parameterless constructor leaves every field at its default, so
 * Newtonsoft.Json can create the object and then set its properties. Clone copies the stored
 * values, derived ones included, into a new AccountDto without recomputing them.
 */
#region Using Directives

using Newtonsoft.Json;
using Valrator.Libraries.Model;
using System;

#endregion

namespace Valrator.Libraries.WebApi.CloudApi
{
    [JsonObject]
    public class AccountDto : Account
    {
        /// <summary>
        /// The properties below exist only on the DTO, and each is written and read under the
        /// camel-case name in its JsonProperty attribute rather than the C# name.
        /// </summary>
        [JsonProperty("logoUrl")]
        public string LogoUrl { get; set; }

        [JsonProperty("faviconUrl")]
        public string FaviconUrl { get; set; }

        [JsonProperty("location")]
        public string Location { get; set; }

        [JsonProperty("providerAccountName")]
        public string ProviderAccountName { get; set; }

        [JsonProperty("providerAccountFaviconUrl")]
        public string ProviderAccountFaviconUrl { get; set; }

        /// <summary>
        /// Devices, OpenAlerts and CriticalAlerts are plain ints, so an object deserialized without
        /// these keys holds 0 rather than null.
        /// </summary>
        [JsonProperty("devices")]
        public int Devices { get; set; }

        [JsonProperty("openAlerts")]
        public int OpenAlerts { get; set; }

        [JsonProperty("criticalAlerts")]
        public int CriticalAlerts { get; set; }

        [JsonProperty("subscriptionType")]
        public AccountSubscriptionType SubscriptionType { get; set; }

        [JsonProperty("subscriptionStatus")]
        public AccountSubscriptionStatus SubscriptionStatus { get; set; }

        /// <summary>
        /// SubscriptionMaxDevices and the two subscription dates are nullable, so a JSON null stays
        /// null instead of becoming 0 or DateTime.MinValue.
        /// </summary>
        [JsonProperty("subscriptionMaxDevices")]
        public int? SubscriptionMaxDevices { get; set; }

        [JsonProperty("subscriptionStartDate")]
        public DateTime? SubscriptionStartDate { get; set; }

        [JsonProperty("subscriptionEndDate")]
        public DateTime? SubscriptionEndDate { get; set; }

        public AccountDto()
        {
        }

        public AccountDto(Account account)
        {
            // Only a null account is rejected here; the later reads of Stat and Subscription have
            // no guard, so both must be non-null or a NullReferenceException follows.
            if (account == null)
                throw new ArgumentNullException(nameof(account));

            // Copies the base fields one by one, so a field added to Account is carried over only
            // if it is also added here and in Clone.
            AccountId = account.AccountId;
            Name = account.Name;
            Type = account.Type;
            Status = account.Status;
            PrimaryUserId = account.PrimaryUserId;
            ProviderAccountId = account.ProviderAccountId;
            Phone = account.Phone;
            Address = account.Address;
            Address2 = account.Address2;
            City = account.City;
            StateProvince = account.StateProvince;
            ZipPostalCode = account.ZipPostalCode;
            CountryRegion = account.CountryRegion;
            SalesforceId = account.SalesforceId;
            LogoToken = account.LogoToken;
            FaviconToken = account.FaviconToken;
            Language = account.Language;
            CreateTimestamp = account.CreateTimestamp;
            UpdateTimestamp = account.UpdateTimestamp;
            // LogoUrl is a relative path under /api/images: a LogoToken of "abc" gives
            // "/api/images/abc", while a null or empty token gives null instead of a bare
            // "/api/images/". FaviconUrl below follows the same rule.
            LogoUrl = !string.IsNullOrEmpty(account.LogoToken)
                ? $"/api/images/{account.LogoToken}"
                : null;
            FaviconUrl = !string.IsNullOrEmpty(account.FaviconToken)
                ? $"/api/images/{account.FaviconToken}"
                : null;
            // Always joins the three parts with ", ", even when some are null or empty, because
            // interpolating null writes nothing: City "Austin", StateProvince null and
            // CountryRegion "US" give "Austin, , US", and all three null give ", , ".
            Location = $"{account.City}, {account.StateProvince}, {account.CountryRegion}";
            // A null ProviderAccount gives a null name; the ?. in the next check means the token
            // is dereferenced only when ProviderAccount exists and has a non-empty FaviconToken.
            ProviderAccountName = account.ProviderAccount?.Name;
            ProviderAccountFaviconUrl = !string.IsNullOrEmpty(account.ProviderAccount?.FaviconToken)
                ? $"/api/images/{account.ProviderAccount.FaviconToken}"
                : null;
            // These counts and the subscription fields below are a snapshot taken here; Stat and
            // Subscription themselves are not stored on the DTO.
            Devices = account.Stat.Devices;
            OpenAlerts = account.Stat.OpenAlerts;
            CriticalAlerts = account.Stat.CriticalAlerts;
            SubscriptionType = account.Subscription.Type;
            SubscriptionStatus = account.Subscription.Status;
            SubscriptionMaxDevices = account.Subscription.MaxDevices;
            SubscriptionStartDate = account.Subscription.StartDate;
            SubscriptionEndDate = account.Subscription.EndDate;
        }

        /// <summary>
        /// Unlike the constructor, this also copies Instance, Database and the process fields.
        /// PrimaryUser, ProviderAccount, Stat, Subscription and the lists stay null when unset, as
        /// they are after the constructor.
        /// </summary>
        public override Account Clone()
        {
            // The Locations and Tags lists are new lists holding the same elements, so adding to
            // one clone's list leaves the source's list unchanged.
            return new AccountDto
            {
                AccountId = AccountId,
                Name = Name,
                Type = Type,
                Status = Status,
                Instance = Instance,
                Database = Database,
                ProcessInstance = ProcessInstance,
                ProcessTimestamp = ProcessTimestamp,
                PrimaryUserId = PrimaryUserId,
                ProviderAccountId = ProviderAccountId,
                Phone = Phone,
                Address = Address,
                Address2 = Address2,
                City = City,
                StateProvince = StateProvince,
                ZipPostalCode = ZipPostalCode,
                CountryRegion = CountryRegion,
                SalesforceId = SalesforceId,
                LogoToken = LogoToken,
                FaviconToken = FaviconToken,
                Language = Language,
                CreateTimestamp = CreateTimestamp,
                UpdateTimestamp = UpdateTimestamp,
                PrimaryUser = PrimaryUser?.Clone(),
                ProviderAccount = ProviderAccount?.Clone(),
                Stat = Stat?.Clone(),
                Subscription = Subscription?.Clone(),
                Locations = Locations == null ? null : new System.Collections.Generic.List<Model.Location>(Locations),
                Tags = Tags == null ? null : new System.Collections.Generic.List<Model.Tag>(Tags),
                LogoUrl = LogoUrl,
                FaviconUrl = FaviconUrl,
                Location = Location,
                ProviderAccountName = ProviderAccountName,
                ProviderAccountFaviconUrl = ProviderAccountFaviconUrl,
                Devices = Devices,
                OpenAlerts = OpenAlerts,
                CriticalAlerts = CriticalAlerts,
                SubscriptionType = SubscriptionType,
                SubscriptionStatus = SubscriptionStatus,
                SubscriptionMaxDevices = SubscriptionMaxDevices,
                SubscriptionStartDate = SubscriptionStartDate,
                SubscriptionEndDate = SubscriptionEndDate
            };
        }
    }
}
