/*
 * Keeps a static, time-limited lookup of switch ports keyed by port number, reloading the whole
 * port list from the overview API when nothing is cached or the cache is older than the refresh
 * interval.
 */
using Valrator.Libraries.Switch.Bridge;
using Valrator.Libraries.Switch.Model;
using Valrator.Libraries.CoreFramework;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valrator.Libraries.Monitoring.Switch
{
    public static class SSIQSwitchPortCache
    {
        private static readonly Logger log = Logger.GetCurrentClassLogger();

        private static readonly TimeSpan refreshInterval = TimeSpan.FromSeconds(30);

        private static DateTime? lastRefresh = null;
        private static Dictionary<int, Port> ports = null;

        public static Port GetPort(int portNumber)
        {
            // Reloads when a load is over 30 seconds old, so a load at time t serves calls until t
            // plus 30 seconds.
            if (ports == null || !lastRefresh.HasValue || lastRefresh < DateTime.Now - refreshInterval)
            {
                Overview overview = null;

                using (var api = new OverviewApiRepository())
                {
                    // Blocks until the asynchronous call completes.
                    overview = api.GetOverview().Result;
                }

                if (overview == null)
                    throw new InvalidOperationException("Unable to get the switch overview information.");

                // Duplicate port numbers make ToDictionary throw.
                ports = overview.Ports.ToDictionary(p => p.Number);
                lastRefresh = DateTime.Now;
            }

            // An unknown port number throws KeyNotFoundException.
            return ports[portNumber];
        }
    }
}
