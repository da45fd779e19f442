using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

#pragma warning disable 1591
namespace Valrator.Libraries.Core.Settings
{
    /// <summary>
    /// The unit owner's monitoring choices, kept in Monitoring.json: proxy, reporting, updating and
    /// management switches, the trusted premise certificate and the last RST reboot.
    /// </summary>
    [JsonObject]
    public class MonitoringSettings : ICloneable, INotifyPropertyChanged
    {
        /// <summary>
        /// Fields are written only through SetProperty, so listeners see each real change once.
        /// </summary>
        private string _proxy;
        private bool _reportingEnabled;
        private bool _updatingEnabled;
        private bool _manageEnabled;
        private string _premiseCertificate;
        private DateTime? _lastRebootRst;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The proxy's absolute URI; null for a direct connection.
        /// </summary>
        [JsonProperty("proxy", NullValueHandling = NullValueHandling.Ignore)]
        public string Proxy { get => _proxy; set => SetProperty(ref _proxy, value); }

        /// <summary>
        /// The switches default to false, so a key missing from Monitoring.json leaves that feature
        /// off.
        /// </summary>
        [JsonProperty("reportingEnabled")]
        public bool ReportingEnabled { get => _reportingEnabled; set => SetProperty(ref _reportingEnabled, value); }

        [JsonProperty("updatingEnabled")]
        public bool UpdatingEnabled { get => _updatingEnabled; set => SetProperty(ref _updatingEnabled, value); }

        [JsonProperty("manageEnabled")]
        public bool ManageEnabled { get => _manageEnabled; set => SetProperty(ref _manageEnabled, value); }

        /// <summary>
        /// Thumbprint of the trusted premise certificate.
        /// </summary>
        [JsonProperty("premiseCertificate", NullValueHandling = NullValueHandling.Ignore)]
        public string PremiseCertificate { get => _premiseCertificate; set => SetProperty(ref _premiseCertificate, value); }

        [JsonProperty("lastRebootRst", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? LastRebootRst { get => _lastRebootRst; set => SetProperty(ref _lastRebootRst, value); }

        public MonitoringSettings()
        {
        }

        /// <summary>
        /// Throws on null. Subscribers are not copied, and no events are raised while copying.
        /// </summary>
        public MonitoringSettings(MonitoringSettings other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            _proxy = other.Proxy;
            _reportingEnabled = other.ReportingEnabled;
            _updatingEnabled = other.UpdatingEnabled;
            _manageEnabled = other.ManageEnabled;
            _premiseCertificate = other.PremiseCertificate;
            _lastRebootRst = other.LastRebootRst;
        }

        public MonitoringSettings Clone()
        {
            return new MonitoringSettings(this);
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        public override bool Equals(object obj)
        {
            // Strings use ordinal ==, so a thumbprint differing only in case makes the settings
            // unequal. DateTime == compares ticks and ignores Kind.
            return obj is MonitoringSettings other
                && Proxy == other.Proxy
                && ReportingEnabled == other.ReportingEnabled
                && UpdatingEnabled == other.UpdatingEnabled
                && ManageEnabled == other.ManageEnabled
                && PremiseCertificate == other.PremiseCertificate
                && LastRebootRst == other.LastRebootRst;
        }

        /// <summary>
        /// Must list the same members as Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return (Proxy, ReportingEnabled, UpdatingEnabled, ManageEnabled, PremiseCertificate, LastRebootRst).GetHashCode();
        }

        public override string ToString()
        {
            return $"[{nameof(MonitoringSettings)}] Proxy: {Proxy}, ReportingEnabled: {ReportingEnabled}, UpdatingEnabled: {UpdatingEnabled}, " +
                $"ManageEnabled: {ManageEnabled}, PremiseCertificate: {PremiseCertificate}, LastRebootRst: {LastRebootRst}";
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
