// Stand-in for Lextm.SharpSnmpLib's data types (not served by NuGet here): the SNMP values (RFC 1905 / SMIv2)
// the project reads, with their BER tags as SnmpType values. Only the members the project calls are public.
using System;
using System.Linq;
using System.Net;
using System.Text;

namespace Lextm.SharpSnmpLib
{
    public enum SnmpType
    {
        Integer32 = 0x02, OctetString = 0x04, Null = 0x05, ObjectIdentifier = 0x06,
        IPAddress = 0x40, Counter32 = 0x41, Gauge32 = 0x42, TimeTicks = 0x43, Opaque = 0x44, Counter64 = 0x46,
        NoSuchObject = 0x80, NoSuchInstance = 0x81, EndOfMibView = 0x82
    }

    /// <summary>
    /// The library's VersionCode also has V1 (0); this stub has no v1.
    /// </summary>
    public enum VersionCode { V2 = 1, V3 = 3 }

    public interface ISnmpData
    {
        SnmpType TypeCode { get; }
    }

    public sealed class ObjectIdentifier : ISnmpData
    {
        private readonly uint[] _ids;
        /// <summary>
        /// No arc check here; the library rejects identifiers of fewer than two arcs.
        /// </summary>
        public ObjectIdentifier(uint[] ids) { _ids = (uint[])ids.Clone(); }
        public ObjectIdentifier(string dotted) : this(dotted.Trim('.').Split('.').Select(uint.Parse).ToArray()) { }
        public SnmpType TypeCode => SnmpType.ObjectIdentifier;
        public uint[] ToNumerical() => (uint[])_ids.Clone();
        public override string ToString() => string.Join(".", _ids);
        internal uint[] Ids => _ids;
        internal bool StartsWith(ObjectIdentifier root) => _ids.Length > root._ids.Length && _ids.Take(root._ids.Length).SequenceEqual(root._ids);
    }

    public sealed class OctetString : ISnmpData
    {
        private readonly byte[] _raw;
        public OctetString(string text) { _raw = Encoding.UTF8.GetBytes(text ?? ""); }
        internal OctetString(byte[] raw) { _raw = raw; }
        public SnmpType TypeCode => SnmpType.OctetString;
        public Encoding Encoding => Encoding.UTF8;
        public byte[] GetRaw() => (byte[])_raw.Clone();
        public override string ToString() => Encoding.GetString(_raw);
        internal byte[] Raw => _raw;
    }

    public sealed class Integer32 : ISnmpData
    {
        private readonly int _value;
        internal Integer32(int value) { _value = value; }
        public SnmpType TypeCode => SnmpType.Integer32;
        public int ToInt32() => _value;
        public override string ToString() => _value.ToString();
    }

    /// <summary>Base of the unsigned 32-bit application types (Counter32, Gauge32, TimeTicks).</summary>
    public abstract class Unsigned32Data : ISnmpData
    {
        private readonly uint _value;
        internal Unsigned32Data(uint value) { _value = value; }
        public abstract SnmpType TypeCode { get; }
        public uint ToUInt32() => _value;
        public override string ToString() => _value.ToString();
    }

    public sealed class Counter32 : Unsigned32Data
    {
        internal Counter32(uint value) : base(value) { }
        public override SnmpType TypeCode => SnmpType.Counter32;
    }

    public sealed class Gauge32 : Unsigned32Data
    {
        internal Gauge32(uint value) : base(value) { }
        public override SnmpType TypeCode => SnmpType.Gauge32;
    }

    public sealed class TimeTicks : Unsigned32Data
    {
        internal TimeTicks(uint value) : base(value) { }
        public override SnmpType TypeCode => SnmpType.TimeTicks;
        /// <summary>Ticks are hundredths of a second.</summary>
        public TimeSpan ToTimeSpan() => TimeSpan.FromMilliseconds(ToUInt32() * 10.0);
    }

    /// <summary>Null, the three exception values, and the types the project only prints (IpAddress, Counter64, Opaque).</summary>
    internal sealed class OtherData : ISnmpData
    {
        /// <summary>
        /// Null, IpAddress, Counter64, Opaque and the exception values all arrive as this one
        /// internal class. The library gives each of them its own public class.
        /// </summary>
        internal readonly byte[] Content;
        internal OtherData(SnmpType type, byte[] content) { TypeCode = type; Content = content; }
        public SnmpType TypeCode { get; }
        public override string ToString()
        {
            switch (TypeCode)
            {
                case SnmpType.IPAddress: return new IPAddress(Content).ToString();
                case SnmpType.Counter64: return Content.Aggregate(0UL, (v, b) => (v << 8) | b).ToString();
                case SnmpType.Opaque: return BitConverter.ToString(Content);
                default: return TypeCode.ToString();
            }
        }
    }

    public sealed class Variable
    {
        public Variable(ObjectIdentifier id) : this(id, new OtherData(SnmpType.Null, new byte[0])) { }
        internal Variable(ObjectIdentifier id, ISnmpData data) { Id = id; Data = data; }
        public ObjectIdentifier Id { get; }
        public ISnmpData Data { get; }
        public override string ToString() => Id + " = " + Data;
    }
}
