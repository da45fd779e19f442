using Newtonsoft.Json;

namespace Valrator.Libraries.Model
{
    /// <summary>
    /// Describes one kind of software update, and holds the fixed catalogue of every known kind as
    /// static instances (in the way AlertType does for alerts).
    /// </summary>
    [JsonObject]
    public class UpdateType
    {
        /// <summary>
        /// The id stored with each Update; GetUpdateType switches on it, so it never changes once
        /// stored.
        /// </summary>
        [JsonProperty("updateTypeId"), JsonRequired]
        public long UpdateTypeId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("category")]
        public UpdateCategory Category { get; set; }

        [JsonProperty("severity")]
        public AlertSeverity Severity { get; set; }

        public static readonly UpdateType WindowsCritical = new UpdateType
        {
            UpdateTypeId = 1L,
            Name = "Windows Critical Updates",
            Category = UpdateCategory.OperatingSystem,
            Severity = AlertSeverity.Critical
        };

        public static readonly UpdateType WindowsSecurity = new UpdateType
        {
            UpdateTypeId = 2L,
            Name = "Windows Security Updates",
            Category = UpdateCategory.OperatingSystem,
            Severity = AlertSeverity.Warning
        };

        public static readonly UpdateType WindowsOther = new UpdateType
        {
            UpdateTypeId = 3L,
            Name = "Windows Other Updates",
            Category = UpdateCategory.OperatingSystem,
            Severity = AlertSeverity.Informational
        };

        /// <summary>
        /// Returns the shared instance itself, not a copy, so updates of one type group together;
        /// callers must not change it. An unknown id gives null.
        /// </summary>
        public static UpdateType GetUpdateType(long updateTypeId)
        {
            switch (updateTypeId)
            {
                case 1L: return WindowsCritical;
                case 2L: return WindowsSecurity;
                case 3L: return WindowsOther;
            }

            return null;
        }
    }
}
