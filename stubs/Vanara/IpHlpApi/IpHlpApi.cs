// Stand-in for Vanara.PInvoke.IpHlpApi (Windows IP Helper API bindings of the Vanara interop library).
// No registry here serves that package and the program runs on Linux, where IpHlpApi.dll does not
// exist, so this does the same work with what Linux has:
// - GetIpNetTable reads the ARP table this machine (or the network namespace the process runs in)
//   really has, from /proc/net/arp, and lays it out as the Windows call does: a 32-bit entry count
//   followed by 24-byte MIB_IPNETROW rows; a null or short buffer gives ERROR_INSUFFICIENT_BUFFER
//   with the size needed, an empty table gives ERROR_NO_DATA.
// - Creating, changing and deleting ARP entries and unicast addresses change the host's network,
//   so they run `ip neigh` / `ip addr` and only inside a named network namespace that a run made
//   (`ip netns add` + `ip netns exec`): in the machine's own namespace they change nothing and
//   answer ERROR_ACCESS_DENIED.
// Only the members the project calls are here.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using static Vanara.PInvoke.Ws2_32;

namespace Vanara.PInvoke
{
    public static class IpHlpApi
    {
        private const string ArpTablePath = "/proc/net/arp";
        private const int AtfComplete = 0x02;
        private const int AtfPermanent = 0x04;

        public enum MIB_IPNET_TYPE
        {
            /// <summary>An entry the kernel has not resolved (no hardware address yet).</summary>
            MIB_IPNET_TYPE_INVALID = 2,
            MIB_IPNET_TYPE_DYNAMIC = 3,
            MIB_IPNET_TYPE_STATIC = 4,
        }

        /// <summary>One ARP entry: interface index, hardware address (up to 8 bytes), IPv4 address, type.</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct MIB_IPNETROW
        {
            public uint dwIndex;
            public uint dwPhysAddrLen;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] bPhysAddr;
            public IN_ADDR dwAddr;
            public MIB_IPNET_TYPE dwType;
        }

        /// <summary>A unicast IP address on an interface.</summary>
        public struct MIB_UNICASTIPADDRESS_ROW
        {
            public SOCKADDR_IN Address;
            public uint InterfaceIndex;
            public byte OnLinkPrefixLength;
            /// <summary>Windows keeps such an address out of source selection; Linux has no IPv4 equivalent, so it is not applied.</summary>
            public bool SkipAsSource;

            public MIB_UNICASTIPADDRESS_ROW(SOCKADDR_IN address, uint interfaceIndex)
            {
                Address = address;
                InterfaceIndex = interfaceIndex;
                OnLinkPrefixLength = 0;
                SkipAsSource = false;
            }
        }

        public static Win32Error GetIpNetTable(IntPtr pIpNetTable, ref uint pdwSize, bool bOrder)
        {
            List<MIB_IPNETROW> rows;
            try
            {
                rows = ReadArpTable();
            }
            catch (IOException)
            {
                return Win32Error.ERROR_NOT_SUPPORTED;
            }
            if (rows.Count == 0)
                return Win32Error.ERROR_NO_DATA;
            if (bOrder)
                rows = rows.OrderBy(r => (uint)IPAddress.NetworkToHostOrder((int)(uint)r.dwAddr)).ToList();

            int rowSize = Marshal.SizeOf(typeof(MIB_IPNETROW));
            uint needed = (uint)(sizeof(int) + rows.Count * rowSize);
            if (pIpNetTable == IntPtr.Zero || pdwSize < needed)
            {
                pdwSize = needed;
                return Win32Error.ERROR_INSUFFICIENT_BUFFER;
            }

            Marshal.WriteInt32(pIpNetTable, rows.Count);
            for (int i = 0; i < rows.Count; i++)
                Marshal.StructureToPtr(rows[i], new IntPtr(pIpNetTable.ToInt64() + sizeof(int) + i * rowSize), false);
            pdwSize = needed;
            return Win32Error.ERROR_SUCCESS;
        }

        public static Win32Error CreateIpNetEntry(ref MIB_IPNETROW pArpEntry) => ChangeNeighbour("add", pArpEntry);

        public static Win32Error SetIpNetEntry(ref MIB_IPNETROW pArpEntry) => ChangeNeighbour("replace", pArpEntry);

        public static Win32Error DeleteIpNetEntry(ref MIB_IPNETROW pArpEntry)
        {
            string device = InterfaceName(pArpEntry.dwIndex);
            if (device == null)
                return Win32Error.ERROR_NOT_FOUND;
            return RunIpInOwnNamespace("neigh", "del", pArpEntry.dwAddr.ToString(), "dev", device);
        }

        public static Win32Error CreateUnicastIpAddressEntry(ref MIB_UNICASTIPADDRESS_ROW Row)
        {
            string device = InterfaceName(Row.InterfaceIndex);
            if (device == null)
                return Win32Error.ERROR_NOT_FOUND;
            int prefixLength = Row.OnLinkPrefixLength == 0 ? 32 : Row.OnLinkPrefixLength;
            return RunIpInOwnNamespace("addr", "add", Row.Address.sin_addr + "/" + prefixLength, "dev", device);
        }

