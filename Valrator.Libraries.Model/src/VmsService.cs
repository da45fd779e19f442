using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Valrator.Libraries.Model
{
    /// <summary>
    /// A video management system site the unit monitors, with its recording servers, cameras and
    /// streams.
    /// </summary>
    [JsonObject]
    public class VmsService
    {
        /// <summary>
        /// Not required: a missing key leaves 0, while the key, name, status and type must be
        /// present.
        /// </summary>
        [JsonProperty("vmsServiceId")]
        public long VmsServiceId { get; set; }

        /// <summary>
        /// JsonRequired: reading fails if this key is missing or null, and the same holds for name,
        /// status and type.
        /// </summary>
        [JsonProperty("vmsServiceKey"), JsonRequired]
        public string VmsServiceKey { get; set; }

        [JsonProperty("name"), JsonRequired]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("status"), JsonRequired]
        public VmsServiceStatus Status { get; set; }

        [JsonProperty("statusMessage")]
        public string StatusMessage { get; set; }

        [JsonProperty("vmsServiceType"), JsonRequired]
        public VmsServiceType VmsServiceType { get; set; }

        /// <summary>
        /// Kept as text and never parsed here, so an invalid URI is stored as is.
        /// </summary>
        [JsonProperty("serverUri")]
        public string ServerUri { get; set; }

        [JsonProperty("serverType")]
        public string ServerType { get; set; }

        [JsonProperty("hostname")]
        public string Hostname { get; set; }

        [JsonProperty("username")]
        public string Username { get; set; }

        [JsonProperty("domainName")]
        public string DomainName { get; set; }

        [JsonProperty("machineName")]
        public string MachineName { get; set; }

        [JsonProperty("timezone")]
        public string Timezone { get; set; }

        [JsonProperty("connectionState")]
        public string ConnectionState { get; set; }

        [JsonProperty("productName")]
        public string ProductName { get; set; }

        [JsonProperty("productVersion")]
        public string ProductVersion { get; set; }

        /// <summary>
        /// The VMS software licence code.
        /// </summary>
        [JsonProperty("licenseSlc")]
        public string LicenseSlc { get; set; }

        [JsonProperty("licenseExpiration")]
        public DateTime? LicenseExpiration { get; set; }

        /// <summary>
        /// Last time the service was read as Good; null if it never was.
        /// </summary>
        [JsonProperty("handshakeTimestamp")]
        public DateTime? HandshakeTimestamp { get; set; }

        /// <summary>
        /// The lists stay null, not empty, when their keys are absent.
        /// </summary>
        [JsonProperty("recordingServers")]
        public List<RecordingServer> RecordingServers { get; set; }

        [JsonProperty("cameras")]
        public List<Camera> Cameras { get; set; }

        [JsonProperty("cameraStreams")]
        public List<CameraStream> CameraStreams { get; set; }
    }
}
