/*
 * Helpers for local network addressing and MAC text. GetLocalIPAddress asks the OS which IPv4
 * address it would send from, and GetMacFromLocalIP maps an address to its adapter's hardware
 * address. IpToMac and MacToIp both go through GetAllMacAddressesAndIpPairs, which runs the system
 * arp command and scrapes its text on every call, so nothing is cached between lookups.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace Valrator.Libraries.CoreFramework
{
    /// <summary>
    /// Common methods for dealing with IP addresses, etc. 
    /// </summary>
    public static class IPUtility
    {
        /// <summary>
        /// Returns null when no network is available; the destination defaults to a fixed public
        /// IPv4 address.
        /// </summary>
        public static IPAddress GetLocalIPAddress(IPAddress destIpAddress = null)
        {
            IPAddress ipAddress = null;

            if (NetworkInterface.GetIsNetworkAvailable())
            {
                var dnsIpAddress = destIpAddress ?? IPAddress.Parse("8.8.8.8");
                // Connecting a UDP socket sends no packet; it only makes the OS pick a route and
                // bind the local address, which LocalEndPoint then reports.
                using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.IP))
                {
                    socket.Connect(dnsIpAddress, 65530);
                    var endPoint = socket.LocalEndPoint as IPEndPoint;
                    ipAddress = endPoint.Address;
                }
            }

            return ipAddress;
        }

        public static int SubnetToCidr(IPAddress subnet)
        {
            var subnetBinary = Convert.ToString(IPAddress.HostToNetworkOrder((int)BitConverter.ToUInt32(subnet.GetAddressBytes(), 0)), 2);
            int network = subnetBinary.TakeWhile(b => b == '1').Count();

            bool isValid = subnetBinary.Skip(network).All(b => b == '0');

            if (!isValid)
            {
                throw new InvalidOperationException(String.Format("Invalid subnet mask: {0}", subnet));
            }

            return network;
        }

        public static PhysicalAddress GetMacFromLocalIP(IPAddress localIP)
        {
            // Takes the first adapter holding exactly this address; returns null when none does.
            var result = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(ni => ni.GetIPProperties().UnicastAddresses.Any(uni => uni.Address.Equals(localIP)));
            return result?.GetPhysicalAddress();
        }

        public static string GetIPProtocolName(int protocolNumber)
        {
            // Names only protocols 1, 6 and 17; any other number comes back as its digits, e.g. 47
            // gives "47".
            switch (protocolNumber)
            {
                //http://www.iana.org/assignments/protocol-numbers/protocol-numbers.xhtml
                case 1:
                    return "ICMP";
                case 6:
                    return "TCP";
                case 17:
                    return "UDP";
                default:
                    return $"{protocolNumber}";
            }
        }

        public static string PortToString(int port)
        {
            switch (port)
            {
                case 0:
                    return "Uplink 1";
                default:
                    return $"{port}";
            }
        }

        /// <summary>
        /// Strips dashes and colons, so "aa-bb-cc-dd-ee-ff" becomes "aabbccddeeff", the bare hex
        /// form PhysicalAddress.Parse accepts; null stays null.
        /// </summary>
        public static string CleanMac(string macAddress)
        {
            return macAddress?.Replace("-", "").Replace(":", "");
        }

        public static PhysicalAddress StringToMac(string macAddress)
        {
            return PhysicalAddress.Parse(CleanMac(macAddress));
        }

        /// <summary>
        /// Uppercase hex pairs joined by the delimiter, e.g. AA:BB:CC:DD:EE:FF by default.
        /// </summary>
        public static string MacToString(PhysicalAddress macAddress, string delimiter = ":")
        {
            var addressBytes = macAddress.GetAddressBytes();
            return String.Join(delimiter, addressBytes.Select(b => $"{b:X2}"));
        }

        /// <summary>
        /// A call without a delimiter binds to PhysicalAddress's own ToString, not this extension.
        /// </summary>
        public static string ToString(this PhysicalAddress macAddress, string delimiter)
        {
            return MacToString(macAddress, delimiter);
        }

        public struct MacIpPair
        {
            public string MacAddress;
            public string IpAddress;
        }
        /// <summary>
        /// Given an IP address, looks up its MAC address in the ARP table.
        /// </summary>
        public static string IpToMac(string ip)
        {
            var allMacAddressesAndPairs = GetAllMacAddressesAndIpPairs();
            // Exact string match against the IP text as arp printed it.
            var index = allMacAddressesAndPairs.FindIndex(x => x.IpAddress == ip);
            if (index >= 0)
            {
                return allMacAddressesAndPairs[index].MacAddress.ToUpper();
            }
            else
            {
                return null;
            }
        }

        public static string MacToIp(string mac)
        {
            // Both sides lose separators and are lowercased, so "AA:BB:CC:DD:EE:FF" matches an
            // entry printed as "aa-bb-cc-dd-ee-ff"; with no match, FirstOrDefault yields a default
            // pair whose IpAddress is null.
            mac = CleanMac(mac).ToLower();
            return GetAllMacAddressesAndIpPairs().FirstOrDefault(mip => mac == CleanMac(mip.MacAddress).ToLower()).IpAddress;
        }

        public static List<MacIpPair> GetAllMacAddressesAndIpPairs()
        {
            using (var pProcess = new Process())
            {
                pProcess.StartInfo.FileName = "arp";
                pProcess.StartInfo.Arguments = "-a ";
                pProcess.StartInfo.UseShellExecute = false;
                pProcess.StartInfo.RedirectStandardOutput = true;
                pProcess.StartInfo.CreateNoWindow = true;
                pProcess.Start();
                string cmdOutput = pProcess.StandardOutput.ReadToEnd();
                var all = new List<MacIpPair>();
                // IP is four groups of 1 to 3 digits with optional dots, MAC is six hex pairs with
                // optional dashes, case-insensitive; MACs written with colons produce no match.
                string pattern = @"(?<ip>([0-9]{1,3}\.?){4})\s*(?<mac>([a-f0-9]{2}-?){6})";
                foreach (Match item in Regex.Matches(cmdOutput, pattern, RegexOptions.IgnoreCase))
                {
                    all.Add(new MacIpPair()
                    {
                        MacAddress = item.Groups["mac"].Value,
                        IpAddress = item.Groups["ip"].Value
                    });
                }

                return all;
            }
        }
    }
}