        public static Win32Error DeleteUnicastIpAddressEntry(ref MIB_UNICASTIPADDRESS_ROW Row)
        {
            string device = InterfaceName(Row.InterfaceIndex);
            if (device == null)
                return Win32Error.ERROR_NOT_FOUND;
            // `ip addr del` wants the prefix the address was added with: take it from the interface.
            string address = Row.Address.sin_addr.ToString();
            var listing = RunIp("-o", "-4", "addr", "show", "dev", device);
            string withPrefix = listing.Output.Split(new[] { ' ', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .FirstOrDefault(word => word.StartsWith(address + "/", StringComparison.Ordinal));
            if (withPrefix == null)
                return Win32Error.ERROR_NOT_FOUND;
            return RunIpInOwnNamespace("addr", "del", withPrefix, "dev", device);
        }

        private static List<MIB_IPNETROW> ReadArpTable()
        {
            // IP address  HW type  Flags  HW address  Mask  Device
            var indexes = InterfaceIndexes();
            var rows = new List<MIB_IPNETROW>();
            foreach (string line in File.ReadAllLines(ArpTablePath).Skip(1))
            {
                string[] columns = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (columns.Length < 6 || !IPAddress.TryParse(columns[0], out IPAddress address))
                    continue;
                int flags = int.Parse(columns[2].Substring(2), NumberStyles.HexNumber);
                byte[] mac = columns[3].Split(':').Select(b => byte.Parse(b, NumberStyles.HexNumber)).ToArray();
                var row = new MIB_IPNETROW
                {
                    dwIndex = indexes.TryGetValue(columns[5], out uint index) ? index : 0,
                    dwPhysAddrLen = (uint)mac.Length,
                    bPhysAddr = new byte[8],
                    dwAddr = new IN_ADDR(address.GetAddressBytes()),
                    dwType = (flags & AtfPermanent) != 0 ? MIB_IPNET_TYPE.MIB_IPNET_TYPE_STATIC
                           : (flags & AtfComplete) != 0 ? MIB_IPNET_TYPE.MIB_IPNET_TYPE_DYNAMIC
                           : MIB_IPNET_TYPE.MIB_IPNET_TYPE_INVALID,
                };
                Array.Copy(mac, row.bPhysAddr, Math.Min(mac.Length, 8));
                rows.Add(row);
            }
            return rows;
        }

        /// <summary>Interface name to the index that NetworkInterface's IPv4 properties give (the index the callers pass).</summary>
        private static Dictionary<string, uint> InterfaceIndexes()
        {
            var indexes = new Dictionary<string, uint>();
            foreach (var adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                try
                {
                    indexes[adapter.Name] = (uint)adapter.GetIPProperties().GetIPv4Properties().Index;
                }
                catch (NetworkInformationException)
                {
                    // No IPv4 on this interface: it has no ARP entries either.
                }
            }
            return indexes;
        }

        private static string InterfaceName(uint index) =>
            InterfaceIndexes().Where(pair => pair.Value == index).Select(pair => pair.Key).FirstOrDefault();

        private static Win32Error ChangeNeighbour(string verb, MIB_IPNETROW row)
        {
            string device = InterfaceName(row.dwIndex);
            if (device == null)
                return Win32Error.ERROR_NOT_FOUND;
            string mac = string.Join(":", row.bPhysAddr.Take((int)row.dwPhysAddrLen).Select(b => b.ToString("x2")));
            string state = row.dwType == MIB_IPNET_TYPE.MIB_IPNET_TYPE_STATIC ? "permanent" : "reachable";
            return RunIpInOwnNamespace("neigh", verb, row.dwAddr.ToString(), "lladdr", mac, "dev", device, "nud", state);
        }

        /// <summary>
        /// Runs a changing `ip` command only when this process lives in a named network namespace
        /// (one made with `ip netns add`): the machine's own addresses and ARP entries are never touched.
        /// </summary>
        private static Win32Error RunIpInOwnNamespace(params string[] arguments)
        {
            var identify = RunIp("netns", "identify");
            if (identify.ExitCode != 0 || identify.Output.Trim().Length == 0)
                return Win32Error.ERROR_ACCESS_DENIED;

            var result = RunIp(arguments);
            if (result.ExitCode == 0)
                return Win32Error.ERROR_SUCCESS;
            if (result.Error.Contains("File exists") || result.Error.Contains("already assigned"))
                return Win32Error.ERROR_OBJECT_ALREADY_EXISTS;
            if (result.Error.Contains("No such") || result.Error.Contains("Cannot assign requested address"))
                return Win32Error.ERROR_NOT_FOUND;
            if (result.Error.Contains("Operation not permitted"))
                return Win32Error.ERROR_ACCESS_DENIED;
            if (result.Error.Contains("Invalid argument") || result.Error.Contains("Error:"))
                return Win32Error.ERROR_INVALID_PARAMETER;
            return Win32Error.ERROR_GEN_FAILURE;
        }

        private static (int ExitCode, string Output, string Error) RunIp(params string[] arguments)
        {
            var startInfo = new ProcessStartInfo("ip", string.Join(" ", arguments))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                CreateNoWindow = true,
            };
            try
            {
                using (var process = Process.Start(startInfo))
                {
                    var error = process.StandardError.ReadToEndAsync();
                    string output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    return (process.ExitCode, output, error.Result);
                }
            }
            catch (System.ComponentModel.Win32Exception e)
            {
                return (-1, "", e.Message);
            }
        }
    }
}
