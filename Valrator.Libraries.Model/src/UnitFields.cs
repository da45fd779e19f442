/*
 * Holds one unit's warranty and appliance-defense state as a JSON record, along with who
 * registered, activated, overrode and last updated it. Constructors seed the identity and
 * unit-type fields, and the fluent setters change the record in place and return it so calls can
 * be chained. Static calculators derive the warranty start date, the warranty length in years for
 * a unit type and model, and the defense start and end dates. The extension methods apply these to
 * the record's own timestamps. For ServerSwitchIQ types, CalculateWarrantyDates then grants,
 * resets or revokes the extended warranty based on the subscription and a 30-day window after
 * activation. The format helpers turn the dates into log text.
 */
using System;
using Newtonsoft.Json;

namespace Valrator.Libraries.Model
{
    [JsonObject]
    public class UnitFields : ICloneable
    {
        /// <summary>
        /// The four JsonRequired keys must be present and non-null when Newtonsoft.Json reads the
        /// JSON; every other field may be missing.
        /// </summary>
        [JsonProperty("unitFieldId"), JsonRequired]
        public long UnitFieldId { get; set; }
        [JsonProperty("unitKey"), JsonRequired]
        public string UnitKey { get; set; }
        [JsonProperty("accountId"), JsonRequired]
        public long AccountId { get; set; }
        [JsonProperty("unitId"), JsonRequired]
        public long UnitId { get; set; }

        /// <summary>
        /// Not nullable, so a missing value reads as default(UnitType); CalculateWarrantyDuration
        /// maps any type it does not list to 0 years.
        /// </summary>
        [JsonProperty("unitType")]
        public UnitType UnitType { get; set; }
        [JsonProperty("unitModel")]
        public string UnitModel { get; set; }
        [JsonProperty("unitSerial")]
        public string UnitSerial { get; set; }

        [JsonProperty("manufactureTimestamp")]
        public DateTime? ManufactureTimestamp { get; set; }
        /// <summary>
        /// The effective expiration: CalculateWarrantyDates sets it to the standard date,
        /// GrantExtendedWarranty moves it to the extended date, and RevokeExtendedWarranty and
        /// ResetExtendedWarranty move it back to the standard date.
        /// </summary>
        [JsonProperty("warrantyExpiration")]
        public DateTime? WarrantyExpiration { get; set; }

        [JsonProperty("standardWarrantyExpiration")]
        public DateTime? StandardWarrantyExpiration { get; set; }
        [JsonProperty("extendedWarrantyExpiration")]
        public DateTime? ExtendedWarrantyExpiration { get; set; }

        /// <summary>
        /// Granted and Revoked together give three states: neither set, only Granted set
        /// (HasExtendedWarranty), or both set (IsExtendedWarrantyRevoked); Revoked alone makes both
        /// flags false.
        /// </summary>
        [JsonProperty("extendedWarrantyGranted")]
        public DateTime? ExtendedWarrantyGranted { get; set; }
        [JsonProperty("extendedWarrantyRevoked")]
        public DateTime? ExtendedWarrantyRevoked { get; set; }

        [JsonProperty("applianceDefenseExpiration")]
        public DateTime? ApplianceDefenseExpiration { get; set; }

        [JsonProperty("registrationUserId")]
        public long? RegistrationUserId { get; set; }
        [JsonProperty("registrationTimestamp")]
        public DateTime? RegistrationTimestamp { get; set; }

        [JsonProperty("activationAccountId")]
        public long? ActivationAccountId { get; set; }
        [JsonProperty("activationUserId")]
        public long? ActivationUserId { get; set; }
        [JsonProperty("activationTimestamp")]
        public DateTime? ActivationTimestamp { get; set; }

        /// <summary>
        /// In this file the override fields are only read by ToString and FormatChanges; no
        /// calculation here uses them.
        /// </summary>
        [JsonProperty("overrideWarrantyExpiration")]
        public DateTime? OverrideWarrantyExpiration { get; set; }
        [JsonProperty("overrideApplianceDefenseExpiration")]
        public DateTime? OverrideApplianceDefenseExpiration { get; set; }

        [JsonProperty("overrideUserId")]
        public long? OverrideUserId { get; set; }
        [JsonProperty("overrideTimestamp")]
        public DateTime? OverrideTimestamp { get; set; }

        [JsonProperty("updateUserId")]
        public long? UpdateUserId { get; set; }
        [JsonProperty("updateTimestamp")]
        public DateTime? UpdateTimestamp { get; set; }

