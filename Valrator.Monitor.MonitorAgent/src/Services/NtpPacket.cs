using System.Runtime.InteropServices;

namespace Valrator.Monitor.MonitorAgent.Services
{
    /// <summary>
    /// The 48-byte NTP header as it is on the wire (RFC 1305/5905): the multi-byte fields hold
    /// network byte order, and the timestamps are seconds since 1900 plus a 32-bit fraction.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct NtpPacket
    {
        /// <summary>Leap indicator (2 bits), version (3 bits) and mode (3 bits).</summary>
        public byte flags;
        public byte stratum;
        public byte poll;
        public byte precision;
        public uint root_delay;
        public uint root_dispersion;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] referenceID;
        public uint ref_ts_sec;
        public uint ref_ts_frac;
        public uint origin_ts_sec;
        public uint origin_ts_frac;
        public uint recv_ts_sec;
        public uint recv_ts_frac;
        public uint trans_ts_sec;
        public uint trans_ts_frac;
    }
}
