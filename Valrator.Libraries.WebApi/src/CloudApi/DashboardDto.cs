/*
 * Holds dashboard totals, alert counts by kind, health percentages, VMS and recording counts, task
 * counts by state and a count of devices with updates, all in one JSON object. Every property
 * carries JsonRequired, so Newtonsoft.Json fails the whole object if any key is missing or null.
 * No relation between the counts, such as offline counts adding up to a total, is computed or
 * checked here; each value is taken as given.
 */
#region Using Directives

using Newtonsoft.Json;

#endregion

namespace Valrator.Libraries.WebApi.CloudApi
{
    [JsonObject]
    public class DashboardDto
    {
        /// <summary>
        /// The counts from here through IoTAlertPortCount are longs; the percentages and counts
        /// from ServerHealthPercent onward are ints.
        /// </summary>
        [JsonProperty("userCount")]
        [JsonRequired]
        public long UserCount { get; set; }

        [JsonProperty("adminUserCount")]
        [JsonRequired]
        public long AdminUserCount { get; set; }

        [JsonProperty("unitCount")]
        [JsonRequired]
        public long UnitCount { get; set; }

        [JsonProperty("unitOfflineCount")]
        [JsonRequired]
        public long UnitOfflineCount { get; set; }

        [JsonProperty("criticalUnitCount")]
        [JsonRequired]
        public long CriticalUnitCount { get; set; }

        [JsonProperty("switchCount")]
        [JsonRequired]
        public long SwitchCount { get; set; }

        [JsonProperty("switchOfflineCount")]
        [JsonRequired]
        public long SwitchOfflineCount { get; set; }

        [JsonProperty("endpointDefenderCount")]
        [JsonRequired]
        public long EndpointDefenderCount { get; set; }

        [JsonProperty("endpointDefenderOfflineCount")]
        [JsonRequired]
        public long EndpointDefenderOfflineCount { get; set; }

        /// <summary>
        /// TotalOfflineCount is a field of its own and is not derived here from the unit, switch
        /// and endpoint defender offline counts.
        /// </summary>
        [JsonProperty("totalOfflineCount")]
        [JsonRequired]
        public long TotalOfflineCount { get; set; }

        [JsonProperty("totalPortCount")]
        [JsonRequired]
        public long TotalPortCount { get; set; }

        [JsonProperty("totalAlertCount")]
        [JsonRequired]
        public long TotalAlertCount { get; set; }

        [JsonProperty("newAlertCount")]
        [JsonRequired]
        public long NewAlertCount { get; set; }

        [JsonProperty("acknowledgedAlertCount")]
        [JsonRequired]
        public long AcknowledgedAlertCount { get; set; }

        [JsonProperty("closedAlertCount")]
        [JsonRequired]
        public long ClosedAlertCount { get; set; }

        /// <summary>
        /// OpenAlertCount is stored as sent; nothing here ties it to the new, acknowledged and
        /// closed counts.
        /// </summary>
        [JsonProperty("openAlertCount")]
        [JsonRequired]
        public long OpenAlertCount { get; set; }

        [JsonProperty("criticalAlertCount")]
        [JsonRequired]
        public long CriticalAlertCount { get; set; }

        [JsonProperty("cybersecurityAlertCount")]
        [JsonRequired]
        public long CybersecurityAlertCount { get; set; }

        [JsonProperty("serverAlertCount")]
        [JsonRequired]
        public long ServerAlertCount { get; set; }

        [JsonProperty("iotAlertCount")]
        [JsonRequired]
        public long IoTAlertCount { get; set; }

        [JsonProperty("onlineOfflineAlertCount")]
        [JsonRequired]
        public long OnlineOfflineAlertCount { get; set; }

        [JsonProperty("expirationAlertCount")]
        [JsonRequired]
        public long ExpirationAlertCount { get; set; }

        [JsonProperty("serverHealthAlertCount")]
        [JsonRequired]
        public long ServerHealthAlertCount { get; set; }
        [JsonProperty("serverHealthAlertUnitCount")]
        [JsonRequired]
        public long ServerHealthAlertUnitCount { get; set; }

        [JsonProperty("iotAlertPortCount")]
        [JsonRequired]
        public long IoTAlertPortCount { get; set; }

        /// <summary>
        /// The percentages are whole numbers, and nothing in this class limits them to 0 through
        /// 100, so any int value deserializes.
        /// </summary>
        [JsonProperty("serverHealthPercent")]
        [JsonRequired]
        public int ServerHealthPercent { get; set; }

        [JsonProperty("iotPercent")]
        [JsonRequired]
        public int IoTPercent { get; set; }

        [JsonProperty("cybersecurityPercent")]
        [JsonRequired]
        public int CybersecurityPercent { get; set; }

        [JsonProperty("malwareProtectionPercent")]
        [JsonRequired]
        public int MalwareProtectionPercent { get; set; }

        [JsonProperty("cameraDefensePercent")]
        [JsonRequired]
        public int CameraDefensePercent { get; set; }

        /// <summary>
        /// The VMS and recording values are ints like the percentages, so a JSON number beyond the
        /// int range fails deserialization.
        /// </summary>
        [JsonProperty("vmsServicesCount")]
        [JsonRequired]
        public int VmsServicesCount { get; set; }

        [JsonProperty("vmsServicesDisconnectedCount")]
        [JsonRequired]
        public int VmsServicesDisconnectedCount { get; set; }

        [JsonProperty("recordedStreamsCount")]
        [JsonRequired]
        public int RecordedStreamsCount { get; set; }

        [JsonProperty("recordedStreamsPercent")]
        [JsonRequired]
        public int RecordedStreamsPercent { get; set; }

        [JsonProperty("recordingServersCount")]
        [JsonRequired]
        public int RecordingServersCount { get; set; }

        [JsonProperty("recordingServersPercent")]
        [JsonRequired]
        public int RecordingServersPercent { get; set; }

        [JsonProperty("vmsHealthPercent")]
        [JsonRequired]
        public int VmsHealthPercent { get; set; }

        /// <summary>
        /// The task counts by state are separate fields, and TotalTasksCount is not computed from
        /// them here.
        /// </summary>
        [JsonProperty("totalTasksCount")]
        [JsonRequired]
        public int TotalTasksCount { get; set; }

        [JsonProperty("scheduledTasksCount")]
        [JsonRequired]
        public int ScheduledTasksCount { get; set; }

        [JsonProperty("executingTasksCount")]
        [JsonRequired]
        public int ExecutingTasksCount { get; set; }

        [JsonProperty("successfulTasksCount")]
        [JsonRequired]
        public int SuccessfulTasksCount { get; set; }

        [JsonProperty("failedTasksCount")]
        [JsonRequired]
        public int FailedTasksCount { get; set; }

        [JsonProperty("cancelledTasksCount")]
        [JsonRequired]
        public int CancelledTasksCount { get; set; }

        /// <summary>
        /// As with every property here, a missing devicesWithUpdatesCount fails deserialization
        /// instead of defaulting to 0.
        /// </summary>
        [JsonProperty("devicesWithUpdatesCount")]
        [JsonRequired]
        public int DevicesWithUpdatesCount { get; set; }
    }
}
