/*
 * Associates a unit with an account, together with identifying details such as key, name,
 * manufacturer, model, serial number and type, for JSON exchange. As in the subscription type,
 * copying lives in the copy constructor and Clone forwards to it.
 */
using Newtonsoft.Json;
using System;

namespace Valrator.Libraries.Model
{
    [JsonObject]
    public class AccountUnitLookup : ICloneable
    {
        /// <summary>
        /// Unlike the unit fields, AccountId is not JsonRequired, so JSON without it deserializes
        /// with AccountId left at 0.
        /// </summary>
        [JsonProperty("accountId")]
        public long AccountId { get; set; }
        [JsonProperty("unitId"), JsonRequired]
        public long UnitId { get; set; }
        [JsonProperty("unitKey"), JsonRequired]
        public string UnitKey { get; set; }
        [JsonProperty("name"), JsonRequired]
        public string Name { get; set; }
        [JsonProperty("manufacturer"), JsonRequired]
        public string Manufacturer { get; set; }
        [JsonProperty("modelName"), JsonRequired]
        public string ModelName { get; set; }
        [JsonProperty("serialNumber"), JsonRequired]
        public string SerialNumber { get; set; }
        [JsonProperty("type"), JsonRequired]
        public UnitType Type { get; set; }
        [JsonProperty("serviceTag")]
        public string ServiceTag { get; set; }

        public AccountUnitLookup()
        {

        }
        /// <summary>
        /// Passing null leaves every property at its default rather than throwing.
        /// </summary>
        public AccountUnitLookup(AccountUnitLookup other)
        {
            if (other != null)
            {
                AccountId = other.AccountId;
                UnitId = other.UnitId;
                UnitKey = other.UnitKey;
                Name = other.Name;
                Manufacturer = other.Manufacturer;
                ModelName = other.ModelName;
                SerialNumber = other.SerialNumber;
                Type = other.Type;
                ServiceTag = other.ServiceTag;
            }
        }
        public override string ToString()
        {
            // Prints AccountId, UnitId, ModelName and SerialNumber, such as "[5] 101 (X200)
            // (SN9)"; the other fields are omitted.
            return $"[{AccountId}] {UnitId} ({ModelName}) ({SerialNumber})";
        }
        public virtual AccountUnitLookup Clone()
        {
            return new AccountUnitLookup(this);
        }
        object ICloneable.Clone()
        {
            return Clone();
        }
    }
}
