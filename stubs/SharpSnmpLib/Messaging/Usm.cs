// Stand-in for Lextm.SharpSnmpLib's SNMPv3 parts (not served by NuGet here): the v3 message format of RFC 3412
// and the user-based security model of RFC 3414 (engine discovery, key localisation, HMAC-MD5-96 and
// HMAC-SHA-96, DES-CBC privacy) with AES-128-CFB privacy of RFC 3826. Crypto comes from the BCL.
// hashMethod: "MD5" or "SHA" ("SHA1"); privacyMethod: "DES" or "AES" ("AES128"); empty or "None" for neither.
using System;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Threading;

namespace Lextm.SharpSnmpLib.Messaging
{
    internal sealed class UsmSession : Session
    {
        private const byte AuthFlag = 0x01, PrivFlag = 0x02, ReportableFlag = 0x04;
        private static readonly ObjectIdentifier UsmStats = new ObjectIdentifier("1.3.6.1.6.3.15.1.1");
        private static readonly string[] UsmStatsNames = { "", "UnsupportedSecLevels", "NotInTimeWindows", "UnknownUserNames", "UnknownEngineIDs", "WrongDigests", "DecryptionErrors" };
        private static int _lastMessageId = new Random().Next();
        private static long _salt = new Random().Next();

        private readonly byte[] _user;
        private readonly byte[] _authenticationPassword;
        private readonly byte[] _privacyPassword;
        private readonly string _hash;
        private readonly string _privacy;
        private byte[] _engineId;
        private int _engineBoots;
        private int _engineTime;
        private DateTime _engineTimeAt;
        private byte[] _authenticationKey;
        private byte[] _privacyKey;

        internal UsmSession(IPEndPoint endpoint, OctetString user, OctetString authenticationPassword, OctetString privacyPassword, string hashMethod, string privacyMethod, int timeout)
            : base(VersionCode.V3, endpoint, timeout)
        {
            _user = user.Raw;
            _authenticationPassword = authenticationPassword?.Raw;
            _privacyPassword = privacyPassword?.Raw;
            // Only MD5 and SHA-1 digests and DES and AES-128 privacy are accepted, and any other
            // name throws. The library also offers SHA-2 digests and 3DES, AES-192 and AES-256
            // privacy.
            _hash = Pick(hashMethod, "hash", "MD5", "MD5", "SHA", "SHA", "SHA1", "SHA");
            _privacy = Pick(privacyMethod, "privacy", "DES", "DES", "AES", "AES", "AES128", "AES");
            if (_privacy != null && _hash == null) throw new ArgumentException("SNMPv3 privacy needs an authentication hash");
        }

        /// <summary>Maps a method name (any case) through name/value pairs; empty or "None" gives null.</summary>
        private static string Pick(string method, string what, params string[] pairs)
        {
            var name = (method ?? "").Trim().ToUpperInvariant();
            if (name.Length == 0 || name == "NONE") return null;
            for (var i = 0; i < pairs.Length; i += 2)
            {
                if (pairs[i] == name) return pairs[i + 1];
            }
            throw new ArgumentException(string.Format("Unsupported SNMPv3 {0} method '{1}'", what, method));
        }

        internal override Pdu Send(Pdu request)
        {
            if (_engineId == null) Discover();
            for (var attempt = 0; ; attempt++)
            {
                var reply = Exchange(request, false);
                if (reply.Type != Pdu.Report) return reply;
                var name = ReportName(reply);
                // A time-window report carries the agent's boots and time, already taken in: resend once.
                if (name == "usmStatsNotInTimeWindows" && attempt == 0) continue;
                throw new ErrorException(string.Format("Agent {0} refused the request: {1}", Endpoint, name));
            }
        }

        /// <summary>RFC 3414 section 4: a reportable request with an empty engine ID draws a report carrying the agent's engine ID, boots and time.</summary>
        private void Discover()
        {
            _engineId = new byte[0];
            _engineTimeAt = DateTime.UtcNow;
            Exchange(new Pdu(Pdu.Get, 0, 0, new Variable[0]), true);
            if (_engineId.Length == 0) throw new ErrorException("Agent " + Endpoint + " gave no engine ID");
            if (_hash != null) _authenticationKey = LocalizedKey(_authenticationPassword);
            if (_privacy != null) _privacyKey = LocalizedKey(_privacyPassword);
        }

