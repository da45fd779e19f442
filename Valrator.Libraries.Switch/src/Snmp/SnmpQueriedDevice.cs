using Valrator.Libraries.Switch.Lldp;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;

namespace Valrator.Libraries.Switch.Snmp
{
    /// <summary>
    /// A switch queried over SNMP. It holds the LLDP neighbours learned from it, its expiry, and a
    /// record of recent query failures used for back-off.
    /// </summary>
    public class SnmpQueriedDevice
    {
        /// <summary>
        /// All the LLDP enabled neighbors found from LLDP MIB Query
        /// </summary>
        public ConcurrentDictionary<PhysicalAddress, LldpDiscoveredDevice> Neighbors 
        { 
            get 
            {
                return neighbors;
            }
            protected set
            {
                this.neighbors = value;
            }
        }
        /// <summary>
        /// The dictionary is keyed by neighbour MAC, so a neighbour seen again replaces its entry
        /// rather than adding another. The concurrent dictionary allows grooming while other
        /// threads are writing to it.
        /// </summary>
        private ConcurrentDictionary<PhysicalAddress, LldpDiscoveredDevice> neighbors = new ConcurrentDictionary<PhysicalAddress, LldpDiscoveredDevice>();

        /// <summary>
        /// Only this private list is filled and locked by the failure methods below. The public
        /// SnmpFailureEvents property is a different member.
        /// </summary>
        private readonly List<DateTime> snmpFailureEvents = new List<DateTime>();
        public List<DateTime> SnmpFailureEvents { get; protected set; }


        /// <summary>
        /// Base OID identifier for the vendor identifier of the device instance.
        /// Common examples include CISCO or HPE.
        /// </summary>
        public string RootOid { get; set; }

        /// <summary>
        /// The model type found on MIB query
        /// </summary>
        public string Model { get; set; }

        /// <summary>
        /// The location found on MIB Query
        /// </summary>
        public string Location { get; set; }

        /// <summary>
        /// The MacAddress of the device at the time of discovery
        /// </summary>
        public PhysicalAddress MacAddress { get; set; }

        /// <summary>
        /// The configured Management IpAddress at the time of discovery
        /// </summary>
        public IPAddress ManagementAddress { get; set; }

        /// <summary>
        /// Timestamp of the last successful refresh on MIB query
        /// </summary>
        public DateTime LastRefresh { get; set; }

        /// <summary>
        /// The last value of the lldpRemTablesChange MIB field from the LLDP MIB
        /// </summary>
        public uint? LastRemTablesChange { get; set; }

        /// <summary>
        /// Returns true if the device has expired from not being refreshed recently.
        /// </summary>
        public bool IsExpired
        {
            // Expiry compares against local DateTime.Now, so LastRefresh has to be set in local
            // time. For example, a refresh at 10:00:00 expires after 10:01:30.
            get { return LastRefresh + TimeSpan.FromSeconds(expireSeconds) < DateTime.Now; }
        }



        /// <summary>
        /// The system time span since last boot.
        /// </summary>
        public TimeSpan? Uptime { get; set; }

        /// <summary>
        /// This is how many seconds can pass without a refresh before IsExpired reports true.
        /// </summary>
        private const int expireSeconds = 90;

        /// <summary>
        /// Create a new device instance.
        /// </summary>
        /// <param name="physicalAddress">The device physical address/mac</param>
        /// <param name="managementAddress">The device management address</param>
        public SnmpQueriedDevice(PhysicalAddress physicalAddress, IPAddress managementAddress)
        {
            MacAddress = physicalAddress;
            ManagementAddress = managementAddress;
            // Creating the object counts as a refresh, so a new device stays unexpired for the
            // first 90 seconds.
            LastRefresh = DateTime.Now;
        }

        /// <summary>
        /// Loop through our neighbors and clean out any that have expired
        /// </summary>
       public void GroomExpiredNeighbors()
        {
            var expiredDeviceIds = neighbors
                .Where(neighborEntry => neighborEntry.Value.IsExpired)
                .Select(neighborEntry => neighborEntry.Key);

            // The keys are copied into a list first so that the lazy query is not walking the
            // dictionary while entries are being removed. TryRemove quietly skips any key that
            // another thread has already removed.
            foreach (var expiredDevice in expiredDeviceIds.ToList())
            {
                if (neighbors.TryRemove(expiredDevice, out LldpDiscoveredDevice removedNeighbor))
                {
                    Console.WriteLine($"Removed expired neighbor device at {expiredDevice} with last refresh {removedNeighbor.LastRefresh}");
                }
            }
        }

        /// <summary>
        /// Keeps track of the SNMP failures that occur on NetworkDeviceUtilities.QueryNetworkDevice.
        /// Keeps a maximum of 2 entries, one stored for every failure event.
        /// </summary>
        public void NoteSnmpFailure()
        {
            // Only the two most recent failure times are kept, oldest first, so index 0 is always
            // the older of the two.
            lock (snmpFailureEvents)
            {
                snmpFailureEvents.Add(DateTime.Now);
                while (snmpFailureEvents.Count > 2)
                    snmpFailureEvents.RemoveAt(0);
            }
        }

        /// <summary>
        /// Returns true if the sum of the recently failed queries was too quickly to reattempt a query yet
        /// Only considers the 2 most recent entries in snmpFailureEvents.
        /// </summary>
        public bool TooSoonFromLastSnmpFailure()
        {
            lock (snmpFailureEvents) // To prevent sequence changing in middle of evaluation
            {
                // One failure is not enough to cause back-off. After two, queries stop until 15
                // minutes have passed since the older one. For example, with failures at 10:00 and
                // 10:05, it is too soon until 10:15.
                if (snmpFailureEvents.Count == 2)
                {
                    var startTime = snmpFailureEvents[0];
                    // returning true means that the earlier of the two failure events was less than 15 minutes ago
                    return startTime.AddMinutes(15) > DateTime.Now;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Clearing the failures resets the back-off. After this, two new failures are needed
        /// before queries are held back again.
        /// </summary>
        public void ClearSnmpFailures()
        {
            lock (snmpFailureEvents)
            {
                snmpFailureEvents.Clear();
            }
        }
    }
}
