/*
 * Extends CameraStream with names, keys and IDs from the account, unit, VMS service, recording
 * server and camera it belongs to, so one object carries them all in JSON. The constructor passes
 * the stream to the base constructor and fills the extra fields from the other five arguments, any
 * of which may be null. Clone reuses that constructor with only the stream and then overwrites
 * every extra field with this instance's values.
 */
#region Using Directives

using Newtonsoft.Json;
using Valrator.Libraries.Model;
using System;

#endregion

namespace Valrator.Libraries.WebApi.CloudApi
{
    [JsonObject]
    public class CameraStreamDto : CameraStream
    {
        [JsonProperty("accountName")]
        public string AccountName { get; set; }

        [JsonProperty("accountSubscriptionStatus")]
        public AccountSubscriptionStatus? AccountSubscriptionStatus { get; set; }

        [JsonProperty("unitId")]
        public long UnitId { get; set; }

        [JsonProperty("unitName")]
        public string UnitName { get; set; }

        [JsonProperty("locationName")]
        public string LocationName { get; set; }

        [JsonProperty("vmsServiceId")]
        public long VmsServiceId { get; set; }

        [JsonProperty("vmsServiceKey")]
        public string VmsServiceKey { get; set; }

        [JsonProperty("vmsServiceName")]
        public string VmsServiceName { get; set; }

        [JsonProperty("vmsHostname")]
        public string VmsHostname { get; set; }

        [JsonProperty("recordingServerId")]
        public long RecordingServerId { get; set; }

        [JsonProperty("recordingServerKey")]
        public string RecordingServerKey { get; set; }

        [JsonProperty("recordingServerName")]
        public string RecordingServerName { get; set; }
        
        [JsonProperty("cameraName")]
        public string CameraName { get; set; }

        [JsonProperty("cameraStorageBytesUsed")]
        public long? CameraStorageBytesUsed { get; set; }

        public CameraStreamDto()
        {
        }

        public CameraStreamDto(
            CameraStream cameraStream, 
            Account account, 
            Unit unit,
            VmsService vmsService,
            RecordingServer recordingServer,
            Camera camera)
            : base(cameraStream)
        {
            // Only cameraStream is checked; the other five arguments may be null.
            if (cameraStream == null)
                throw new ArgumentNullException(nameof(cameraStream));

            AccountName = account?.Name;
            // Null when account or its Subscription is null, which is why the property is
            // nullable.
            AccountSubscriptionStatus = account?.Subscription?.Status;
            // The three IDs are non-nullable longs, so a missing unit, VMS service or recording
            // server gives 0, while the text fields give null.
            UnitId = unit?.UnitId ?? 0;
            UnitName = unit?.Name;
            LocationName = unit?.Location?.Name;
            VmsServiceId = vmsService?.VmsServiceId ?? 0;
            VmsServiceKey = vmsService?.VmsServiceKey;
            VmsServiceName = vmsService?.Name;
            VmsHostname = vmsService?.Hostname;
            RecordingServerId = recordingServer?.RecordingServerId ?? 0;
            RecordingServerKey = recordingServer?.RecordingServerKey;
            RecordingServerName = recordingServer?.Name;
            CameraName = camera?.Name;
            CameraStorageBytesUsed = camera?.StorageBytesUsedState;
        }

        public override CameraStream Clone()
        {
            // The constructor call sets every extra field to null or 0 from its null arguments,
            // and the object initializer runs after it and restores this instance's values: a
            // UnitId of 42 becomes 0 in the constructor and 42 again here.
            return new CameraStreamDto(this, null, null, null, null, null)
            {
                AccountName = AccountName,
                AccountSubscriptionStatus = AccountSubscriptionStatus,
                UnitId = UnitId,
                UnitName = UnitName,
                LocationName = LocationName,
                VmsServiceId = VmsServiceId,
                VmsServiceKey = VmsServiceKey,
                VmsServiceName = VmsServiceName,
                VmsHostname = VmsHostname,
                RecordingServerId = RecordingServerId,
                RecordingServerKey = RecordingServerKey,
                RecordingServerName = RecordingServerName,
                CameraName = CameraName,
                CameraStorageBytesUsed = CameraStorageBytesUsed

            };
        }
    }
}
