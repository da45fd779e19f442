/*
 * Carries the dashboard summary as one flat JSON object, with each key fixed by its JsonProperty
 * attribute rather than by the C# name. The properties fall into groups: cloud account and
 * subscription state, three integration groups that each pair a status, a status title and a
 * server string, license state, warranty and lifecycle dates, alert counters with their log
 * entries, and update counts. No property is marked Required, so a missing key leaves the CLR
 * default in place: null for strings, nullable dates, nullable enums and the log list, 0 for
 * counters, false for the flag and the enum's default member for each status.
 */
using Newtonsoft.Json;
using Valrator.Libraries.Model;
using System;
using System.Collections.Generic;

namespace Valrator.Libraries.WebApi.MonitorApi
{
    public class DashboardDto
    {
        [JsonProperty("monitorCloudAccountName")]
        public string MonitorCloudAccountName { get; set; }

        [JsonProperty("monitorCloudCreatedTimestamp")]
        public DateTime? MonitorCloudCreatedTimestamp { get; set; }

        [JsonProperty("monitorCloudExpirationTimestamp")]
        public DateTime? MonitorCloudExpirationTimestamp { get; set; }

        [JsonProperty("monitorCloudSubscriptionType")]
        public AccountSubscriptionType? MonitorCloudSubscriptionType { get; set; }

        [JsonProperty("monitorCloudSubscriptionStatus")]
        public AccountSubscriptionStatus? MonitorCloudSubscriptionStatus { get; set; }

        /// <summary>
        /// The attribute fixes the key as isPendingProvisioning whatever the C# property is called;
        /// an absent key reads as false, which cannot be told apart from an explicit false.
        /// </summary>
        [JsonProperty("isPendingProvisioning")]
        public bool isPendingProvisioning { get; set; }

        [JsonProperty("activatedAccountName")]
        public string ActivatedAccountName { get; set; }        

        [JsonProperty("integrationCountEnabled")]
        public int IntegrationCountEnabled { get; set; }

        [JsonProperty("integrationUpdatedTimestamp")]
        public DateTime? IntegrationUpdatedTimestamp { get; set; }

        /// <summary>
        /// DashboardObjectStatus is not nullable here, unlike the subscription enums above, so a
        /// payload without this key cannot be told apart from one that sends the enum's default
        /// value; the same holds for the other status properties.
        /// </summary>
        [JsonProperty("integrationStatusMilestone")]
        public DashboardObjectStatus IntegrationStatusMilestone { get; set; }

        [JsonProperty("integrationStatusTitleMilestone")]
        public string IntegrationStatusTitleMilestone { get; set; }

        [JsonProperty("integrationServerMilestone")]
        public string IntegrationServerMilestone { get; set; }

        [JsonProperty("integrationStatusSolarWinds")]
        public DashboardObjectStatus IntegrationStatusSolarWinds { get; set; }

        [JsonProperty("integrationStatusTitleSolarWinds")]
        public string IntegrationStatusTitleSolarWinds { get; set; }

        [JsonProperty("integrationServerSolarWinds")]
        public string IntegrationServerSolarWinds { get; set; }

        [JsonProperty("integrationStatusSyslog")]
        public DashboardObjectStatus IntegrationStatusSyslog { get; set; }

        [JsonProperty("integrationStatusTitleSyslog")]
        public string IntegrationStatusTitleSyslog { get; set; }

        [JsonProperty("integrationServerSyslog")]
        public string IntegrationServerSyslog { get; set; }

        [JsonProperty("licenseStatus")]
        public DashboardObjectStatus LicenseStatus { get; set; }

        [JsonProperty("licenseAccountName")]
        public string LicenseAccountName { get; set; }

        [JsonProperty("licenseCreatedTimestamp")]
        public DateTime? LicenseCreatedTimestamp { get; set; }

        [JsonProperty("licenseExpirationTimestamp")]
        public DateTime? LicenseExpirationTimestamp { get; set; }

        [JsonProperty("warrantyStatus")]
        public DashboardObjectStatus WarrantyStatus { get; set; }

        [JsonProperty("warrantyAccountName")]
        public string WarrantyAccountName { get; set; }

        [JsonProperty("manufactureTimestamp")]
        public DateTime? ManufactureTimestamp { get; set; }

        [JsonProperty("registrationTimestamp")]
        public DateTime? RegistrationTimestamp { get; set; }

        [JsonProperty("activationTimestamp")]
        public DateTime? ActivationTimestamp { get; set; }

        [JsonProperty("warrantyExpiration")]
        public DateTime? WarrantyExpiration { get; set; }

        [JsonProperty("applianceDefenseExpiration")]
        public DateTime? ApplianceDefenseExpiration { get; set; }

        /// <summary>
        /// The counters are plain ints, so a missing key and a real count of zero both read as 0;
        /// nothing here ties AlertStatsTotal to the per-category counts.
        /// </summary>
        [JsonProperty("alertStatsTotal")]
        public int AlertStatsTotal { get; set; }

        [JsonProperty("alertStatsServer")]
        public int AlertStatsServer { get; set; }

        [JsonProperty("alertStatsIoT")]
        public int AlertStatsIoT { get; set; }

        [JsonProperty("alertStatsCybersecurity")]
        public int AlertStatsCybersecurity { get; set; }

        [JsonProperty("alertStatsOnlineOffline")]
        public int AlertStatsOnlineOffline { get; set; }

        [JsonProperty("alertStatsVmsHealth")]
        public int AlertStatsVmsHealth { get; set; }

        [JsonProperty("alertStatsExpiration")]
        public int AlertStatsExpiration { get; set; }

        /// <summary>
        /// Null when the key is absent or JSON null, so callers that iterate it must allow for
        /// that.
        /// </summary>
        [JsonProperty("alertLogEntries")]
        public List<AlertLogEntryDto> AlertLogEntries { get; set; }

        /// <summary>
        /// Like the alert counters, the update counts default to 0 and are not checked against
        /// UpdatesTotal.
        /// </summary>
        [JsonProperty("updatesTotal")]
        public int UpdatesTotal { get; set; }

        [JsonProperty("updatesWindowsCritical")]
        public int UpdatesWindowsCritical { get; set; }

        [JsonProperty("updatesWindowsSecurity")]
        public int UpdatesWindowsSecurity { get; set; }

        [JsonProperty("updatesWindowsOther")]
        public int UpdatesWindowsOther { get; set; }        
    }
}
