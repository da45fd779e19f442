using System;
using System.Net.NetworkInformation;
using Valrator.Libraries.Switch.Model;

namespace Valrator.Libraries.Monitoring.MediaHealth
{
    /// <summary>
    /// One switch's MediaWatcher answer and when it was taken.
    /// </summary>
    public class MediaWatcherSnapshot
    {
        public MediaWatcher MediaWatcherData { get; set; }

        public DateTime CaptureTime { get; set; }

        public PhysicalAddress MediaWatcherMac { get; set; }
    }
}
