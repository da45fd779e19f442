using System;
using Newtonsoft.Json;

namespace Valrator.Libraries.Model
{
    /// <summary>
    /// Implements IPassword over the stored hash and salt.
    /// </summary>
    [JsonObject]
    public class UnitCredential : ICloneable, IPassword
    {
        [JsonProperty("unitCredentialId"), JsonRequired]
        public long UnitCredentialId { get; set; }

        [JsonProperty("accountId"), JsonRequired]
        public long AccountId { get; set; }

        [JsonProperty("unitId"), JsonRequired]
        public long UnitId { get; set; }

        [JsonProperty("unitKey"), JsonRequired]
        public string UnitKey { get; set; }

        [JsonProperty("passwordHash"), JsonRequired]
        public string PasswordHash { get; set; }

        [JsonProperty("passwordSalt"), JsonRequired]
        public string PasswordSalt { get; set; }

        [JsonProperty("timestamp")]
        public DateTime? Timestamp { get; set; }

        /// <summary>
        /// The hash and salt are left out of this string.
        /// </summary>
        public override string ToString()
        {
            return $"({UnitCredentialId}) [{AccountId}/{UnitId}] {UnitKey}";
        }

        /// <summary>
        /// Copies all seven properties into a separate instance.
        /// </summary>
        public UnitCredential Clone()
        {
            return new UnitCredential()
            {
                UnitCredentialId = UnitCredentialId,
                AccountId = AccountId,
                UnitId = UnitId,
                UnitKey = UnitKey,
                PasswordHash = PasswordHash,
                PasswordSalt = PasswordSalt,
                Timestamp = Timestamp,
            };
        }

        object ICloneable.Clone() => Clone();
    }

    /// <summary>
    /// UnitId is nullable and not required in JSON, so a license can exist without being tied to a
    /// unit.
    /// </summary>
    [JsonObject]
    public class UnitLicense : ICloneable
    {
        [JsonProperty("unitLicenseId"), JsonRequired]
        public long UnitLicenseId { get; set; }

        [JsonProperty("accountId"), JsonRequired]
        public long AccountId { get; set; }

        [JsonProperty("unitId")]
        public long? UnitId { get; set; }

        [JsonProperty("license"), JsonRequired]
        public string License { get; set; }

        [JsonProperty("timestamp")]
        public DateTime? Timestamp { get; set; }

        public override string ToString()
        {
            // A null UnitId prints as empty, and the License text itself is not shown.
            return $"({UnitLicenseId}) [{AccountId}/{UnitId}] {Timestamp}";
        }

        /// <summary>
        /// Copies all five properties.
        /// </summary>
        public UnitLicense Clone()
        {
            return new UnitLicense()
            {
                UnitLicenseId = UnitLicenseId,
                AccountId = AccountId,
                UnitId = UnitId,
                License = License,
                Timestamp = Timestamp,
            };
        }

        object ICloneable.Clone() => Clone();
    }

    [JsonObject]
    public class UnitRefreshToken : ICloneable
    {
        [JsonProperty("unitRefreshTokenId"), JsonRequired]
        public long UnitRefreshTokenId { get; set; }

        [JsonProperty("accountId"), JsonRequired]
        public long AccountId { get; set; }

        [JsonProperty("unitId"), JsonRequired]
        public long UnitId { get; set; }

        [JsonProperty("token"), JsonRequired]
        public string Token { get; set; }

        [JsonProperty("tokenClient"), JsonRequired]
        public string TokenClient { get; set; }

        /// <summary>
        /// The three issue and expiry times are non-nullable and required, so every token carries a
        /// full set.
        /// </summary>
        [JsonProperty("firstIssued"), JsonRequired]
        public DateTime FirstIssued { get; set; }

        [JsonProperty("lastIssued"), JsonRequired]
        public DateTime LastIssued { get; set; }

        [JsonProperty("expires"), JsonRequired]
        public DateTime Expires { get; set; }

        [JsonProperty("ip"), JsonRequired]
        public string IP { get; set; }

        [JsonProperty("ticket"), JsonRequired]
        public string Ticket { get; set; }

        /// <summary>
        /// This string leaves out the raw Token, so logging it does not log the token.
        /// </summary>
        public override string ToString()
        {
            // The Ticket is left out too, and the times use DateTime's default culture-dependent
            // format.
            return $"({UnitRefreshTokenId}) [{AccountId}/{UnitId}] {TokenClient} :: {FirstIssued} - {Expires} ({LastIssued} - {IP})";
        }

        public UnitRefreshToken Clone()
        {
            // Copies all ten fields, including the raw Token and Ticket.
            return new UnitRefreshToken()
            {
                UnitRefreshTokenId = UnitRefreshTokenId,
                AccountId = AccountId,
                UnitId = UnitId,
                Token = Token,
                TokenClient = TokenClient,
                FirstIssued = FirstIssued,
                LastIssued = LastIssued,
                Expires = Expires,
                IP = IP,
                Ticket = Ticket,
            };
        }

        object ICloneable.Clone() => Clone();
    }

    [JsonObject]
    public class UnitTag : ICloneable
    {
        [JsonProperty("unitId")]
        public long UnitId { get; set; }

        [JsonProperty("tagId")]
        public long TagId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// Builds a new Tag on every read, so changing the returned object never changes this
        /// UnitTag.
        /// </summary>
        public Tag Tag => new Tag()
        {
            TagId = TagId,
            Name = Name,
            Description = Description,
        };

        /// <summary>
        /// Virtual so a derived type can return its own copy; the ICloneable path below goes
        /// through this override.
        /// </summary>
        public virtual UnitTag Clone()
        {
            return new UnitTag()
            {
                UnitId = UnitId,
                TagId = TagId,
                Name = Name,
                Description = Description,
            };
        }

        object ICloneable.Clone() => Clone();
    }
}
