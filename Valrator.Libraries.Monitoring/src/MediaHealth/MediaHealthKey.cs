using System.Collections.Generic;
using System.Net.NetworkInformation;
using Newtonsoft.Json;
using Valrator.Libraries.Switch.Model;

namespace Valrator.Libraries.Monitoring.MediaHealth
{
    /// <summary>
    /// Identifies one media stream seen by a MediaWatcher switch: source MAC, destination MAC and
    /// RTP payload type.
    /// </summary>
    [JsonObject]
    public class MediaHealthKey
    {
        [JsonConverter(typeof(MacConverter))]
        [JsonProperty("sourceMac")]
        public PhysicalAddress SourceMac { get; set; }

        [JsonConverter(typeof(MacConverter))]
        [JsonProperty("destinationMac")]
        public PhysicalAddress DestinationMac { get; set; }

        [JsonProperty("rtpPayloadType")]
        public byte RtpPayloadType { get; set; }

        /// <summary>
        /// Compares keys by value, so samples of one stream from successive polls meet in one entry.
        /// </summary>
        public class EqualityComparer : IEqualityComparer<MediaHealthKey>
        {
            public bool Equals(MediaHealthKey x, MediaHealthKey y)
            {
                if (ReferenceEquals(x, y))
                {
                    return true;
                }
                if (x == null || y == null)
                {
                    return false;
                }
                return Equals(x.SourceMac, y.SourceMac) && Equals(x.DestinationMac, y.DestinationMac) && x.RtpPayloadType == y.RtpPayloadType;
            }

            public int GetHashCode(MediaHealthKey key)
            {
                return ((key.SourceMac?.GetHashCode() ?? 0) * 397) ^ (key.DestinationMac?.GetHashCode() ?? 0) ^ key.RtpPayloadType;
            }
        }
    }
}
