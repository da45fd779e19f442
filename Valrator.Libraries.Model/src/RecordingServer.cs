/*
 * RecordingServer is a JSON data record for a recording server under a service, together with the
 * cameras and camera streams it carries. Only the identity, service, name, status, hostname,
 * enabled flag and both timestamps are JsonRequired; the other members may be absent from the
 * input. Copies are made by the copy constructor, which Clone calls, so the two share one copying
 * rule: scalars are assigned and the two lists are duplicated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;


namespace Valrator.Libraries.Model
{
    [JsonObject]
    public class RecordingServer : ICloneable
    {
        [JsonProperty("recordingServerId"), JsonRequired]
        public long RecordingServerId { get; set; }

        [JsonProperty("recordingServerKey"), JsonRequired]
        public string RecordingServerKey { get; set; }

        /// <summary>
        /// Not required, so JSON without "accountId" leaves it at 0.
        /// </summary>
        [JsonProperty("accountId")]
        public long AccountId { get; set; }

        [JsonProperty("vmsServiceId"), JsonRequired]
        public long VmsServiceId { get; set; }

        [JsonProperty("vmsServiceKey"), JsonRequired]
        public string VmsServiceKey { get; set; }

        [JsonProperty("name"), JsonRequired]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("status"), JsonRequired]
        public RecordingServerStatus Status { get; set; }

        [JsonProperty("statusMessage")]
        public string StatusMessage { get; set; }

        [JsonProperty("hostname"), JsonRequired]
        public string Hostname { get; set; }

        [JsonProperty("ipAddress")]
        public string IPAddress { get; set; }

        [JsonProperty("webServerUri")]
        public string WebServerUri { get; set; }

        [JsonProperty("enabled"), JsonRequired]
        public bool Enabled { get; set; }

        [JsonProperty("timezone")]
        public string Timezone { get; set; }

        [JsonProperty("storageCapacity")]
        public long StorageCapacity { get; set; }

        [JsonProperty("storageUsed")]
        public long StorageUsed { get; set; }

        [JsonProperty("attachState")]
        public string AttachState { get; set; }

        [JsonProperty("connectionState")]
        public string ConnectionState { get; set; }

        /// <summary>
        /// Nullable, so an absent or null value means no outage time is recorded.
        /// </summary>
        [JsonProperty("initialOutage")]
        public DateTime? InitialOutage { get; set; }

        /// <summary>
        /// Unlike the other models, both timestamps are required non-nullable DateTimes, so input
        /// lacking either one fails deserialization.
        /// </summary>
        [JsonProperty("createTimestamp"), JsonRequired]
        public DateTime CreateTimestamp { get; set; }

        [JsonProperty("updateTimestamp"), JsonRequired]
        public DateTime UpdateTimestamp { get; set; }

        /// <summary>
        /// Either list may be null when the JSON omits it, and the copy constructor keeps null as
        /// null.
        /// </summary>
        [JsonProperty("cameras")]
        public List<Camera> Cameras { get; set; }

        [JsonProperty("cameraStreams")]
        public List<CameraStream> CameraStreams { get; set; }


        public RecordingServer()
        {}

        /// <summary>
        /// Copy constructor used by Clone. Scalars and strings are assigned directly.
        /// </summary>
        public RecordingServer(RecordingServer recordingServer)
        {
            // A null source yields an object with every member at its default instead of throwing.
            if (recordingServer == null)
                return;

            RecordingServerId = recordingServer.RecordingServerId;
            RecordingServerKey = recordingServer.RecordingServerKey;
            AccountId = recordingServer.AccountId;
            VmsServiceId = recordingServer.VmsServiceId;
            VmsServiceKey = recordingServer.VmsServiceKey;
            Name = recordingServer.Name;
            Description = recordingServer.Description;
            Status = recordingServer.Status;
            StatusMessage = recordingServer.StatusMessage;
            Hostname = recordingServer.Hostname;
            IPAddress = recordingServer.IPAddress;
            WebServerUri = recordingServer.WebServerUri;
            Enabled = recordingServer.Enabled;
            Timezone = recordingServer.Timezone;
            StorageCapacity = recordingServer.StorageCapacity;
            StorageUsed = recordingServer.StorageUsed;
            AttachState = recordingServer.AttachState;
            ConnectionState = recordingServer.ConnectionState;
            InitialOutage = recordingServer.InitialOutage;
            CreateTimestamp = recordingServer.CreateTimestamp;
            UpdateTimestamp = recordingServer.UpdateTimestamp;
            // ToList creates new lists, so adding or removing items in the copy leaves the
            // source's lists untouched. The Camera and CameraStream elements are the same
            // instances, so editing one element is visible through both.
            Cameras = recordingServer.Cameras?.ToList();
            CameraStreams = recordingServer.CameraStreams?.ToList();
        }

        public override string ToString()
        {
            // Shows the service id where the hardware models show a unit id, for example "(5)
            // [2/rs-a] North" for RecordingServerId 5, VmsServiceId 2.
            return string.Format("({0}) [{1}/{2}] {3}", RecordingServerId, VmsServiceId, RecordingServerKey, Name);
        }

        /// <summary>
        /// Virtual so a derived type can return its own copy. Clone passes this, so the null guard
        /// above never fires on this path.
        /// </summary>
        public virtual RecordingServer Clone() => new RecordingServer(this);

        object ICloneable.Clone() => Clone();
    }
}
