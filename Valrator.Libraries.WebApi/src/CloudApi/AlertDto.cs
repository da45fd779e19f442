/*
 * Extends Alert with display fields for its account, unit and location, so one object carries them
 * all in JSON. The constructor copies the alert's own fields, sets Unit and the two users from
 * their Clone results, and reads the account fields from a separate Account that may be null.
 * Clone copies every stored value, derived ones included, into a new AlertDto.
 */
#region Using Directives

using Newtonsoft.Json;
using Valrator.Libraries.Model;
using System;

#endregion

namespace Valrator.Libraries.WebApi.CloudApi
{
    [JsonObject]
    public class AlertDto : Alert
    {
        [JsonProperty("accountName")]
        public string AccountName { get; set; }

        /// <summary>
        /// Nullable, so an alert built without an account serializes accountStatus as null rather
        /// than as the enum's default.
        /// </summary>
        [JsonProperty("accountStatus")]
        public AccountStatus? AccountStatus { get; set; }

        [JsonProperty("accountFaviconUrl")]
        public string AccountFaviconUrl { get; set; }

        [JsonProperty("unitName")]
        public string UnitName { get; set; }

        [JsonProperty("serialNumber")]
        public string SerialNumber { get; set; }

        [JsonProperty("locationName")]
        public string LocationName { get; set; }

        public AlertDto()
        {
        }

        /// <summary>
        /// Only alert is required; a null account leaves AccountName, AccountStatus and
        /// AccountFaviconUrl null.
        /// </summary>
        public AlertDto(Alert alert, Account account)
        {
            if (alert == null)
                throw new ArgumentNullException(nameof(alert));

            AlertId = alert.AlertId;
            AccountId = alert.AccountId;
            UnitId = alert.UnitId;
            AlertTypeId = alert.AlertTypeId;
            Timestamp = alert.Timestamp;
            Status = alert.Status;
            Message = alert.Message;
            SourceKey = alert.SourceKey;
            SourcePort = alert.SourcePort;
            AcknowledgedTimestamp = alert.AcknowledgedTimestamp;
            AcknowledgedUserId = alert.AcknowledgedUserId;
            ClosedTimestamp = alert.ClosedTimestamp;
            ClosedUserId = alert.ClosedUserId;
            // A null Unit or user stays null through ?. instead of having Clone called on it.
            Unit = alert.Unit?.Clone();
            AcknowledgedUser = alert.AcknowledgedUser?.Clone();
            ClosedUser = alert.ClosedUser?.Clone();
            AccountName = account?.Name;
            AccountStatus = account?.Status;
            // Built as /api/images/ plus the token only when the token is non-empty; a null
            // account or an empty token gives null.
            AccountFaviconUrl = !string.IsNullOrEmpty(account?.FaviconToken)
                ? $"/api/images/{account.FaviconToken}"
                : null;
            // Read from alert.Unit; a null Unit, or a Unit with no Location, gives null here.
            UnitName = alert.Unit?.Name;
            SerialNumber = alert.Unit?.SerialNumber;
            LocationName = alert.Unit?.Location?.Name;
        }

        public override Alert Clone()
        {
            return new AlertDto
            {
                AlertId = AlertId,
                AccountId = AccountId,
                UnitId = UnitId,
                AlertTypeId = AlertTypeId,
                Timestamp = Timestamp,
                Status = Status,
                Message = Message,
                SourceKey = SourceKey,
                SourcePort = SourcePort,
                AcknowledgedTimestamp = AcknowledgedTimestamp,
                AcknowledgedUserId = AcknowledgedUserId,
                ClosedTimestamp = ClosedTimestamp,
                ClosedUserId = ClosedUserId,
                Unit = Unit?.Clone(),
                AcknowledgedUser = AcknowledgedUser?.Clone(),
                ClosedUser = ClosedUser?.Clone(),
                AccountName = AccountName,
                AccountStatus = AccountStatus,
                AccountFaviconUrl = AccountFaviconUrl,
                UnitName = UnitName,
                SerialNumber = SerialNumber,
                LocationName = LocationName
            };
        }
    }
}
