using System;
using System.Net.Http.Headers;
using Valrator.Libraries.Switch.Discovery;

namespace Valrator.Libraries.Switch.Ssdp
{
    /// <summary>
    /// A device found by SSDP discovery. Its expiry is worked out from the cache lifetime the
    /// device advertised.
    /// </summary>
    public class SsdpDiscoveredDevice : BaseDiscoveredDevice
    {
        /// <summary>
        /// These are public fields, not properties, so anything that binds or serializes by
        /// property does not see them.
        /// </summary>
        public string FriendlyName;
        public string Location;
        public string Manufacturer;

        #region Properties
        /// <summary>
        /// Gets or sets the UUID.
        /// </summary>
        /// <value>
        /// The UUID.
        /// </value>
        public string Uuid { get; set; }

        /// <summary>
        /// Gets or sets the usn.
        /// </summary>
        /// <value>
        /// The usn.
        /// </value>
        public string Usn { get; set; }

        /// <summary>
        /// Gets or sets the description location.
        /// </summary>
        /// <value>
        /// The description location.
        /// </value>
        public Uri DescriptionLocation { get; set; }

        /// <summary>
        /// Gets or sets the response headers.
        /// </summary>
        /// <value>
        /// The response headers.
        /// </value>
        public HttpHeaders ResponseHeaders { get; set; }

        /// <summary>
        /// Gets or sets the cache lifetime.
        /// </summary>
        /// <value>
        /// The cache lifetime.
        /// </value>
        public TimeSpan CacheLifetime { get; set;}

        /// <summary>
        /// Gets or sets the type of the notification.
        /// </summary>
        /// <value>
        /// The type of the notification.
        /// </value>
        public string NotificationType { get; set;}
        /// <summary>
        /// Gets or sets the subtype of the notification.
        /// </summary>
        /// <value>
        /// The subtype of the notification.
        /// </value>
        public string NotificationSubtype { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is expired.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is expired; otherwise, <c>false</c>.
        /// </value>
        public override bool IsExpired
        {
            // A zero lifetime counts as expired straight away, so a device that gave no lifetime
            // is never held over. In the other case, with LastRefresh at 10:00:00 UTC and a 1800 s
            // lifetime, the device expires at 10:30:00 UTC. The comparison is against UtcNow, so
            // LastRefresh has to be stored in UTC.
            get { return CacheLifetime == TimeSpan.Zero || this.LastRefresh.Add(CacheLifetime) <= DateTime.UtcNow; }
        }

        #endregion


        /// <summary>
        /// Return the display name for the device as part of the notification.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // This can return null when FriendlyName was never filled in.
            return FriendlyName;
        }
    }
}
