// Stand-in for SyslogNet.Client (a syslog client library): no registry here serves it. This file holds
// the message and its codes; Serialization/ writes it as RFC 5424 text, Transport/ sends it over UDP
// (RFC 5426), TCP (RFC 6587) or TLS (RFC 5425). Only what the project's syslog callers use is here.
using System;

namespace SyslogNet.Client
{
    /// <summary>Syslog facility (RFC 5424 section 6.2.1); only the one the callers send.</summary>
    public enum Facility
    {
        LogAlert = 14,
    }

    /// <summary>Syslog severity (RFC 5424 section 6.2.1), the scale the callers map alert severities onto.</summary>
    public enum Severity
    {
        Emergency = 0,
        Alert = 1,
        Critical = 2,
        Error = 3,
        Warning = 4,
        Notice = 5,
        Informational = 6,
        Debug = 7,
    }

    /// <summary>
    /// An RFC 5424 STRUCTURED-DATA element. The callers always pass an empty list, so nothing builds
    /// one and messages carry no structured data (NILVALUE).
    /// </summary>
    public class StructuredDataElement
    {
        private StructuredDataElement()
        {
        }
    }

    /// <summary>One syslog message: header fields and the free-form text.</summary>
    public class SyslogMessage
    {
        public SyslogMessage(DateTimeOffset? dateTimeOffset, Facility facility, Severity severity, string hostName,
            string appName, string procId, string msgId, string message, params StructuredDataElement[] structuredDataElements)
        {
            DateTimeOffset = dateTimeOffset;
            Facility = facility;
            Severity = severity;
            HostName = hostName;
            AppName = appName;
            ProcId = procId;
            MsgId = msgId;
            Message = message;
        }

        internal DateTimeOffset? DateTimeOffset { get; }
        internal Facility Facility { get; }
        internal Severity Severity { get; }
        internal string HostName { get; }
        internal string AppName { get; }
        internal string ProcId { get; }
        internal string MsgId { get; }

        public string Message { get; }
    }
}
