using System;
using System.Net;
using Newtonsoft.Json;
using Valrator.Libraries.Switch.Model;

namespace Valrator.Libraries.Monitoring.MediaHealth
{
    /// <summary>
    /// Running statistics of one media stream, built from the samples of successive MediaWatcher
    /// polls.
    /// </summary>
    [JsonObject]
    public class MediaHealthStatistics
    {
        /// <summary>
        /// A stream not sampled for this long is dropped, like a MediaWatcher snapshot.
        /// </summary>
        private static readonly TimeSpan Expiration = TimeSpan.FromMinutes(10);

        /// <summary>
        /// Running totals behind the averages. They are not serialized; only the computed averages
        /// are written.
        /// </summary>
        private double _bitRateSum;
        private double _sequenceErrorSum;

        /// <summary>
        /// Throws on a null key, so Key is never null.
        /// </summary>
        public MediaHealthStatistics(MediaHealthKey key)
        {
            Key = key ?? throw new ArgumentNullException(nameof(key));
        }

        [JsonProperty("key")]
        public MediaHealthKey Key { get; }

        [JsonConverter(typeof(MediaWatcher.IPAddressConverter))]
        [JsonProperty("sourceIpAddress")]
        public IPAddress SourceIpAddress { get; set; }

        [JsonConverter(typeof(MediaWatcher.IPAddressConverter))]
        [JsonProperty("destinationIpAddress")]
        public IPAddress DestinationIpAddress { get; set; }

        /// <summary>
        /// The RTP SSRC of the last sample; a new SSRC means the source restarted the stream.
        /// </summary>
        [JsonProperty("ssrc")]
        public uint Ssrc { get; private set; }

        [JsonProperty("ssrcChanges")]
        public int SsrcChanges { get; private set; }

        [JsonProperty("sampleCount")]
        public int SampleCount { get; private set; }

        [JsonProperty("firstSample")]
        public DateTime FirstSample { get; private set; }

        [JsonProperty("lastSample")]
        public DateTime LastSample { get; private set; }

        [JsonProperty("lastBitRate")]
        public uint LastBitRate { get; private set; }

        [JsonProperty("minimumBitRate")]
        public uint MinimumBitRate { get; private set; }

        [JsonProperty("maximumBitRate")]
        public uint MaximumBitRate { get; private set; }

        /// <summary>
        /// Zero samples give 0 rather than NaN. For example, samples of 1000 and 3000 give 4000 / 2
        /// = 2000.
        /// </summary>
        [JsonProperty("averageBitRate")]
        public double AverageBitRate => SampleCount == 0 ? 0 : _bitRateSum / SampleCount;

        [JsonProperty("lastSequenceErrorPercentage")]
        public double LastSequenceErrorPercentage { get; private set; }

        [JsonProperty("maximumSequenceErrorPercentage")]
        public double MaximumSequenceErrorPercentage { get; private set; }

        [JsonProperty("averageSequenceErrorPercentage")]
        public double AverageSequenceErrorPercentage => SampleCount == 0 ? 0 : _sequenceErrorSum / SampleCount;

        public void AddSample(uint ssrc, double sequenceErrorPercentage, uint bitRate, DateTime t)
        {
            // Keeps concurrent AddSample calls on one instance from interleaving their updates.
            lock (this)
            {
                // The first sample seeds MinimumBitRate, since Math.Min against the initial 0
                // would keep it at 0. The first SSRC is not counted as a change.
                if (SampleCount == 0)
                {
                    FirstSample = t;
                    MinimumBitRate = bitRate;
                }
                else if (ssrc != Ssrc)
                {
                    // Counted from the second sample on: SSRCs A, A, B, A give 2 changes.
                    SsrcChanges++;
                }
                Ssrc = ssrc;
                SampleCount++;
                LastSample = t;
                LastBitRate = bitRate;
                MinimumBitRate = Math.Min(MinimumBitRate, bitRate);
                MaximumBitRate = Math.Max(MaximumBitRate, bitRate);
                _bitRateSum += bitRate;
                LastSequenceErrorPercentage = sequenceErrorPercentage;
                MaximumSequenceErrorPercentage = Math.Max(MaximumSequenceErrorPercentage, sequenceErrorPercentage);
                _sequenceErrorSum += sequenceErrorPercentage;
            }
        }

        public bool Expired(DateTime now)
        {
            // The comparison is strict: a last sample at 12:00 expires only after 12:10. A
            // never-sampled instance has LastSample at DateTime.MinValue and counts as expired.
            return LastSample + Expiration < now;
        }
    }
}