        private static string ReportName(Pdu report)
        {
            var id = report.Variables.FirstOrDefault()?.Id;
            if (id == null) return "empty report";
            var number = id.StartsWith(UsmStats) ? (int)id.Ids[UsmStats.Ids.Length] : 0;
            return number > 0 && number < UsmStatsNames.Length ? "usmStats" + UsmStatsNames[number] : id.ToString();
        }

        private Pdu Exchange(Pdu pdu, bool discovery)
        {
            var messageId = Interlocked.Increment(ref _lastMessageId) & 0x7fffffff;
            var authenticated = !discovery && _hash != null;
            var encrypted = authenticated && _privacy != null;
            var flags = (byte)(ReportableFlag | (authenticated ? AuthFlag : 0) | (encrypted ? PrivFlag : 0));
            var boots = _engineBoots;
            var time = _engineTime + (int)(DateTime.UtcNow - _engineTimeAt).TotalSeconds;

            var scopedPdu = Ber.Tlv(Ber.Sequence, Ber.Octets(_engineId), Ber.Octets(new byte[0]), pdu.Encode());
            var privacyParameters = new byte[0];
            var data = encrypted ? Ber.Octets(Encrypt(scopedPdu, boots, time, out privacyParameters)) : scopedPdu;
            var securityParameters = Ber.Tlv(Ber.Sequence, Ber.Octets(_engineId), Ber.Integer(boots), Ber.Integer(time),
                Ber.Octets(discovery ? new byte[0] : _user), Ber.Octets(new byte[authenticated ? 12 : 0]), Ber.Octets(privacyParameters));
            var message = Ber.Tlv(Ber.Sequence, Ber.Integer(3),
                Ber.Tlv(Ber.Sequence, Ber.Integer(messageId), Ber.Integer(65507), Ber.Octets(new[] { flags }), Ber.Integer(3)),
                Ber.Octets(securityParameters), data);
            if (authenticated)
            {
                Array.Copy(Digest(message), 0, message, Message.Parse(message).AuthenticationOffset, 12);
            }

            return Exchange(message, bytes =>
            {
                var reply = Message.Parse(bytes);
                if (reply.MessageId != messageId) return null;
                if ((reply.Flags & AuthFlag) != 0)
                {
                    var unsigned = (byte[])bytes.Clone();
                    Array.Clear(unsigned, reply.AuthenticationOffset, 12);
                    if (_authenticationKey == null || !Digest(unsigned).Take(12).SequenceEqual(reply.AuthenticationParameters))
                    {
                        throw new ErrorException("Reply from " + Endpoint + " failed authentication");
                    }
                }
                if (discovery || (reply.Flags & AuthFlag) != 0)
                {
                    if (discovery) _engineId = reply.EngineId;
                    _engineBoots = reply.Boots;
                    _engineTime = reply.Time;
                    _engineTimeAt = DateTime.UtcNow;
                }
                var scoped = reply.ScopedPdu;
                if (scoped == null)
                {
                    var plain = Decrypt(reply.EncryptedPdu, reply.PrivacyParameters, reply.Boots, reply.Time);
                    scoped = new BerReader(plain, 0, plain.Length).Constructed();
                }
                scoped.Octets();
                scoped.Octets();
                return Pdu.Decode(scoped);
            });
        }

        private HashAlgorithm NewHash() => _hash == "MD5" ? (HashAlgorithm)MD5.Create() : SHA1.Create();

        private byte[] Digest(byte[] message)
        {
            using (var hmac = _hash == "MD5" ? (HMAC)new HMACMD5(_authenticationKey) : new HMACSHA1(_authenticationKey))
            {
                return hmac.ComputeHash(message);
            }
        }

        /// <summary>RFC 3414 A.2: hash one megabyte of the repeated password, then localise it as H(Ku | engineID | Ku).</summary>
        private byte[] LocalizedKey(byte[] password)
        {
            if (password == null || password.Length == 0) throw new ArgumentException("SNMPv3 password is empty");
            var stretched = new byte[1048576];
            for (var i = 0; i < stretched.Length; i++) stretched[i] = password[i % password.Length];
            using (var hash = NewHash())
            {
                var key = hash.ComputeHash(stretched);
                return hash.ComputeHash(key.Concat(_engineId).Concat(key).ToArray());
            }
        }