        /// <summary>
        /// Derived from ActivationTimestamp and has no setter, so it changes only when that
        /// timestamp changes.
        /// </summary>
        [JsonProperty("isActivated")]
        public bool IsActivated => ActivationTimestamp != null;

        [JsonProperty("hasExtendedWarranty")]
        public bool HasExtendedWarranty => ExtendedWarrantyGranted != null && ExtendedWarrantyRevoked == null;

        [JsonProperty("isExtendedWarrantyRevoked")]
        public bool IsExtendedWarrantyRevoked => ExtendedWarrantyGranted != null && ExtendedWarrantyRevoked != null;

        public UnitFields() { }

        /// <summary>
        /// The account and unit ids start at 0 until SetRegistered supplies them.
        /// </summary>
        public UnitFields(string unitKey) : this(unitKey, 0L, 0L) { }

        /// <summary>
        /// A null unit yields a null key, zero ids and the default UnitType, because the null Type
        /// falls through the ?? in the main constructor.
        /// </summary>
        public UnitFields(Unit unit) : this(unit?.UnitKey, unit?.AccountId ?? 0L, unit?.UnitId ?? 0L, unit?.Type, unit?.ModelName, unit?.SerialNumber) { }

        public UnitFields(string unitKey, UnitType unitType, string unitModel, string unitSerial) : this(unitKey, 0L, 0L, unitType, unitModel, unitSerial) { }

        /// <summary>
        /// A null unitType becomes default(UnitType), which matches what a missing JSON value
        /// produces.
        /// </summary>
        public UnitFields(string unitKey, long accountId = 0L, long unitId = 0L, UnitType? unitType = null, string unitModel = null, string unitSerial = null)
        {
            UnitKey = unitKey;
            AccountId = accountId;
            UnitId = unitId;
            UnitType = unitType ?? default(UnitType);
            UnitModel = unitModel;
            UnitSerial = unitSerial;
        }

        /// <summary>
        /// Copies all 25 settable properties; they are value types or strings, so the copy can
        /// change without affecting the source. A null source leaves every field at its default.
        /// </summary>
        public UnitFields(UnitFields other)
        {
            if (other != null)
            {
                UnitFieldId = other.UnitFieldId;
                UnitKey = other.UnitKey;
                AccountId = other.AccountId;
                UnitId = other.UnitId;
                UnitType = other.UnitType;
                UnitModel = other.UnitModel;
                UnitSerial = other.UnitSerial;
                ManufactureTimestamp = other.ManufactureTimestamp;
                WarrantyExpiration = other.WarrantyExpiration;
                StandardWarrantyExpiration = other.StandardWarrantyExpiration;
                ExtendedWarrantyExpiration = other.ExtendedWarrantyExpiration;
                ExtendedWarrantyGranted = other.ExtendedWarrantyGranted;
                ExtendedWarrantyRevoked = other.ExtendedWarrantyRevoked;
                ApplianceDefenseExpiration = other.ApplianceDefenseExpiration;
                RegistrationUserId = other.RegistrationUserId;
                RegistrationTimestamp = other.RegistrationTimestamp;
                ActivationAccountId = other.ActivationAccountId;
                ActivationUserId = other.ActivationUserId;
                ActivationTimestamp = other.ActivationTimestamp;
                OverrideWarrantyExpiration = other.OverrideWarrantyExpiration;
                OverrideApplianceDefenseExpiration = other.OverrideApplianceDefenseExpiration;
                OverrideUserId = other.OverrideUserId;
                OverrideTimestamp = other.OverrideTimestamp;
                UpdateUserId = other.UpdateUserId;
                UpdateTimestamp = other.UpdateTimestamp;
            }
        }

        public UnitFields SetUnitProperties(UnitType unitType, string unitModel, string unitSerial)
        {
            UnitType = unitType;
            UnitModel = unitModel;
            UnitSerial = unitSerial;

            return this;
        }

        /// <summary>
        /// Overwrites the ids; the timestamp falls back to the current UTC time, while a null
        /// userId stays null.
        /// </summary>
        public UnitFields SetRegistered(long accountId, long unitId, long? userId = null, DateTime? registrationTimestamp = null)
        {
            AccountId = accountId;
            UnitId = unitId;
            RegistrationUserId = userId;
            RegistrationTimestamp = registrationTimestamp ?? DateTime.UtcNow;

            return this;
        }

