using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

#pragma warning disable 1591
namespace Valrator.Libraries.Core.Settings
{
    /// <summary>
    /// Where the agent connects (cloud, cloud API, sink API) and how often it runs its periodic
    /// jobs. Read from MonitorAgent.json and from the sink API; a null interval means the job's
    /// own default.
    /// </summary>
    [JsonObject]
    public class MonitorAgentSettings : ICloneable, INotifyPropertyChanged
    {
        /// <summary>
        /// Fields are written only through SetProperty, so each real change raises PropertyChanged;
        /// the copy constructor writes them directly and raises nothing.
        /// </summary>
        private Uri _sinkApiUri;
        private Uri _cloudUri;
        private Uri _cloudApiUri;
        private TimeSpan? _unitInterval;
        private TimeSpan? _settingsInterval;
        private TimeSpan? _updateInterval;
        private TimeSpan? _auditInterval;
        private TimeSpan? _windowsScanInterval;

        /// <summary>
        /// Raised only when a setter stores a value unequal to the current one; setting the same
        /// value is silent.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        [JsonProperty("sinkApiUri")]
        public Uri SinkApiUri { get => _sinkApiUri; set => SetProperty(ref _sinkApiUri, value); }

        [JsonProperty("cloudUri")]
        public Uri CloudUri { get => _cloudUri; set => SetProperty(ref _cloudUri, value); }

        [JsonProperty("cloudApiUri")]
        public Uri CloudApiUri { get => _cloudApiUri; set => SetProperty(ref _cloudApiUri, value); }

        /// <summary>
        /// A null interval is left out when written, and a JSON null on read leaves the current
        /// value in place.
        /// </summary>
        [JsonProperty("unitInterval", NullValueHandling = NullValueHandling.Ignore)]
        public TimeSpan? UnitInterval { get => _unitInterval; set => SetProperty(ref _unitInterval, value); }

        [JsonProperty("settingsInterval", NullValueHandling = NullValueHandling.Ignore)]
        public TimeSpan? SettingsInterval { get => _settingsInterval; set => SetProperty(ref _settingsInterval, value); }

        [JsonProperty("updateInterval", NullValueHandling = NullValueHandling.Ignore)]
        public TimeSpan? UpdateInterval { get => _updateInterval; set => SetProperty(ref _updateInterval, value); }

        [JsonProperty("auditInterval", NullValueHandling = NullValueHandling.Ignore)]
        public TimeSpan? AuditInterval { get => _auditInterval; set => SetProperty(ref _auditInterval, value); }

        [JsonProperty("windowsScanInterval", NullValueHandling = NullValueHandling.Ignore)]
        public TimeSpan? WindowsScanInterval { get => _windowsScanInterval; set => SetProperty(ref _windowsScanInterval, value); }

        /// <summary>
        /// What a fresh install uses: the production environment.
        /// </summary>
        public static MonitorAgentSettings Default => Prod;

        // The environments' real hosts are not part of this code. The presets keep the environment
        // names (local, dev, sat, prod) under the reserved ".invalid" domain, which never resolves;
        // a unit is pointed at its servers through MonitorAgent.json.
        public static MonitorAgentSettings Local => ForHost("localhost");

        /// <summary>
        /// Each preset property builds a new instance on every get, so changing one copy never
        /// alters later reads.
        /// </summary>
        public static MonitorAgentSettings Dev => ForHost("dev.cloud.invalid");

        public static MonitorAgentSettings Sat => ForHost("sat.cloud.invalid");

        public static MonitorAgentSettings Prod => ForHost("prod.cloud.invalid");

        public MonitorAgentSettings()
        {
        }

        /// <summary>
        /// Throws on null. Event subscribers are not copied, so the copy starts with none.
        /// </summary>
        public MonitorAgentSettings(MonitorAgentSettings other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            _sinkApiUri = other.SinkApiUri;
            _cloudUri = other.CloudUri;
            _cloudApiUri = other.CloudApiUri;
            _unitInterval = other.UnitInterval;
            _settingsInterval = other.SettingsInterval;
            _updateInterval = other.UpdateInterval;
            _auditInterval = other.AuditInterval;
            _windowsScanInterval = other.WindowsScanInterval;
        }

        public MonitorAgentSettings Clone()
        {
            return new MonitorAgentSettings(this);
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Uris are compared with Uri.Equals and intervals with nullable ==, where null equals only
        /// null. A property added here must also go into GetHashCode.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is MonitorAgentSettings other
                && Equals(SinkApiUri, other.SinkApiUri)
                && Equals(CloudUri, other.CloudUri)
                && Equals(CloudApiUri, other.CloudApiUri)
                && UnitInterval == other.UnitInterval
                && SettingsInterval == other.SettingsInterval
                && UpdateInterval == other.UpdateInterval
                && AuditInterval == other.AuditInterval
                && WindowsScanInterval == other.WindowsScanInterval;
        }

        /// <summary>
        /// Must list the same members as Equals, or equal settings could hash apart.
        /// </summary>
        public override int GetHashCode()
        {
            return (SinkApiUri, CloudUri, CloudApiUri, UnitInterval, SettingsInterval, UpdateInterval, AuditInterval, WindowsScanInterval).GetHashCode();
        }

        public override string ToString()
        {
            return $"[{nameof(MonitorAgentSettings)}] SinkApiUri: {SinkApiUri}, CloudUri: {CloudUri}, CloudApiUri: {CloudApiUri}, " +
                $"UnitInterval: {UnitInterval}, SettingsInterval: {SettingsInterval}, UpdateInterval: {UpdateInterval}, " +
                $"AuditInterval: {AuditInterval}, WindowsScanInterval: {WindowsScanInterval}";
        }

        private static MonitorAgentSettings ForHost(string host)
        {
            return new MonitorAgentSettings
            {
                CloudUri = new Uri($"https://{host}/"),
                CloudApiUri = new Uri($"https://{host}/api/"),
                SinkApiUri = new Uri($"https://{host}/sink/api/")
            };
        }

        /// <summary>
        /// Returns before assigning when the values are equal, so a no-op set raises no event.
        /// </summary>
        private void SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }

            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
#pragma warning restore 1591
