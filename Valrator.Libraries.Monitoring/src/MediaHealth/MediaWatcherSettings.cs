using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace Valrator.Libraries.Monitoring.MediaHealth
{
    /// <summary>
    /// Whether this unit gathers MediaWatcher data and how many days of recordings it keeps, kept in
    /// MediaWatcherMonitor.json.
    /// </summary>
    [JsonObject]
    public class MediaWatcherSettings : INotifyPropertyChanged
    {
        private bool _enabled;
        /// <summary>
        /// Field initializers run before deserialization, so a file without retentionDays keeps 7.
        /// </summary>
        private int _retentionDays = 7;

        public event PropertyChangedEventHandler PropertyChanged;

        [JsonProperty("enabled")]
        public bool Enabled { get => _enabled; set => SetProperty(ref _enabled, value); }

        [JsonProperty("retentionDays")]
        public int RetentionDays { get => _retentionDays; set => SetProperty(ref _retentionDays, value); }

        public override bool Equals(object obj)
        {
            return obj is MediaWatcherSettings other && Enabled == other.Enabled && RetentionDays == other.RetentionDays;
        }

        public override int GetHashCode()
        {
            // Equal settings give equal hashes. For example, Enabled true with 7 days gives 1 ^ 14
            // = 15.
            return (Enabled ? 1 : 0) ^ (RetentionDays << 1);
        }

        public override string ToString()
        {
            return $"Enabled: {Enabled}, RetentionDays: {RetentionDays}";
        }

        /// <summary>
        /// Returns without assigning when the value is equal, so a no-op set raises no event.
        /// </summary>
        private void SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
