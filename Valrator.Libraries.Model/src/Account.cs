/*
 * Holds one account as exchanged in JSON through Newtonsoft.Json. It has required identity fields,
 * optional contact and branding fields, and nested related objects such as the primary user, the
 * provider account, stats, subscription, locations and tags. Four properties are marked
 * JsonIgnore, so they never travel in JSON but are kept in memory and copied by Clone. Clone
 * builds a deep copy by calling Clone on each nested object and list element, and the ICloneable
 * form returns that same copy typed as object.
 */
using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Valrator.Libraries.Model
{
    [JsonObject]
	public class Account : ICloneable
	{
        /// <summary>
        /// JsonRequired fields must be present in incoming JSON or Newtonsoft deserialization
        /// throws; here that applies to AccountId, Name, Type and Status.
        /// </summary>
        [JsonProperty("accountId"), JsonRequired]
        public long AccountId { get; set; }
        [JsonProperty("name"), JsonRequired]
        public string Name { get; set; }
        [JsonProperty("type"), JsonRequired]
        public AccountType Type { get; set; }
        [JsonProperty("status"), JsonRequired]
        public AccountStatus Status { get; set; }
        /// <summary>
        /// Instance, Database, ProcessInstance and ProcessTimestamp are left out of JSON in both
        /// directions, so after deserialization they keep their defaults until set in code.
        /// </summary>
        [JsonIgnore]
        public string Instance { get; set; }
        [JsonIgnore]
        public string Database { get; set; }
        [JsonIgnore]
        public string ProcessInstance { get; set; }
        [JsonIgnore]
        public DateTime? ProcessTimestamp { get; set; }
        /// <summary>
        /// PrimaryUserId and ProviderAccountId are nullable, so null means no link; nothing here
        /// keeps them in step with the PrimaryUser and ProviderAccount objects.
        /// </summary>
        [JsonProperty("primaryUserId")]
        public long? PrimaryUserId { get; set; }
        [JsonProperty("providerAccountId")]
        public long? ProviderAccountId { get; set; }
        [JsonProperty("phone")]
        public string Phone { get; set; }
        [JsonProperty("address")]
        public string Address { get; set; }
        [JsonProperty("address2")]
        public string Address2 { get; set; }
        [JsonProperty("city")]
        public string City { get; set; }
        [JsonProperty("stateProvince")]
        public string StateProvince { get; set; }
        [JsonProperty("zipPostalCode")]
        public string ZipPostalCode { get; set; }
        [JsonProperty("countryRegion")]
        public string CountryRegion { get; set; }
        [JsonProperty("salesforceId")]
        public string SalesforceId { get; set; }
        [JsonProperty("logoToken")]
        public string LogoToken { get; set; }
        [JsonProperty("faviconToken")]
        public string FaviconToken { get; set; }
        [JsonProperty("language")]
        public string Language { get; set; }
        [JsonProperty("createTimestamp")]
        public DateTime? CreateTimestamp { get; set; }
        [JsonProperty("updateTimestamp")]
        public DateTime? UpdateTimestamp { get; set; }
        [JsonProperty("primaryUser")]
        public User PrimaryUser { get; set; }
        /// <summary>
        /// ProviderAccount has the same type as its owner, so accounts can form a chain that Clone
        /// walks recursively.
        /// </summary>
        [JsonProperty("providerAccount")]
        public Account ProviderAccount { get; set; }
        [JsonProperty("stat")]
        public AccountStat Stat { get; set; }
        [JsonProperty("subscription")]
        public AccountSubscription Subscription { get; set; }
        [JsonProperty("locations")]
        public List<Location> Locations { get; set; }
        [JsonProperty("tags")]
        public List<Tag> Tags { get; set; }
        public override string ToString()
        {
            // Gives text such as "(42) Main Office" from AccountId and Name.
            return $"({AccountId}) {Name}";
        }
        /// <summary>
        /// Virtual so derived account types can return their own copy. Value and string fields are
        /// assigned directly, while each nested object goes through its own Clone, guarded by ?. so
        /// a null reference stays null.
        /// </summary>
        public virtual Account Clone()
        {
            return new Account
            {
                AccountId = this.AccountId,
                Name = this.Name,
                Type = this.Type,
                Status = this.Status,
                Instance = this.Instance,
                Database = this.Database,
                ProcessInstance = this.ProcessInstance,
                ProcessTimestamp = this.ProcessTimestamp,
                PrimaryUserId = this.PrimaryUserId,
                ProviderAccountId = this.ProviderAccountId,
                Phone = this.Phone,
                Address = this.Address,
                Address2 = this.Address2,
                City = this.City,
                StateProvince = this.StateProvince,
                ZipPostalCode = this.ZipPostalCode,
                CountryRegion = this.CountryRegion,
                SalesforceId = this.SalesforceId,
                LogoToken = this.LogoToken,
                FaviconToken = this.FaviconToken,
                Language = this.Language,
                CreateTimestamp = this.CreateTimestamp,
                UpdateTimestamp = this.UpdateTimestamp,
                PrimaryUser = this.PrimaryUser?.Clone(),
                ProviderAccount = this.ProviderAccount?.Clone(),
                Stat = this.Stat?.Clone(),
                Subscription = this.Subscription?.Clone(),
                Locations = this.Locations?.Select(l => l?.Clone()).ToList(),
                Tags = this.Tags?.Select(t => t?.Clone()).ToList(),
            };
        }
        /// <summary>
        /// Forwards to the typed Clone, so callers holding an ICloneable get the same deep copy.
        /// </summary>
        object ICloneable.Clone()
        {
            return this.Clone();
        }
    }
}
