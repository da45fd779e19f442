/*
 * RaidArray is a JSON data record for a RAID array attached to a unit, serialized by
 * Newtonsoft.Json. Its shape mirrors the processor model: required identity, status, controller,
 * type and capacity members; a status message that is always emitted; and optional timestamps.
 * Clone makes a property-by-property copy.
 */
using System;
using Newtonsoft.Json;


namespace Valrator.Libraries.Model
{
    [JsonObject]
    public class RaidArray : ICloneable
    {
        [JsonProperty("raidArrayId"), JsonRequired]
        public long RaidArrayId { get; set; }

        [JsonProperty("raidArrayKey"), JsonRequired]
        public string RaidArrayKey { get; set; }

        [JsonProperty("unitId"), JsonRequired]
        public long UnitId { get; set; }

        [JsonProperty("name"), JsonRequired]
        public string Name { get; set; }

        [JsonProperty("status"), JsonRequired]
        public RaidArrayStatus Status { get; set; }

        /// <summary>
        /// Optional. When null it is still serialized as an explicit JSON null.
        /// </summary>
        [JsonProperty("statusMessage", NullValueHandling = NullValueHandling.Include)]
        public string StatusMessage { get; set; }

        [JsonProperty("controller"), JsonRequired]
        public string Controller { get; set; }

        [JsonProperty("type"), JsonRequired]
        public RaidArrayType Type { get; set; }

        [JsonProperty("capacity"), JsonRequired]
        public long Capacity { get; set; }

        /// <summary>
        /// Left out of the JSON while null, so unsaved arrays produce no timestamp keys.
        /// </summary>
        [JsonProperty("createTimestamp", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? CreateTimestamp { get; set; }

        [JsonProperty("updateTimestamp", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? UpdateTimestamp { get; set; }


        public override string ToString()
        {
            // Worked example: RaidArrayId 12, UnitId 3, RaidArrayKey "md0" and Name "Data" give
            // "(12) [3/md0] Data".
            return string.Format("({0}) [{1}/{2}] {3}", RaidArrayId, UnitId, RaidArrayKey, Name);
        }

        /// <summary>
        /// A plain member-wise copy. The members are values, nullables or strings, so changing the
        /// clone never affects the original.
        /// </summary>
        public RaidArray Clone()
        {
            return new RaidArray {
                RaidArrayId = RaidArrayId,
                RaidArrayKey = RaidArrayKey,
                UnitId = UnitId,
                Name = Name,
                Status = Status,
                StatusMessage = StatusMessage,
                Controller = Controller,
                Type = Type,
                Capacity = Capacity,
                CreateTimestamp = CreateTimestamp,
                UpdateTimestamp = UpdateTimestamp
            };
        }

        /// <summary>
        /// Routes the untyped ICloneable call to the typed Clone.
        /// </summary>
        object ICloneable.Clone() => Clone();
    }
}