        /// <summary>
        /// Sets IsActivated to true, but the warranty and defense dates, which depend on
        /// ActivationTimestamp, change only when CalculateWarrantyDates or
        /// CalculateApplianceDefenseDates runs again.
        /// </summary>
        public UnitFields SetActivated(long accountId, long? userId = null, DateTime? activationTimestamp = null)
        {
            ActivationAccountId = accountId;
            ActivationUserId = userId;
            ActivationTimestamp = activationTimestamp ?? DateTime.UtcNow;

            return this;
        }

        /// <summary>
        /// Does nothing once the warranty is revoked, and only ResetExtendedWarranty clears that
        /// state. Otherwise WarrantyExpiration takes the first non-null of the extended date, the
        /// standard date and its current value. A grant time that is already stored is kept, so
        /// repeated grants keep the first timestamp.
        /// </summary>
        public UnitFields GrantExtendedWarranty(DateTime? utcNow = null)
        {
            if (IsExtendedWarrantyRevoked == false)
            {
                WarrantyExpiration = ExtendedWarrantyExpiration ?? StandardWarrantyExpiration ?? WarrantyExpiration;
                ExtendedWarrantyGranted = ExtendedWarrantyGranted ?? utcNow ?? DateTime.UtcNow;
            }

            return this;
        }

        /// <summary>
        /// Always drops WarrantyExpiration back to the standard date when one exists, even if
        /// nothing was granted. The Revoked stamp is written only while the warranty is granted and
        /// not yet revoked, so the first revoke time survives later calls.
        /// </summary>
        public UnitFields RevokeExtendedWarranty(DateTime? utcNow = null)
        {
            WarrantyExpiration = StandardWarrantyExpiration ?? WarrantyExpiration;

            if (HasExtendedWarranty)
                ExtendedWarrantyRevoked = utcNow ?? DateTime.UtcNow;

            return this;
        }

        /// <summary>
        /// Clears both stamps and returns the record to the never-granted state, so a later
        /// GrantExtendedWarranty takes effect again.
        /// </summary>
        public UnitFields ResetExtendedWarranty()
        {
            WarrantyExpiration = StandardWarrantyExpiration ?? WarrantyExpiration;
            ExtendedWarrantyGranted = null;
            ExtendedWarrantyRevoked = null;

            return this;
        }

        public static DateTime CalculateWarrantyStartDate(DateTime manufactureDate, DateTime? activationDate)
        {
            // Uses the earlier of the activation date and manufacture plus 90 days, with the time
            // of day removed. With manufacture day M, activation at M+30 gives M+30 and activation
            // at M+120 gives M+90. A null activation makes the lifted comparison false, which also
            // gives M+90.
            return (activationDate < manufactureDate.AddDays(90.0) ? activationDate.Value : manufactureDate.AddDays(90.0)).Date;
        }

        /// <summary>
        /// Returns whole years. Of the listed types, only ServerSwitchIQ and ServerSwitchIQ2G
        /// models without the "SAL-" prefix return a longer value when hasExtended is true (5
        /// against 3). They are therefore the only units that get an ExtendedWarrantyExpiration. A
        /// null model always takes the non-prefix branch.
        /// </summary>
        public static int CalculateWarrantyDuration(UnitType unitType, string modelName = null, bool hasExtended = false)
        {
            switch (unitType)
            {
                case UnitType.Core:
                    return 3;
                case UnitType.Core2G:
                    return modelName?.StartsWith("VA4-") == true ? 3 : 5;
                case UnitType.ServerSwitchIQ:
                case UnitType.ServerSwitchIQ2G:
                    return modelName?.StartsWith("SAL-") == true ? 2 : (hasExtended ? 5 : 3);
                case UnitType.Dell:
                    return modelName?.StartsWith("DPE") == true ? 5 : 3;
                default:
                    return 0;
            }
        }

        public static DateTime? CalculateApplianceDefenseStartDate(DateTime? manufactureDate, DateTime? activationDate)
        {
            // Unlike the warranty start, a late activation falls back to the manufacture date
            // itself, not to manufacture plus 90. Activation at M+120 gives M. A null manufacture
            // date makes the comparison false and returns null, even when an activation date
            // exists.
            DateTime? defenseStart = (activationDate < manufactureDate?.AddDays(90.0)) ? activationDate : manufactureDate;
            return defenseStart?.Date;
        }

        public static DateTime? CalculateApplianceDefenseEndDate(DateTime? manufactureDate, DateTime? activationDate)
        {
            DateTime? defenseStart = CalculateApplianceDefenseStartDate(manufactureDate, activationDate);
            // The start date plus 3 years; a null start gives a null end.
            return defenseStart?.AddYears(3);
        }

