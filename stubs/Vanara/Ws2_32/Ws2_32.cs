// Stand-in for Vanara.PInvoke.Ws2_32 (Winsock structures of the Vanara interop library). No registry
// here serves that package, so this holds only what the project uses: IN_ADDR (an IPv4 address in
// network byte order, built from its four bytes and converted to and from the uint the code stores
// in ARP rows) and SOCKADDR_IN (address + port), which IpHlpApi's MIB_UNICASTIPADDRESS_ROW carries.
using System;
using System.Net;
using System.Runtime.InteropServices;

namespace Vanara.PInvoke
{
    public static class Ws2_32
    {
        /// <summary>An IPv4 address, four bytes in network order (the same uint as IPAddress.Address).</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct IN_ADDR
        {
            private uint address;

            public IN_ADDR(byte[] bytes)
            {
                if (bytes == null || bytes.Length != 4)
                    throw new ArgumentException("An IPv4 address has four bytes.", nameof(bytes));
                address = BitConverter.ToUInt32(bytes, 0);
            }

            public static implicit operator uint(IN_ADDR value) => value.address;

            public static implicit operator IN_ADDR(uint value) => new IN_ADDR { address = value };

            public override string ToString() => new IPAddress(address).ToString();
        }

        /// <summary>An IPv4 socket address.</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SOCKADDR_IN
        {
            public IN_ADDR sin_addr;
            public ushort sin_port;

            public SOCKADDR_IN(IN_ADDR address, ushort port)
            {
                sin_addr = address;
                sin_port = port;
            }
        }
    }
}
