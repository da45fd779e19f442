/*
 * Extends the Unit model with account, location, camera-defense, expiration and update-summary
 * fields, using camelCase JSON names. The main constructor passes the Unit to the base constructor
 * and can null its child collections. It then fills the added fields from the given account,
 * switch and endpoint defenders, and from UnitFields. The unit's updates are condensed into
 * DynamicTag entries that carry an HTML list. Clone runs that constructor with no account, switch
 * or defenders and then copies the added values back, because the constructor would otherwise
 * leave them null or recompute them.
 */
using Newtonsoft.Json;
using Valrator.Libraries.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valrator.Libraries.WebApi.CloudApi
{
    /// <summary>
    /// Because the DTO derives from Unit, it can be used wherever a Unit is expected while carrying
    /// the display fields below.
    /// </summary>
    [JsonObject]
    public class UnitDto : Unit
    {
        [JsonProperty("accountName")]
        public string AccountName { get; set; }

        [JsonProperty("accountStatus")]
        public AccountStatus? AccountStatus { get; set; }

        [JsonProperty("accountFaviconUrl")]
        public string AccountFaviconUrl { get; set; }

        [JsonProperty("accountSubscriptionStatus")]
        public AccountSubscriptionStatus? AccountSubscriptionStatus { get; set; }

        [JsonProperty("locationName")]
        public string LocationName { get; set; }

        /// <summary>
        /// Null when the constructor got neither a switch nor any endpoint defender.
        /// </summary>
        [JsonProperty("cameraDefenseEnabled")]
        public bool? CameraDefenseEnabled { get; set; }

        /// <summary>
        /// The override date when set, otherwise UnitFields.WarrantyExpiration.
        /// ApplianceDefenseExpiration follows the same rule.
        /// </summary>
        [JsonProperty("warrantyExpiration")]
        public DateTime? WarrantyExpiration { get; set; }

        [JsonProperty("applianceDefenseExpiration")]
        public DateTime? ApplianceDefenseExpiration { get; set; }

        /// <summary>
        /// One tag per update type, summarizing the unit's updates. Left null when the unit has no
        /// updates.
        /// </summary>
        [JsonProperty("updateTags")]
        public List<DynamicTag> UpdateTags { get; set; }

        public UnitDto()
        {
        }

        /// <summary>
        /// Passes no switch and no defenders, so CameraDefenseEnabled stays null.
        /// </summary>
        public UnitDto(
          Unit unit,
          Account account = null,
          bool clearChildren = true)
          : this(unit, account, (Switch)null, (List<EndpointDefender>)null, clearChildren)
        {
        }

        public UnitDto(
          Unit unit,
          Account account,
          Switch _switch,
          List<EndpointDefender> endpointDefenders,
          bool clearChildren = true)
          : base(unit)
        {
            if (unit == null)
                throw new ArgumentNullException(nameof(unit));
            // When clearChildren is true, the child lists, NICs, switch and Updates on this object
            // are set to null. UpdateTags below reads the argument's unit.Updates, so it is still
            // filled.
            if (clearChildren)
            {
                this.Processors = (List<Processor>)null;
                this.Memory = (Memory)null;
                this.PowerSupplies = (List<PowerSupply>)null;
                this.Gpus = (List<Gpu>)null;
                this.Disks = (List<Disk>)null;
                this.Volumes = (List<Volume>)null;
                this.RaidArrays = (List<RaidArray>)null;
                this.Uplink1 = (Nic)null;
                this.Uplink2 = (Nic)null;
                this.Uplink2Fiber = (Nic)null;
                this.Sfp1 = (Nic)null;
                this.Sfp2 = (Nic)null;
                this.Nics = (List<Nic>)null;
                this.Switch = (Switch)null;
                this.EndpointDefenders = (List<EndpointDefender>)null;
                this.MalwareProtections = (List<MalwareProtection>)null;
                this.VmsServices = (List<VmsService>)null;
                this.Updates = (List<Update>)null;
            }
            this.AccountName = account?.Name;
            this.AccountStatus = account?.Status;
            this.AccountSubscriptionStatus = account?.Subscription?.Status;
            // Builds a relative path from the token: token abc gives /api/images/abc. A null or
            // empty token, or no account, leaves the field null.
            this.AccountFaviconUrl = !string.IsNullOrEmpty(account?.FaviconToken) ? "/api/images/" + account.FaviconToken : (string)null;
            this.LocationName = unit.Location?.Name;
            // Both flags treat null as false, and the result is true if the switch or any defender
            // has the flag on. Example: switch flag null and one defender true gives true.
            if (_switch != null || endpointDefenders?.Count > 0)
            {
                bool? switchCameraDefense = _switch?.CameraDefenseEnabled;
                this.CameraDefenseEnabled = new bool?(switchCameraDefense.GetValueOrDefault() || endpointDefenders != null && endpointDefenders.Any<EndpointDefender>(epd => epd.CameraDefenseEnabled.GetValueOrDefault()));
            }
            // These values come from this.UnitFields, so they stay null when UnitFields is null.
            this.ManufactureTimestamp = this.UnitFields?.ManufactureTimestamp;
            DateTime? overrideExpiration = this.UnitFields?.OverrideWarrantyExpiration;
            // A set override wins. For example, override null and warranty set gives the warranty
            // date.
            this.WarrantyExpiration = overrideExpiration.HasValue ? overrideExpiration : this.UnitFields?.WarrantyExpiration;
            overrideExpiration = this.UnitFields?.OverrideApplianceDefenseExpiration;
            this.ApplianceDefenseExpiration = overrideExpiration.HasValue ? overrideExpiration : this.UnitFields?.ApplianceDefenseExpiration;
            List<Update> updates = unit.Updates;
            if (updates != null && updates.Any<Update>())
            {
                // Updates are sorted by category, then severity, and grouped by UpdateType using
                // its Equals, so groups keep that sorted order. Example: 7 updates of type X give
                // the title "X (7)", the first five titles alphabetically, and a "+2 More..."
                // item. A null UpdateType gives id 0 and an empty name.
                this.UpdateTags = updates
                    .OrderBy(u => u.UpdateType?.Category)
                    .ThenBy(u => u.UpdateType?.Severity)
                    .GroupBy(u => u.UpdateType)
                    .Select(g => new DynamicTag()
                    {
                        ReferenceType = "Name",
                        ReferenceTypeId = g.Key?.UpdateTypeId ?? 0L,
                        Title = string.Format("{0} ({1})", (object)g.Key?.Name, (object)g.Count<Update>()),
                        Description = "<ul><li>" + string.Join("</li><li>", g.OrderBy<Update, string>(u => u.Title).Take<Update>(5).Select<Update, string>(u => u.Title ?? "")) + "</li>" + (g.Count<Update>() > 5 ? string.Format("<li><i>+{0} More...</i></LI>", (object)(g.Count<Update>() - 5)) : string.Empty) + "</ul>"
                    })
                    .ToList<DynamicTag>();
            }
        }

        /// <summary>
        /// clearChildren keeps its default of true, so the copy has no children. UpdateTags is
        /// rebuilt from this object's Updates, which are null if this object was itself built with
        /// clearChildren and nothing set them afterward.
        /// </summary>
        public override Unit Clone()
        {
            return (Unit)new UnitDto((Unit)this, (Account)null, (Switch)null, (List<EndpointDefender>)null)
            {
                AccountName = this.AccountName,
                AccountStatus = this.AccountStatus,
                AccountFaviconUrl = this.AccountFaviconUrl,
                AccountSubscriptionStatus = this.AccountSubscriptionStatus,
                LocationName = this.LocationName,
                CameraDefenseEnabled = this.CameraDefenseEnabled,
                WarrantyExpiration = this.WarrantyExpiration,
                ApplianceDefenseExpiration = this.ApplianceDefenseExpiration
            };
        }
    }
}
