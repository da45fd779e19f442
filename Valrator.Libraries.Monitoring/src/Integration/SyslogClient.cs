using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.Model;
using System;
using System.Collections.Generic;
using SyslogNet.Client;
using SyslogNet.Client.Serialization;
using SyslogNet.Client.Transport;

namespace Valrator.Libraries.Monitoring.Integration
{
    /// <summary>
    /// Forwards Valrator alerts to a syslog server as RFC 5424 messages, over UDP or over TLS.
    /// </summary>
    public class SyslogClient : IDisposable
    {
        #region Declarations

        private static readonly Logger log = Logger.GetCurrentClassLogger();

        /// <summary>
        /// The logger object, used to record Syslog transmissions (read back by the Syslog logs
        /// endpoint).
        /// </summary>
        private static readonly Logger syslogLog = Logger.GetLogger("Syslog");

        /// <summary>
        /// The syslog UDP port (RFC 5426) and the syslog over TLS port (RFC 5425), used when the
        /// server address names no port.
        /// </summary>
        private const int SYSLOG_PORT = 514;
        private const int SYSLOG_TLS_PORT = 6514;

        /// <summary>
        /// Connect and send timeout of the TLS transport, in milliseconds.
        /// </summary>
        private const int TLS_TIMEOUT = 10000;

        private static string status = null;

        /// <summary>
        /// Returns status of the Syslog client configuration. It is static, so it reflects the
        /// most recently initialized or used client.
        /// </summary>
        public static string Status => status;

        private SyslogConfiguration config;

        #endregion Declarations

        #region Constructors

        /// <summary>
        /// Creates a SyslogClient using the configuration stored in the application directory.
        /// </summary>
        public SyslogClient() : this(null)
        {
        }

        /// <summary>
        /// Creates a SyslogClient using the specified configuration, or the stored one when null,
        /// or a disabled default when nothing is stored.
        /// </summary>
        public SyslogClient(SyslogConfiguration configuration)
        {
            config = configuration ?? SyslogConfiguration.Load() ?? new SyslogConfiguration();
            if (!config.Enabled)
                return;
            if (string.IsNullOrEmpty(config.ServerUri))
            {
                status = "Unable to use the Syslog server: Server URI is required.";
                throw new ArgumentException("Server URI is required.", nameof(configuration));
            }
            status = "Enabled";
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }

        #endregion Constructors

        #region Alert Triggering

        /// <summary>
        /// Emits a syslog message for each alert in the list; a disabled client ignores the list.
        /// </summary>
        public void TriggerFromAlerts(IList<Alert> alerts)
        {
            if (!config.Enabled)
                return;
            foreach (Alert alert in alerts)
                TriggerFromAlert(alert);
        }

        /// <summary>
        /// Emits a syslog message "{AlertTypeName}: {Message}" with the alert's severity.
        /// </summary>
        public void TriggerFromAlert(Alert alert)
        {
            if (!config.Enabled)
                return;
            try
            {
                var message = CreateMessage(alert.Timestamp ?? DateTimeOffset.Now, GetSyslogSeverity(alert), $"{alert.AlertTypeName}: {alert.Message}");
                Send(config.ServerUri, config.UseTls, config.IgnoreCertErrors, message);
                syslogLog.Log(LogLevel.Debug, $"{alert.AlertTypeName},{alert.SourceKey},{alert.Message}");
                log.Log(LogLevel.Debug, $"Sent syslog alert ({config.ServerUri}): {message.Message}");
                status = "Enabled";
            }
            catch (Exception ex)
            {
                log.Log(LogLevel.Error, ex, "Unable to send the alert to the Syslog server.");
                status = $"Unable to send to the Syslog server: {ex.Message}";
                throw;
            }
        }

        #endregion Alert Triggering

        #region Utils

        /// <summary>
        /// Sends a test syslog message to the host ("name" or "name:port"), over TLS when asked.
        /// </summary>
        public static void SendTestSyslogMessage(string host, bool useTls, bool ignoreCertErrors)
        {
            var message = CreateMessage(DateTimeOffset.Now, Severity.Alert,
                $"Test syslog message sent from {Environment.MachineName} ({IPUtility.GetLocalIPAddress()}) at {DateTime.Now}");
            Send(host, useTls, ignoreCertErrors, message);
            log.Log(LogLevel.Debug, $"Sent test syslog message ({host}): {message.Message}");
        }

        /// <summary>
        /// Maps the alert type's severity onto the syslog scale by name. Serious, which syslog
        /// lacks, becomes Critical; an unknown alert type or value gives Warning.
        /// </summary>
        public static Severity GetSyslogSeverity(Alert alert)
        {
            switch (AlertType.GetAlertType(alert.AlertTypeId)?.Severity)
            {
                case Model.AlertSeverity.Emergency: return Severity.Emergency;
                case Model.AlertSeverity.Critical: return Severity.Critical;
                case Model.AlertSeverity.Serious: return Severity.Critical;
                case Model.AlertSeverity.Error: return Severity.Error;
                case Model.AlertSeverity.Warning: return Severity.Warning;
                case Model.AlertSeverity.Notice: return Severity.Notice;
                case Model.AlertSeverity.Informational: return Severity.Informational;
                default: return Severity.Warning;
            }
        }

        /// <summary>
        /// A message of this host and application, facility LogAlert, without structured data.
        /// </summary>
        private static SyslogMessage CreateMessage(DateTimeOffset timestamp, Severity severity, string text)
        {
            return new SyslogMessage(timestamp, Facility.LogAlert, severity, Environment.MachineName, "ValratorMonitor", null, null, text, new StructuredDataElement[] { });
        }

        /// <summary>
        /// Sends one message over a new transport: UDP, or TLS (checking the server certificate
        /// unless ignoreCertErrors is set).
        /// </summary>
        private static void Send(string server, bool useTls, bool ignoreCertErrors, SyslogMessage message)
        {
            var serverParts = server.Split(':');
            string host = serverParts[0];
            int port = serverParts.Length > 1 ? int.Parse(serverParts[1]) : (useTls ? SYSLOG_TLS_PORT : SYSLOG_PORT);
            var serializer = new SyslogRfc5424MessageSerializer();
            if (useTls)
            {
                using (var transport = new SyslogEncryptedTcpSender(host, port, TLS_TIMEOUT, ignoreCertErrors))
                    transport.Send(message, serializer);
            }
            else
            {
                using (var transport = new SyslogUdpSender(host, port))
                    transport.Send(message, serializer);
            }
        }

        #endregion
    }
}
