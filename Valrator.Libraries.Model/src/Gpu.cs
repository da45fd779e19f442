using System;
using Newtonsoft.Json;

namespace Valrator.Libraries.Model
{
    [JsonObject]
    public class Gpu
    {
        [JsonProperty("gpuKey"), JsonRequired]
        public string GpuKey { get; set; }

        [JsonProperty("name"), JsonRequired]
        public string Name { get; set; }

        [JsonProperty("status"), JsonRequired]
        public GpuStatus Status { get; set; }

        /// <summary>
        /// Adapter memory in bytes.
        /// </summary>
        [JsonProperty("memory")]
        public long Memory { get; set; }

        /// <summary>
        /// Current resolution as "width x height"; null when the adapter reports none.
        /// </summary>
        [JsonProperty("resolution")]
        public string Resolution { get; set; }
    }
}
