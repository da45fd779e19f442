// Stand-in for Lextm.SharpSnmpLib.Messaging.Messenger (not served by NuGet here): the blocking Get and Walk
// calls Valrator.Libraries.Monitoring and Valrator.Libraries.Snmp make, over UDP. v2c messages carry a community (RFC 1901/1905); GetV3/WalkV3 (the
// names Valrator.Libraries.Snmp calls) go through the user-based security model in Usm.cs (RFC 3412/3414/3826).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Lextm.SharpSnmpLib.Messaging
{
    public enum WalkMode { Default, WithinSubtree }

    /// <summary>No matching reply arrived within the timeout.</summary>
    public sealed class TimeoutException : Exception
    {
        internal TimeoutException(string message) : base(message) { }
    }

    /// <summary>The agent answered with an error status, or (v3) with a USM report.</summary>
    public sealed class ErrorException : Exception
    {
        internal ErrorException(string message) : base(message) { }
    }

    public static class Messenger
    {
        private const int BulkRepetitions = 10;

        public static IList<Variable> Get(VersionCode version, IPEndPoint endpoint, OctetString community, IList<Variable> variables, int timeout)
            => Request(new CommunitySession(version, endpoint, community, timeout), Pdu.Get, variables);

        /// <summary>
        /// The library's Walk steps through the table with GetNext requests. This stub sends
        /// GetBulk requests of 10 repetitions instead, so an agent that cannot answer GetBulk fails
        /// here.
        /// </summary>
        public static int Walk(VersionCode version, IPEndPoint endpoint, OctetString community, ObjectIdentifier table, IList<Variable> list, int timeout, WalkMode mode)
            => Walk(new CommunitySession(version, endpoint, community, timeout), table, list, mode);

        public static IList<Variable> GetV3(IPEndPoint endpoint, OctetString userName, OctetString authenticationPassword, OctetString privacyPassword,
            string hashMethod, string privacyMethod, IList<Variable> variables, int timeout)
            => Request(new UsmSession(endpoint, userName, authenticationPassword, privacyPassword, hashMethod, privacyMethod, timeout), Pdu.Get, variables);

        public static int WalkV3(IPEndPoint endpoint, OctetString userName, OctetString authenticationPassword, OctetString privacyPassword,
            string hashMethod, string privacyMethod, ObjectIdentifier table, IList<Variable> list, int timeout, WalkMode mode)
            => Walk(new UsmSession(endpoint, userName, authenticationPassword, privacyPassword, hashMethod, privacyMethod, timeout), table, list, mode);

        private static IList<Variable> Request(Session session, byte type, IList<Variable> variables, int nonRepeaters = 0, int maxRepetitions = 0)
        {
            var response = session.Send(new Pdu(type, nonRepeaters, maxRepetitions, variables));
            if (response.ErrorStatus != 0)
            {
                throw new ErrorException(string.Format("Agent {0} answered error status {1} at index {2}", session.Endpoint, response.ErrorStatus, response.ErrorIndex));
            }
            return response.Variables;
        }

        /// <summary>
        /// GetBulk (v2c, v3) from the table OID until the end of the MIB view or, in WithinSubtree
        /// mode, the first OID outside the table. Returns the number of variables added.
        /// </summary>
        private static int Walk(Session session, ObjectIdentifier table, IList<Variable> list, WalkMode mode)
        {
            var count = 0;
            var next = table;
            while (true)
            {
                var reply = Request(session, Pdu.GetBulk, new[] { new Variable(next) }, 0, BulkRepetitions);
                if (reply.Count == 0) return count;
                foreach (var variable in reply)
                {
                    if (variable.Data.TypeCode == SnmpType.EndOfMibView || (mode == WalkMode.WithinSubtree && !variable.Id.StartsWith(table)))
                    {
                        return count;
                    }
                    list.Add(variable);
                    count++;
                    next = variable.Id;
                }
            }
        }
    }

    internal sealed class Pdu
    {
        internal const byte Get = 0xA0, Response = 0xA2, GetBulk = 0xA5, Report = 0xA8;
        private static int _lastRequestId = new Random().Next();

        internal Pdu(byte type, int errorStatus, int errorIndex, IList<Variable> variables, int requestId = -1)
        {
            Type = type;
            RequestId = requestId >= 0 ? requestId : Interlocked.Increment(ref _lastRequestId) & 0x7fffffff;
            ErrorStatus = errorStatus;
            ErrorIndex = errorIndex;
            Variables = variables;
        }

        internal byte Type { get; }
        internal int RequestId { get; }
        /// <summary>For GetBulk: non-repeaters.</summary>
        internal int ErrorStatus { get; }
        /// <summary>For GetBulk: max-repetitions.</summary>
        internal int ErrorIndex { get; }
        internal IList<Variable> Variables { get; }

        internal byte[] Encode() => Ber.Tlv(Type, Ber.Integer(RequestId), Ber.Integer(ErrorStatus), Ber.Integer(ErrorIndex),
            Ber.Tlv(Ber.Sequence, Variables.Select(v => Ber.Tlv(Ber.Sequence, Ber.Oid(v.Id.Ids), Ber.Encode(v.Data))).ToArray()));

        internal static Pdu Decode(BerReader reader)
        {
            var pdu = reader.Constructed(out var type);
            var requestId = (int)pdu.Integer();
            var errorStatus = (int)pdu.Integer();
            var errorIndex = (int)pdu.Integer();
            var variables = new List<Variable>();
            var list = pdu.Constructed();
            while (list.HasMore)
            {
                var binding = list.Constructed();
                var id = (ObjectIdentifier)binding.Data();
                variables.Add(new Variable(id, binding.Data()));
            }
            return new Pdu(type, errorStatus, errorIndex, variables, requestId);
        }
    }

    /// <summary>One request/response exchange with an agent over UDP.</summary>
    internal abstract class Session
    {
        protected Session(VersionCode version, IPEndPoint endpoint, int timeout)
        {
            Version = version;
            Endpoint = endpoint;
            Timeout = timeout;
        }

        internal VersionCode Version { get; }
        internal IPEndPoint Endpoint { get; }
        protected int Timeout { get; }

        internal abstract Pdu Send(Pdu request);

        /// <summary>Sends the message and returns the first reply that <paramref name="decode"/> accepts (non-null).</summary>
        protected T Exchange<T>(byte[] message, Func<byte[], T> decode) where T : class
        {
            using (var socket = new Socket(Endpoint.AddressFamily, SocketType.Dgram, ProtocolType.Udp))
            {
                socket.SendTo(message, Endpoint);
                var deadline = DateTime.UtcNow.AddMilliseconds(Timeout);
                var buffer = new byte[65535];
                while (true)
                {
                    var remaining = (int)(deadline - DateTime.UtcNow).TotalMilliseconds;
                    if (remaining <= 0 || !socket.Poll(remaining * 1000, SelectMode.SelectRead))
                    {
                        throw new TimeoutException(string.Format("No reply from {0} within {1} ms", Endpoint, Timeout));
                    }
                    EndPoint from = new IPEndPoint(Endpoint.AddressFamily == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Any : IPAddress.Any, 0);
                    var length = socket.ReceiveFrom(buffer, ref from);
                    T reply = null;
                    try
                    {
                        reply = decode(buffer.Take(length).ToArray());
                    }
                    catch (Exception ex) when (ex is FormatException || ex is IndexOutOfRangeException || ex is InvalidCastException)
                    {
                        // Not an SNMP message of ours: keep waiting.
                    }
                    if (reply != null) return reply;
                }
            }
        }
    }

    internal sealed class CommunitySession : Session
    {
        private readonly OctetString _community;

        internal CommunitySession(VersionCode version, IPEndPoint endpoint, OctetString community, int timeout) : base(version, endpoint, timeout)
        {
            if (version == VersionCode.V3) throw new ArgumentException("v3 needs GetV3/WalkV3", nameof(version));
            _community = community;
        }

        internal override Pdu Send(Pdu request)
        {
            var message = Ber.Tlv(Ber.Sequence, Ber.Integer((int)Version), Ber.Octets(_community.Raw), request.Encode());
            return Exchange(message, bytes =>
            {
                var reader = new BerReader(bytes, 0, bytes.Length).Constructed();
                if (reader.Integer() != (int)Version) return null;
                reader.Octets();
                var response = Pdu.Decode(reader);
                return response.Type == Pdu.Response && response.RequestId == request.RequestId ? response : null;
            });
        }
    }
}
