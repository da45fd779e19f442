/*
 * Models the media-watcher part of a switch's JSON: an enable flag, the media streams it reports
 * split into video, audio and unknown-format arrays, and named monitoring rules with the
 * violations recorded against them. All three stream kinds inherit their fields from MediaStream,
 * so the array a stream is read into is the only thing that marks its kind. Converter attributes
 * on the stream fields make Json.NET read the SSRC from a hex string and the IP addresses from
 * strings, so callers need no extra serializer settings. The global:: prefix on the framework
 * usings is needed because a type named System is visible from this namespace and would otherwise
 * shadow it.
 */
namespace Valrator.Libraries.Switch.Model
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Net;
    using global::System.Net.NetworkInformation;
    

    [JsonObject]
    public class MediaWatcher
    {
        private bool enableMediaWatcher;
        /// <summary>
        /// Each array stays null until it is assigned or deserialized; Json.NET leaves it null when
        /// the key is missing and gives an empty array for [].
        /// </summary>
        private MediaWatcher.VideoStream[] videoStreams;
        private MediaWatcher.AudioStream[] audioStreams;
        private MediaWatcher.UnknownFormatStream[] unknownStreams;
        private MediaWatcher.MonitoringRule[] monitoringRules;

        [JsonProperty("enableMediaWatcher")]
        public bool EnableMediaWatcher
        {
            get { return this.enableMediaWatcher; }
            set { this.enableMediaWatcher = value; }
        }

        [JsonProperty("monitoringRules")]
        public MediaWatcher.MonitoringRule[] MonitoringRules
        {
            get
            {
                return this.monitoringRules;
            }
            set
            {
                this.monitoringRules = value;
            }
        }

        [JsonProperty("videoStreams")]
        public MediaWatcher.VideoStream[] VideoStreams
        {
            get
            {
                return this.videoStreams;
            }
            set
            {
                this.videoStreams = value;
            }
        }

        [JsonProperty("audioStreams")]
        public MediaWatcher.AudioStream[] AudioStreams
        {
            get
            {
                return this.audioStreams;
            }
            set
            {
                this.audioStreams = value;
            }
        }

        [JsonProperty("unknownStreams")]
        public MediaWatcher.UnknownFormatStream[] UnknownStreams
        {
            get
            {
                return this.unknownStreams;
            }
            set
            {
                this.unknownStreams = value;
            }
        }

        /// <summary>
        /// Reads an IP address from a JSON string and writes it back as the text from
        /// IPAddress.ToString.
        /// </summary>
        public class IPAddressConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType)
            {
                return objectType == typeof(IPAddress);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                JToken jt = JToken.Load(reader);

                if (jt.Type == JTokenType.String)
                {
                    // IPAddress.Parse reads hex digits in either case, so "fe80::1" and "FE80::1"
                    // give the same address; a string that is not an address throws
                    // FormatException.
                    return IPAddress.Parse(jt.ToObject<String>().ToUpper());
                }

                // A JSON null or any other non-string token yields null, leaving the field without
                // an address.
                return null;
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                var ipAddress = value as IPAddress;
                serializer.Serialize(writer, ipAddress.ToString());
            }
        }

        /// <summary>
        /// Stores a UInt32 in JSON as an eight-digit uppercase hex string; being private, it can
        /// only be named from inside MediaWatcher, as MediaStream.ssrc does.
        /// </summary>
        private class UInt32Converter : JsonConverter
        {
            public override bool CanConvert(Type objectType)
            {
                return objectType == typeof(UInt32);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                JToken jt = JToken.Load(reader);

                if (jt.Type == JTokenType.String)
                {
                    // Parses base 16, so "0000001A" and "1a" both give 26; a value needing more
                    // than eight hex digits throws OverflowException.
                    return Convert.ToUInt32(jt.ToObject<String>(), 16);
                }

                return null;
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                uint ui = (UInt32)value;

                // X8 pads to eight uppercase digits, so 26 is written as "0000001A", which
                // ReadJson parses back to 26.
                String s = ui.ToString("X8");
                serializer.Serialize(writer, s);
            }
        }

        /// <summary>
        /// A named rule that pairs an enabled flag and a list of member strings with the violations
        /// recorded for it; both lists are null when their keys are absent.
        /// </summary>
        public class MonitoringRule
        {
            private List<string> members;
            private List<MediaWatcher.MonitoringRule.Violation> violations;

            [JsonProperty("name")]
            public string Name;

            [JsonProperty("enabled")]
            public bool Enabled;

            [JsonProperty("members")]
            public List<string> Members
            {
                get
                {
                    return this.members;
                }
                set
                {
                    this.members = value;
                }
            }

            [JsonProperty("violations")]
            public List<MediaWatcher.MonitoringRule.Violation> Violations
            {
                get
                {
                    return this.violations;
                }
                set
                {
                    this.violations = value;
                }
            }

            public class Violation
            {
                [JsonProperty("switchPort")]
                public int SwitchPort;

                [JsonProperty("mediaType")]
                public string MediaType;

                /// <summary>
                /// Typed as Object, so it holds whatever Json.NET produces for an untyped value,
                /// and callers must check its runtime type before use.
                /// </summary>
                [JsonProperty("value")]
                public Object Value;

                [JsonProperty("startTime")]
                public DateTime StartTime;

                [JsonProperty("detectedTime")]
                public DateTime DetectedTime;

                /// <summary>
                /// No converter is attached, unlike MediaStream.ssrc, so this is read from a plain
                /// JSON number, not a hex string.
                /// </summary>
                [JsonProperty("violationNumber")]
                public UInt32 ViolationNumber;
            }
        }

        public class AudioStream : MediaWatcher.MediaStream
        {
            [JsonProperty("sampleRate")]
            public UInt32 sampleRate;
        }

        /// <summary>
        /// VideoStream and UnknownFormatStream add nothing to MediaStream; their type only shows
        /// which array they came from.
        /// </summary>
        public class VideoStream : MediaWatcher.MediaStream
        {
        }

        public class UnknownFormatStream : MediaWatcher.MediaStream
        {
        }

        /// <summary>
        /// Fields shared by every stream kind; these public fields carry the JSON keys directly and
        /// keep their defaults (0 or null) when a key is missing.
        /// </summary>
        public class MediaStream
        {
            [JsonConverter(typeof(MediaWatcher.UInt32Converter))]
            [JsonProperty("ssrc")]
            public UInt32 ssrc;

            /// <summary>
            /// Both MAC fields rely on MacConverter, which is declared outside MediaWatcher.
            /// </summary>
            [JsonConverter(typeof(MacConverter))]
            [JsonProperty("mac")]
            public PhysicalAddress mac;

            [JsonProperty("rtpPayloadType")]
            public Byte rtpPayloadType;

            [JsonProperty("switchPort")]
            public String switchPort;

            [JsonConverter(typeof(MacConverter))]
            [JsonProperty("destinationMac")]
            public PhysicalAddress destinationMac;

            [JsonConverter(typeof(MediaWatcher.IPAddressConverter))]
            [JsonProperty("destinationIpAddress")]
            public IPAddress destinationIpAddress;

            [JsonConverter(typeof(MediaWatcher.IPAddressConverter))]
            [JsonProperty("sourceIpAddress")]
            public IPAddress sourceIpAddress;

            /// <summary>
            /// The JSON key starts with a capital C, unlike every other key in this class.
            /// </summary>
            [JsonProperty("CanonicalName")]
            public String CanonicalName;

            [JsonProperty("vendor")]
            public String vendor;

            [JsonProperty("mediaFormat")]
            public String mediaFormat;

            [JsonProperty("transportProtocol")]
            public String transportProtocol;

            [JsonProperty("bitRate")]
            public UInt32 bitRate;

            [JsonProperty("sequenceErrorPercentage")]
            public Double sequenceErrorPercentage;
        }
    }
}
