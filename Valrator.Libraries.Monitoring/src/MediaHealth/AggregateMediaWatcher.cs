using Newtonsoft.Json;
using Valrator.Libraries.Switch.Model;

namespace Valrator.Libraries.Monitoring.MediaHealth
{
    /// <summary>
    /// The MediaWatcher settings of this unit with the streams of every monitored switch together.
    /// </summary>
    [JsonObject]
    public class AggregateMediaWatcher
    {
        [JsonProperty("enableMediaWatcher")]
        public bool EnableMediaWatcher { get; set; }

        [JsonProperty("retentionDays")]
        public int RetentionDays { get; set; }

        [JsonProperty("audioStreams")]
        public MediaWatcher.AudioStream[] AudioStreams { get; set; }

        [JsonProperty("videoStreams")]
        public MediaWatcher.VideoStream[] VideoStreams { get; set; }

        [JsonProperty("unknownStreams")]
        public MediaWatcher.UnknownFormatStream[] UnknownStreams { get; set; }
    }
}
