using System;
using Newtonsoft.Json;

namespace Valrator.Libraries.Model
{
    /// <summary>
    /// A logical disk (drive letter) on one of the unit's physical disks.
    /// </summary>
    [JsonObject]
    public class Volume
    {
        [JsonProperty("volumeKey"), JsonRequired]
        public string VolumeKey { get; set; }

        [JsonProperty("name"), JsonRequired]
        public string Name { get; set; }

        [JsonProperty("status"), JsonRequired]
        public VolumeStatus Status { get; set; }

        [JsonProperty("driveLetter")]
        public string DriveLetter { get; set; }

        [JsonProperty("label")]
        public string Label { get; set; }

        /// <summary>
        /// Size in bytes.
        /// </summary>
        [JsonProperty("capacity")]
        public long Capacity { get; set; }

        /// <summary>
        /// Free space in bytes.
        /// </summary>
        [JsonProperty("freeSpace")]
        public long FreeSpace { get; set; }
    }
}