        public static string FormatDate(DateTime? date)
        {
            // A null date prints as "<null>" so a missing value is visible in logs.
            return (date != null) ? $"{date:yyyy-MM-dd}" : "<null>";
        }

        public static string FormatDate(DateTime? date, DateTime? overridden)
        {
            return FormatDate(date) + (overridden != null ? " (Overridden: " + FormatDate(overridden) + ")" : "");
        }

        public static string FormatDateChange(DateTime? oldDate, DateTime? newDate)
        {
            // Compares the full DateTime values, including the time of day. Two times on the same
            // day therefore print as a change, for example "D => D", while identical values print
            // as "D (unchanged)".
            return oldDate != newDate ? FormatDate(oldDate) + " => " + FormatDate(newDate) : FormatDate(newDate) + " (unchanged)";
        }

        /// <summary>
        /// Both records are dereferenced without null checks. The Granted and Revoked tags appear
        /// only when the old record had no stamp and the new one has one. An override section
        /// appears when either side carries an override.
        /// </summary>
        public static string FormatChanges(UnitFields oldFields, UnitFields newFields)
        {
            bool isExtendedWarrantyGranted = oldFields.ExtendedWarrantyGranted == null && newFields.ExtendedWarrantyGranted != null;
            bool isExtendedWarrantyRevoked = oldFields.ExtendedWarrantyRevoked == null && newFields.ExtendedWarrantyRevoked != null;

            bool hasWarrantyOverride = oldFields.OverrideWarrantyExpiration != null || newFields.OverrideWarrantyExpiration != null;
            bool hasApplianceDefenseOverride = oldFields.OverrideApplianceDefenseExpiration != null || newFields.OverrideApplianceDefenseExpiration != null;

            return string.Join(" - ", new string[] {
                "Warranty: " + FormatDateChange(oldFields.WarrantyExpiration, newFields.WarrantyExpiration) + (hasWarrantyOverride ? " (Overridden: " + FormatDateChange(oldFields.OverrideWarrantyExpiration, newFields.OverrideWarrantyExpiration) + ")" : ""),
                "Standard: " + FormatDateChange(oldFields.StandardWarrantyExpiration, newFields.StandardWarrantyExpiration),
                "Extended: " + FormatDateChange(oldFields.ExtendedWarrantyExpiration, newFields.ExtendedWarrantyExpiration) + (isExtendedWarrantyGranted ? " [Granted: " + FormatDate(newFields.ExtendedWarrantyGranted) + "]" : "") + (isExtendedWarrantyRevoked ? " [Revoked: " + FormatDate(newFields.ExtendedWarrantyRevoked) + "]" : ""),
                "ApplianceDefense: " + FormatDateChange(oldFields.ApplianceDefenseExpiration, newFields.ApplianceDefenseExpiration) + (hasApplianceDefenseOverride ? " (Overridden: " + FormatDateChange(oldFields.OverrideApplianceDefenseExpiration, newFields.OverrideApplianceDefenseExpiration) + ")" : ""),
            });
        }

        public override string ToString()
        {
            // Prints the ids and key, then every tracked date, with overrides and
            // extended-warranty stamps shown next to the dates they relate to.
            return $"({UnitFieldId}) [Account/UnitId: {AccountId}/{UnitId}] {UnitKey} :: " + string.Join(" - ", new string[] {
                "Manufacture Date: " + FormatDate(ManufactureTimestamp),
                "Activation Date: " + FormatDate(ActivationTimestamp),
                "Registration Date: " + FormatDate(RegistrationTimestamp),
                "Warranty Expiration: " + FormatDate(WarrantyExpiration, OverrideWarrantyExpiration),
                "Standard Warranty: " + FormatDate(StandardWarrantyExpiration),
                "Extended Warranty: " + FormatDate(ExtendedWarrantyExpiration) + " (Granted/Revoked: " + FormatDate(ExtendedWarrantyGranted) + " / " + FormatDate(ExtendedWarrantyRevoked) + ")",
                "ApplianceDefense Expiration: " + FormatDate(ApplianceDefenseExpiration, OverrideApplianceDefenseExpiration),
            });
        }

        public UnitFields Clone()
        {
            // Goes through the copy constructor, so the clone is a full copy that shares no
            // mutable state with the original.
            return new UnitFields(this);
        }

        object ICloneable.Clone() => Clone();
    }

    /// <summary>
    /// Null-tolerant wrappers that run the static calculators on a record's own manufacture and
    /// activation timestamps.
    /// </summary>
    public static class UnitFieldsExtensions
    {
        #region Appliance Defense Methods

