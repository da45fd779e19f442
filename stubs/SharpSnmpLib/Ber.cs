// Stand-in for Lextm.SharpSnmpLib's encoding layer (not served by NuGet here): the BER subset of X.690 that
// SNMP messages use (definite lengths, INTEGER, OCTET STRING, NULL, OBJECT IDENTIFIER, SEQUENCE, SNMP
// application types and PDUs of RFC 1157/1905). Internal: the project never touches it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Lextm.SharpSnmpLib
{
    internal static class Ber
    {
        internal const byte Sequence = 0x30;

        internal static byte[] Tlv(byte tag, params byte[][] parts)
        {
            var content = parts.SelectMany(p => p).ToArray();
            var output = new MemoryStream();
            output.WriteByte(tag);
            if (content.Length < 0x80)
            {
                output.WriteByte((byte)content.Length);
            }
            else
            {
                var length = UnsignedContent((uint)content.Length).SkipWhile(b => b == 0).ToArray();
                output.WriteByte((byte)(0x80 | length.Length));
                output.Write(length, 0, length.Length);
            }
            output.Write(content, 0, content.Length);
            return output.ToArray();
        }

        internal static byte[] Integer(long value) => Tlv(0x02, SignedContent(value));

        internal static byte[] Octets(byte[] value) => Tlv(0x04, value);

        internal static byte[] Encode(ISnmpData data)
        {
            switch (data)
            {
                case Integer32 integer: return Integer(integer.ToInt32());
                case OctetString octets: return Octets(octets.Raw);
                case ObjectIdentifier oid: return Oid(oid.Ids);
                case Unsigned32Data unsigned: return Tlv((byte)unsigned.TypeCode, UnsignedContent(unsigned.ToUInt32()));
                case OtherData other: return Tlv((byte)other.TypeCode, other.Content);
                default: throw new ArgumentException("Cannot encode " + data.GetType().Name);
            }
        }

        internal static ISnmpData Decode(byte tag, byte[] content)
        {
            switch ((SnmpType)tag)
            {
                case SnmpType.Integer32: return new Integer32((int)SignedValue(content));
                case SnmpType.OctetString: return new OctetString(content);
                case SnmpType.ObjectIdentifier: return new ObjectIdentifier(OidValue(content));
                case SnmpType.Counter32: return new Counter32(UnsignedValue(content));
                case SnmpType.Gauge32: return new Gauge32(UnsignedValue(content));
                case SnmpType.TimeTicks: return new TimeTicks(UnsignedValue(content));
                default: return new OtherData((SnmpType)tag, content);
            }
        }

        internal static byte[] Oid(uint[] ids)
        {
            var content = new List<byte>();
            var arcs = new[] { ids[0] * 40 + (ids.Length > 1 ? ids[1] : 0) }.Concat(ids.Skip(2));
            foreach (var arc in arcs)
            {
                var group = new List<byte> { (byte)(arc & 0x7f) };
                for (var rest = arc >> 7; rest > 0; rest >>= 7)
                {
                    group.Insert(0, (byte)(0x80 | (rest & 0x7f)));
                }
                content.AddRange(group);
            }
            return Tlv((byte)SnmpType.ObjectIdentifier, content.ToArray());
        }

        private static uint[] OidValue(byte[] content)
        {
            var arcs = new List<uint>();
            uint arc = 0;
            foreach (var b in content)
            {
                arc = (arc << 7) | (uint)(b & 0x7f);
                if ((b & 0x80) != 0) continue;
                if (arcs.Count == 0)
                {
                    // The first sub-identifier packs the first two arcs as X*40+Y (X is at most 2).
                    var first = Math.Min(arc / 40, 2);
                    arcs.Add(first);
                    arcs.Add(arc - first * 40);
                }
                else
                {
                    arcs.Add(arc);
                }
                arc = 0;
            }
            return arcs.ToArray();
        }

        private static byte[] SignedContent(long value)
        {
            var bytes = new List<byte>();
            do
            {
                bytes.Insert(0, (byte)value);
                value >>= 8;
            }
            while (!(value == 0 && bytes[0] < 0x80) && !(value == -1 && bytes[0] >= 0x80));
            return bytes.ToArray();
        }

        private static byte[] UnsignedContent(uint value)
        {
            var bytes = new List<byte>();
            ulong rest = value;
            do
            {
                bytes.Insert(0, (byte)rest);
                rest >>= 8;
            }
            while (rest != 0 || bytes[0] >= 0x80);
            return bytes.ToArray();
        }

        internal static long SignedValue(byte[] content) =>
            content.Length == 0 ? 0 : content.Skip(1).Aggregate((long)(sbyte)content[0], (v, b) => (v << 8) | b);

        private static uint UnsignedValue(byte[] content) => (uint)content.Aggregate(0UL, (v, b) => (v << 8) | b);
    }

    /// <summary>Reads the TLVs of one constructed value in turn.</summary>
    internal sealed class BerReader
    {
        private readonly byte[] _buffer;
        private readonly int _end;
        private int _position;

        internal BerReader(byte[] buffer, int start, int end)
        {
            _buffer = buffer;
            _position = start;
            _end = end;
        }

        internal bool HasMore => _position < _end;

        internal byte Next(out int start, out int length)
        {
            if (_position + 2 > _end) throw new FormatException("Truncated BER value");
            var tag = _buffer[_position++];
            length = _buffer[_position++];
            if (length > 0x80)
            {
                var count = length & 0x7f;
                length = 0;
                while (count-- > 0) length = (length << 8) | _buffer[_position++];
            }
            start = _position;
            _position += length;
            if (_position > _end) throw new FormatException("BER length exceeds its container");
            return tag;
        }

        internal BerReader Constructed(out byte tag)
        {
            tag = Next(out var start, out var length);
            return new BerReader(_buffer, start, start + length);
        }

        internal BerReader Constructed() => Constructed(out _);

        internal byte[] Content(out byte tag, out int start)
        {
            tag = Next(out start, out var length);
            var content = new byte[length];
            Array.Copy(_buffer, start, content, 0, length);
            return content;
        }

        internal byte[] Octets() => Content(out _, out _);

        internal long Integer() => Ber.SignedValue(Octets());

        internal ISnmpData Data()
        {
            var content = Content(out var tag, out _);
            return Ber.Decode(tag, content);
        }
    }
}
