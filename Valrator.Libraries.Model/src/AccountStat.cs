/*
 * Carries per-account counts of devices, open alerts and critical alerts for JSON exchange.
 * AccountId is required on input, and the counts default to zero when absent.
 */
using Newtonsoft.Json;

using System;

namespace Valrator.Libraries.Model
{
    [JsonObject]
    public class AccountStat : ICloneable
    {
        [JsonProperty("accountId"), JsonRequired]
        public long AccountId { get; set; }
        [JsonProperty("devices")]
        public int Devices { get; set; }
        [JsonProperty("openAlerts")]
        public int OpenAlerts { get; set; }
        [JsonProperty("criticalAlerts")]
        public int CriticalAlerts { get; set; }
        public override string ToString()
        {
            // Formats as, for example, "(7) 12 devices [3 open / 1 critical alerts]".
            return $"({AccountId}) {Devices} devices [{OpenAlerts} open / {CriticalAlerts} critical alerts]";
        }
        /// <summary>
        /// All fields are value types, so this copy shares nothing with the source.
        /// </summary>
        public AccountStat Clone()
        {
            return new AccountStat
            {
                AccountId = this.AccountId,
                Devices = this.Devices,
                OpenAlerts = this.OpenAlerts,
                CriticalAlerts = this.CriticalAlerts,
            };
        }
        object ICloneable.Clone()
        {
            return Clone();
        }
    }
}