        public static DateTime? CalculateApplianceDefenseStartDate(this UnitFields fields)
        {
            return UnitFields.CalculateApplianceDefenseStartDate(fields?.ManufactureTimestamp, fields?.ActivationTimestamp);
        }

        public static DateTime? CalculateApplianceDefenseEndDate(this UnitFields fields)
        {
            return UnitFields.CalculateApplianceDefenseEndDate(fields?.ManufactureTimestamp, fields?.ActivationTimestamp);
        }

        /// <summary>
        /// Only ApplianceDefenseExpiration is written; OverrideApplianceDefenseExpiration is left
        /// unchanged. A null record returns null.
        /// </summary>
        public static UnitFields CalculateApplianceDefenseDates(this UnitFields fields)
        {
            if (fields == null)
                return null;

            fields.ApplianceDefenseExpiration = UnitFields.CalculateApplianceDefenseEndDate(fields?.ManufactureTimestamp, fields?.ActivationTimestamp);
            return fields;
        }
        #endregion

        #region Warranty Methods

        public static DateTime? CalculateWarrantyStartDate(this UnitFields fields)
        {
            // Returns null when there is no manufacture timestamp, because the static calculator
            // needs a non-null manufacture date.
            return (fields?.ManufactureTimestamp == null) ? (DateTime?)null : UnitFields.CalculateWarrantyStartDate(fields?.ManufactureTimestamp.Value ?? DateTime.MinValue, fields?.ActivationTimestamp);
        }

        public static UnitFields CalculateWarrantyDates(this UnitFields fields, AccountSubscription subscription = null, DateTime? utcNow = null)
        {
            if (fields == null)
                return null;

            // Uses the type and model stored on the record.
            return CalculateWarrantyDates(fields, fields.UnitType, fields.UnitModel, subscription, utcNow);
        }

        public static UnitFields CalculateWarrantyDates(this UnitFields fields, UnitType unitType, string modelName = null, AccountSubscription subscription = null, DateTime? utcNow = null)
        {
            // Without a manufacture timestamp the record is returned unchanged.
            if (fields?.ManufactureTimestamp == null)
                return fields;

            DateTime warrantyStart = UnitFields.CalculateWarrantyStartDate(fields.ManufactureTimestamp.Value, fields.ActivationTimestamp);
            int standardWarrantyDuration = UnitFields.CalculateWarrantyDuration(unitType, modelName, hasExtended: false);
            int extendedWarrantyDuration = UnitFields.CalculateWarrantyDuration(unitType, modelName, hasExtended: true);

            // An unlisted type (0 years) gets no standard date. For a non-SAL ServerSwitchIQ with
            // start S, the standard date is S+3y and the extended date is S+5y, while other types
            // get no extended date.
            fields.StandardWarrantyExpiration = (standardWarrantyDuration <= 0) ? (DateTime?)null : warrantyStart.AddYears(standardWarrantyDuration);
            fields.ExtendedWarrantyExpiration = (extendedWarrantyDuration <= standardWarrantyDuration) ? (DateTime?)null : warrantyStart.AddYears(extendedWarrantyDuration);
            // Any earlier extended expiration is overwritten here, so the grant below has to apply
            // it again.
            fields.WarrantyExpiration = fields.StandardWarrantyExpiration;

            // The current time is fixed once, so the beta-window check and any grant or revoke
            // stamp use the same instant.
            utcNow = utcNow ?? DateTime.UtcNow;

            if (unitType == UnitType.ServerSwitchIQ || unitType == UnitType.ServerSwitchIQ2G)
            {
                // True only when activation is known and now is less than 30 days after it.
                bool isWithinBetaPeriod = utcNow < fields.ActivationTimestamp?.AddDays(30.0);
                // A null subscription counts as unpaid.
                bool isSubscriptionPaid = subscription?.IsValid == true && subscription.IsPaid == true;

                // A paid subscription grants the extended warranty within the window or keeps one
                // that is already granted. After the window it never grants a new one, so the
                // warranty stays standard. An unpaid subscription within the window clears the
                // stamps; after the window it revokes. Once revoked, a later paid run cannot grant
                // again.
                if (isSubscriptionPaid == true)
                {
                    if (isWithinBetaPeriod == true || fields.HasExtendedWarranty == true)
                        fields.GrantExtendedWarranty(utcNow);
                }
                else if (isWithinBetaPeriod == true)
                {
                    fields.ResetExtendedWarranty();
                }
                else
                {
                    fields.RevokeExtendedWarranty(utcNow);
                }
            }

            return fields;
        }
        #endregion
    }
}