        private byte[] Encrypt(byte[] plain, int boots, int time, out byte[] salt)
        {
            var counter = Interlocked.Increment(ref _salt);
            if (_privacy == "DES")
            {
                // RFC 3414 8.1.1.1: salt = boots | counter, IV = pre-IV (key bytes 8..15) XOR salt, zero-padded to 8 bytes.
                salt = BigEndian(boots).Concat(BigEndian((int)counter)).ToArray();
                var padded = new byte[(plain.Length + 7) / 8 * 8];
                Array.Copy(plain, padded, plain.Length);
                return DesCbc(padded, salt, true);
            }
            // RFC 3826 3.1.2.1: 64-bit salt; IV = boots | time | salt.
            salt = BigEndian((int)(counter >> 32)).Concat(BigEndian((int)counter)).ToArray();
            return AesCfb(plain, BigEndian(boots).Concat(BigEndian(time)).Concat(salt).ToArray(), true);
        }

        private byte[] Decrypt(byte[] cipher, byte[] salt, int boots, int time)
        {
            if (salt.Length != 8) throw new FormatException("Privacy parameters must be 8 bytes");
            return _privacy == "DES"
                ? DesCbc(cipher, salt, false)
                : AesCfb(cipher, BigEndian(boots).Concat(BigEndian(time)).Concat(salt).ToArray(), false);
        }

        private byte[] DesCbc(byte[] data, byte[] salt, bool encrypt)
        {
            if (data.Length % 8 != 0) throw new FormatException("DES data is not a whole number of blocks");
            var iv = salt.Select((b, i) => (byte)(b ^ _privacyKey[8 + i])).ToArray();
            using (var des = DES.Create())
            {
                des.Mode = CipherMode.CBC;
                des.Padding = PaddingMode.None;
                var key = _privacyKey.Take(8).ToArray();
                using (var transform = encrypt ? des.CreateEncryptor(key, iv) : des.CreateDecryptor(key, iv))
                {
                    return transform.TransformFinalBlock(data, 0, data.Length);
                }
            }
        }

        /// <summary>128-bit cipher feedback built on the AES block function; no padding.</summary>
        private byte[] AesCfb(byte[] data, byte[] iv, bool encrypt)
        {
            using (var aes = Aes.Create())
            {
                aes.Mode = CipherMode.ECB;
                aes.Padding = PaddingMode.None;
                using (var block = aes.CreateEncryptor(_privacyKey.Take(16).ToArray(), new byte[16]))
                {
                    var output = new byte[data.Length];
                    var feedback = iv;
                    var keyStream = new byte[16];
                    for (var offset = 0; offset < data.Length; offset += 16)
                    {
                        block.TransformBlock(feedback, 0, 16, keyStream, 0);
                        var count = Math.Min(16, data.Length - offset);
                        for (var i = 0; i < count; i++) output[offset + i] = (byte)(data[offset + i] ^ keyStream[i]);
                        feedback = (encrypt ? output : data).Skip(offset).Take(16).ToArray();
                    }
                    return output;
                }
            }
        }

        private static byte[] BigEndian(int value) => new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };

        /// <summary>The fields of an SNMPv3 message this client reads.</summary>
        private sealed class Message
        {
            internal int MessageId;
            internal byte Flags;
            internal byte[] EngineId;
            internal int Boots;
            internal int Time;
            internal int AuthenticationOffset;
            internal byte[] AuthenticationParameters;
            internal byte[] PrivacyParameters;
            /// <summary>The scoped PDU's fields when sent in clear, else null and EncryptedPdu holds it.</summary>
            internal BerReader ScopedPdu;
            internal byte[] EncryptedPdu;

            internal static Message Parse(byte[] bytes)
            {
                var message = new BerReader(bytes, 0, bytes.Length).Constructed();
                if (message.Integer() != 3) throw new FormatException("Not an SNMPv3 message");
                var header = message.Constructed();
                var result = new Message { MessageId = (int)header.Integer() };
                header.Integer();
                result.Flags = header.Octets()[0];
                var security = message.Content(out _, out var securityStart);
                var usm = new BerReader(bytes, securityStart, securityStart + security.Length).Constructed();
                result.EngineId = usm.Octets();
                result.Boots = (int)usm.Integer();
                result.Time = (int)usm.Integer();
                usm.Octets();
                result.AuthenticationParameters = usm.Content(out _, out result.AuthenticationOffset);
                result.PrivacyParameters = usm.Octets();
                var data = message.Content(out var tag, out var dataStart);
                if (tag == Ber.Sequence)
                {
                    result.ScopedPdu = new BerReader(bytes, dataStart, dataStart + data.Length);
                }
                else
                {
                    result.EncryptedPdu = data;
                }
                return result;
            }
        }
    }
}
