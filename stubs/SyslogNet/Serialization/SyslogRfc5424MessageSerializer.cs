// Stand-in for SyslogNet.Client's RFC 5424 serializer (see ../SyslogMessage.cs): writes
// "<PRI>1 TIMESTAMP HOSTNAME APP-NAME PROCID MSGID STRUCTURED-DATA [BOM MSG]" as RFC 5424 section 6 lays it out.
using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace SyslogNet.Client.Serialization
{
    public class SyslogRfc5424MessageSerializer
    {
        private const string NilValue = "-";
        private static readonly byte[] Utf8ByteOrderMark = { 0xEF, 0xBB, 0xBF };

        internal byte[] Serialize(SyslogMessage message)
        {
            int priority = (int)message.Facility * 8 + (int)message.Severity;
            string timestamp = message.DateTimeOffset.HasValue
                ? message.DateTimeOffset.Value.ToString("yyyy-MM-dd'T'HH:mm:ss.ffffffzzz", CultureInfo.InvariantCulture)
                : NilValue;
            string header = string.Join(" ",
                "<" + priority + ">1",
                timestamp,
                HeaderField(message.HostName, 255),
                HeaderField(message.AppName, 48),
                HeaderField(message.ProcId, 128),
                HeaderField(message.MsgId, 32),
                NilValue);

            var bytes = Encoding.ASCII.GetBytes(header).ToList();
            if (message.Message != null)
            {
                bytes.Add((byte)' ');
                bytes.AddRange(Utf8ByteOrderMark);
                bytes.AddRange(new UTF8Encoding(false).GetBytes(message.Message));
            }
            return bytes.ToArray();
        }

        /// <summary>A header field is printable US-ASCII without spaces (33..126), cut to its RFC length; empty is NILVALUE.</summary>
        private static string HeaderField(string value, int maxLength)
        {
            string printable = new string((value ?? "").Where(c => c >= 33 && c <= 126).Take(maxLength).ToArray());
            return printable.Length == 0 ? NilValue : printable;
        }
    }
}
