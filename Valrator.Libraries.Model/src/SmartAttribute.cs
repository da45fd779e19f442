using Newtonsoft.Json;

namespace Valrator.Libraries.Model
{
    /// <summary>
    /// One S.M.A.R.T. attribute of a disk, as read from the disk or its RAID controller.
    /// </summary>
    [JsonObject]
    public class SmartAttribute
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("current")]
        public int Current { get; set; }

        [JsonProperty("worst")]
        public int Worst { get; set; }

        [JsonProperty("threshold")]
        public int Threshold { get; set; }

        [JsonProperty("flags")]
        public uint Flags { get; set; }

        [JsonProperty("rawValue")]
        public long RawValue { get; set; }

        [JsonProperty("rawBytes")]
        public byte[] RawBytes { get; set; }

        /// <summary>
        /// The value as text, for SAS disks that report no normalised numbers.
        /// </summary>
        [JsonProperty("sasValue")]
        public string SasValue { get; set; }

        [JsonProperty("isOK")]
        public bool IsOK { get; set; }

        public SmartAttribute()
        {
        }

        public SmartAttribute(int id)
        {
            Id = id;
        }
    }
}
