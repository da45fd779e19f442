/*
 * Carries a unit's account id, unit id, key and its manufacture, activation, warranty and
 * ApplianceDefense dates under camelCase JSON names. UnitsApiClient sends it as the body of its
 * UpdateUnitWarranty calls. It also formats itself as a single readable line.
 */
using Newtonsoft.Json;
using System;

namespace Valrator.Libraries.WebApi.CloudApi
{
    [JsonObject]
    public class UnitWarrantyDto
    {
        [JsonProperty("unitKey")]
        public string UnitKey { get; set; }

        [JsonProperty("accountId")]
        public long AccountId { get; set; }

        [JsonProperty("unitId")]
        public long UnitId { get; set; }

        [JsonProperty("manufactureTimestamp")]
        public DateTime? ManufactureTimestamp { get; set; }

        [JsonProperty("activationTimestamp")]
        public DateTime? ActivationTimestamp { get; set; }

        [JsonProperty("warrantyExpiration")]
        public DateTime? WarrantyExpiration { get; set; }

        [JsonProperty("applianceDefenseExpiration")]
        public DateTime? ApplianceDefenseExpiration { get; set; }

        /// <summary>
        /// Produces text like "[42/7] KEY :: Manufacture Date: … - Activation Date: …". Each date
        /// goes through UnitFields.FormatDate, which decides how null dates appear.
        /// </summary>
        public override string ToString()
        {
            return string.Format("[{0}/{1}] {2} :: ", (object)this.AccountId, (object)this.UnitId, (object)this.UnitKey) + string.Join(" - ", "Manufacture Date: " + Valrator.Libraries.Model.UnitFields.FormatDate(this.ManufactureTimestamp), "Activation Date: " + Valrator.Libraries.Model.UnitFields.FormatDate(this.ActivationTimestamp), "Warranty Expiration: " + Valrator.Libraries.Model.UnitFields.FormatDate(this.WarrantyExpiration), "ApplianceDefense Expiration: " + Valrator.Libraries.Model.UnitFields.FormatDate(this.ApplianceDefenseExpiration));
        }
    }
}
