/*
 * Describes one update available to a unit, with its type, reference, title, optional link, size
 * and custom data, and availability, scan and creation times. The type is not stored: each read
 * resolves it from UpdateTypeId through UpdateType.GetUpdateType.
 */
using System;
using Newtonsoft.Json;

namespace Valrator.Libraries.Model
{
    [JsonObject]
    public class Update : ICloneable
    {
        [JsonProperty("updateId"), JsonRequired]
        public long UpdateId { get; set; }

        [JsonProperty("unitId"), JsonRequired]
        public long UnitId { get; set; }

        [JsonProperty("updateTypeId"), JsonRequired]
        public long UpdateTypeId { get; set; }

        /// <summary>
        /// Computed on every read with no setter, so changing UpdateTypeId changes this value.
        /// </summary>
        [JsonProperty("updateType"), JsonRequired]
        public UpdateType UpdateType => UpdateType.GetUpdateType(UpdateTypeId);

        [JsonProperty("referenceId"), JsonRequired]
        public string ReferenceId { get; set; }

        [JsonProperty("title"), JsonRequired]
        public string Title { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("link")]
        public string Link { get; set; }

        [JsonProperty("size")]
        public long? Size { get; set; }

        [JsonProperty("customData")]
        public string CustomData { get; set; }

        [JsonProperty("availableTimestamp")]
        public DateTime? AvailableTimestamp { get; set; }

        [JsonProperty("scanTimestamp")]
        public DateTime? ScanTimestamp { get; set; }

        /// <summary>
        /// Not nullable and required, unlike the optional available and scan times.
        /// </summary>
        [JsonProperty("createdTimestamp"), JsonRequired]
        public DateTime CreatedTimestamp { get; set; }

        public Update() { }

        public virtual Update Clone()
        {
            // UpdateId is not copied, so the clone carries 0 there; every other settable property
            // is copied.
            return new Update()
            {
                UnitId = UnitId,
                UpdateTypeId = UpdateTypeId,
                ReferenceId = ReferenceId,
                Title = Title,
                Description = Description,
                Link = Link,
                Size = Size,
                CustomData = CustomData,
                AvailableTimestamp = AvailableTimestamp,
                CreatedTimestamp = CreatedTimestamp,
                ScanTimestamp = ScanTimestamp,
            };
        }
		
		object ICloneable.Clone() => Clone();
    }
}
