using Newtonsoft.Json.Linq;
using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace Valrator.Libraries.Monitoring.Integration
{
    /// <summary>
    /// Manages import and export of Syslog triggered Alert definitions and triggers their
    /// execution either singly or in batch.
    /// </summary>
    public class SolarWindsClient : IDisposable
    {
        #region Declarations

        /// <summary>
        /// The logger object, used to record all events.
        /// </summary>
        private static readonly Logger log = Logger.GetCurrentClassLogger();

        /// <summary>
        /// The logger object, used to record Syslog transmissions for QA purposes.
        /// </summary>
        private static readonly Logger swLog = Logger.GetLogger("SolarWinds");

        /// <summary>
        /// The syslog UDP port.
        /// </summary>
        private const int SYSLOG_PORT = 514;

        /// <summary>
        /// The alert definition XML template imported for each alert type.
        /// </summary>
        private const string ImportXml = @"<AlertDefinition xmlns:i=""http://www.w3.org/2001/XMLSchema-instance"" xmlns=""http://schemas.datacontract.org/2004/07/SolarWinds.Orion.Core.Alerting.Models"">
	<AlertID>0</AlertID>
	<AlertMessage>${N=Alerting;M=AlertName} was triggered on ${N=SwisEntity;M=DisplayName} (${N=SwisEntity;M=IP_Address}).</AlertMessage>
	<AlertRefID>00000000-0000-0000-0000-000000000000</AlertRefID>
	<Canned>false</Canned>
	<Category />
	<CreatedBy></CreatedBy>
	<CustomProperties xmlns:d2p1=""http://schemas.microsoft.com/2003/10/Serialization/Arrays"">
		<d2p1:KeyValueOfstringanyType>
			<d2p1:Key>ResponsibleTeam</d2p1:Key><d2p1:Value xmlns:d4p1=""http://schemas.datacontract.org/2004/07/System"" i:type=""d4p1:DBNull"" />
		</d2p1:KeyValueOfstringanyType>
	</CustomProperties>
	<Description>{description}</Description>
	<Enabled>true</Enabled>
	<ExecutionTimePeriods xmlns:d2p1=""http://schemas.solarwinds.com/2008/Core"" />
	<Frequency>PT1M</Frequency>
	<LastEdit>0001-01-01T00:00:00Z</LastEdit>
	<Name>{name}</Name>
	<NotificationEnabled>true</NotificationEnabled>
	<NotificationSettings xmlns:d2p1=""http://schemas.solarwinds.com/2008/Core"">
		<d2p1:Enabled>true</d2p1:Enabled>
		<d2p1:NetObjectType>Node</d2p1:NetObjectType>
		<d2p1:Severity>{severity}</d2p1:Severity>
		<d2p1:Subject>{name}</d2p1:Subject>
		<d2p1:_properties xmlns:d3p1=""http://schemas.microsoft.com/2003/10/Serialization/Arrays"">
			<d3p1:KeyValueOfstringAlertNotificationProperty9sQWCBBt>
				<d3p1:Key>IP Address</d3p1:Key><d3p1:Value><d2p1:Name>IP Address</d2p1:Name><d2p1:Value>${IP_Address}</d2p1:Value></d3p1:Value>
			</d3p1:KeyValueOfstringAlertNotificationProperty9sQWCBBt>
			<d3p1:KeyValueOfstringAlertNotificationProperty9sQWCBBt>
				<d3p1:Key>Object Sub Type</d3p1:Key><d3p1:Value><d2p1:Name>Object Sub Type</d2p1:Name><d2p1:Value>${ObjectSubType}</d2p1:Value></d3p1:Value></d3p1:KeyValueOfstringAlertNotificationProperty9sQWCBBt>
			<d3p1:KeyValueOfstringAlertNotificationProperty9sQWCBBt>
				<d3p1:Key>Status Description</d3p1:Key><d3p1:Value><d2p1:Name>Status Description</d2p1:Name><d2p1:Value>${StatusDescription}</d2p1:Value></d3p1:Value></d3p1:KeyValueOfstringAlertNotificationProperty9sQWCBBt>
			<d3p1:KeyValueOfstringAlertNotificationProperty9sQWCBBt>
				<d3p1:Key>Node Name</d3p1:Key><d3p1:Value><d2p1:Name>Node Name</d2p1:Name><d2p1:Value>${SysName}</d2p1:Value></d3p1:Value>
			</d3p1:KeyValueOfstringAlertNotificationProperty9sQWCBBt>
			<d3p1:KeyValueOfstringAlertNotificationProperty9sQWCBBt>
				<d3p1:Key>Vendor</d3p1:Key><d3p1:Value><d2p1:Name>Vendor</d2p1:Name><d2p1:Value>${Vendor}</d2p1:Value></d3p1:Value>
			</d3p1:KeyValueOfstringAlertNotificationProperty9sQWCBBt>
		</d2p1:_properties>
	</NotificationSettings>
	<ObjectType>Node</ObjectType>
	<Reset>
		<Conditions>
			<ConditionChainItem>
				<AndThenTimeInterval i:nil=""true"" />
				<ChainType>ResetInverseToTrigger</ChainType>
				<Condition xmlns:d5p1=""http://schemas.datacontract.org/2004/07/SolarWinds.Orion.Core.Models.Alerting"" i:nil=""true"" />
				<ConjunctionOperator>None</ConjunctionOperator>
				<IsInvertedMinCountThreshold>false</IsInvertedMinCountThreshold>
				<NetObjectsMinCountThreshold i:nil=""true"" />
				<ObjectType i:nil=""true"" />
				<SustainTime i:nil=""true"" />
				<Type i:nil=""true"" />
			</ConditionChainItem>
		</Conditions>
	</Reset>
	<ResetActions xmlns:d2p1=""http://schemas.solarwinds.com/2008/Orion"" />
	<Severity>{severity}</Severity>
	<Trigger>
		<Conditions>
			<ConditionChainItem>
				<AndThenTimeInterval i:nil=""true"" />
				<ChainType>Trigger</ChainType>
				<Condition xmlns:d5p1=""http://schemas.datacontract.org/2004/07/SolarWinds.Orion.Core.Models.Alerting"" xmlns:d5p2=""http://schemas.datacontract.org/2004/07/SolarWinds.Orion.Core.Alerting.Plugins.Conditions.Sql"" i:type=""d5p2:AlertConditionCustomSql"">
					<d5p2:Command>WHERE NodeID IN (SELECT NodeID
	FROM Syslog
	WHERE Acknowledged = 0
	AND SysLogFacility = 14
	AND Message LIKE '{pattern}'
	AND DateTime &gt; DateAdd(hour, -24, GetDate()))</d5p2:Command>
				</Condition>
				<ConjunctionOperator>None</ConjunctionOperator>
				<IsInvertedMinCountThreshold>false</IsInvertedMinCountThreshold>
				<NetObjectsMinCountThreshold i:nil=""true"" />
				<ObjectType>Node</ObjectType>
				<SustainTime i:nil=""true"" />
				<Type xmlns:d5p1=""http://schemas.datacontract.org/2004/07/SolarWinds.Orion.Core.Alerting.Plugins.Conditions.Sql"" i:type=""d5p1:ConditionTypeCustomSql"" />
			</ConditionChainItem>
		</Conditions>
	</Trigger>
	<TriggerActions xmlns:d2p1=""http://schemas.solarwinds.com/2008/Orion"" />
	<Uri />
</AlertDefinition>";

        /// <summary>
        /// The status of the last client initialization.
        /// </summary>
        private static string status = null;

        /// <summary>
        /// Returns status of the SolarWinds client configuration.
        /// </summary>
        public static string Status => status;

        /// <summary>
        /// The solarwinds server URI.
        /// </summary>
        private Uri serverUri;

        /// <summary>
        /// The credentials that will be used to authenticate API calls.
        /// </summary>
        private NetworkCredential credentials;

        /// <summary>
        /// The configuration being used by the client.
        /// </summary>
        private SolarWindsConfiguration config;

        /// <summary>
        /// The IP address of the local Valrator host.
        /// </summary>
        private IPAddress valratorIP;

        #endregion Declarations

        #region Constructors

        /// <summary>
        /// Creates a SolarWindsClient using the configuration stored in
        /// the application directory.
        /// </summary>
        public SolarWindsClient() : this((SolarWindsConfiguration)null)
        {
        }

        /// <summary>
        /// Creates a SolarWindsClient using the specified configuration.
        /// </summary>
        /// <param name="configuration">The configuration to use. If null,
        /// the stored configuration will be used instead.</param>
        public SolarWindsClient(SolarWindsConfiguration configuration)
        {
            // Order of fallback is explicit argument, then the stored file, then a default. A
            // default is disabled, so construction still succeeds when nothing is configured.
            SolarWindsConfiguration config = configuration ?? SolarWindsConfiguration.Load() ?? new SolarWindsConfiguration();
            Initialize(config);
            // Wait() blocks the constructor until missing alert definitions are created. Failures
            // surface as AggregateException, which Initialize unwraps only for the status text.
            InitializeConfiguration().Wait();
        }

        /// <summary>
        /// Creates a SolarWindsClient based on the specified settings.
        /// </summary>
        /// <param name="serverUri">The address of the server hosting
        /// the REST API, e.g. http://orion:17788/SolarWinds/InformationService/v3/Json</param>
        /// <param name="username">The user account to use for authentication.</param>
        /// <param name="password">The password to use for authentication.</param>
        /// <exception cref="ArgumentNullException">Any argument is null.
        /// </exception>
        public SolarWindsClient(Uri serverUri, string username, string password)
        {
            // Null password is rejected but an empty one is allowed, unlike username.
            if (serverUri == null)
                throw new ArgumentNullException("serverUri");
            if (username.IsNullOrEmpty())
                throw new ArgumentNullException("username");
            if (password == null)
                throw new ArgumentNullException("password");
            SolarWindsConfiguration config = new SolarWindsConfiguration()
            {
                Enabled = true,
                ServerUri = serverUri.ToString(),
                Username = username,
                Password = Convert.ToBase64String(Encoding.UTF8.GetBytes(password))
            };
            Initialize(config);
            InitializeConfiguration().Wait();
        }

        /// <summary>
        /// Initializes the client.
        /// </summary>
        /// <param name="config">The configuration to use.</param>
        private void Initialize(SolarWindsConfiguration config)
        {
            try
            {
                // config is assigned before the Enabled check, so a disabled client still has a
                // non-null config for the Enabled guards in the other methods.
                this.config = config ?? throw new ArgumentNullException("config");
                // A disabled client returns here without touching the static status.
                if (!config.Enabled)
                    return;
                if (config.ServerUri.IsNullOrEmpty())
                    throw new ArgumentException("Server URI is required.", "config");
                if (config.Username.IsNullOrEmpty())
                    throw new ArgumentException("Username is required.", "config");
                if (config.Password == null)
                    throw new ArgumentException("Password must not be null.", "config");

                serverUri = new Uri(config.ServerUri);
                // Decoding throws FormatException when the stored password is not valid Base64.
                // The catch below records that as the status and rethrows.
                credentials = new NetworkCredential(config.Username, Encoding.UTF8.GetString(Convert.FromBase64String(config.Password)));
                valratorIP = IPUtility.GetLocalIPAddress();

                // Queries the server once as a connectivity check. Only after it succeeds is the
                // status set to "Connected".
                GetAlertDefinitions().Wait();
                status = "Connected";
            }
            catch (Exception ex)
            {
                // Wait() wraps failures in AggregateException, so the inner exception's message
                // makes the readable status text.
                var iex = ((ex as AggregateException)?.InnerException ?? ex);
                var statusText = iex.Message;
                log.Log(LogLevel.Error, ex, "Unable to connect to the SolarWinds server.");
                // status is static, so it reflects the most recently initialized client across all
                // instances.
                status = $"Unable to connect to the SolarWinds server: {statusText}";
                throw;
            }
        }

        /// <summary>
        /// Initializes the client's configuration. This method imports the pre-defined Alert
        /// Definitions.
        /// </summary>
        private async Task InitializeConfiguration()
        {
            try
            {
                if (!config.Enabled)
                    return;
                var existing = await GetAlertDefinitions();
                // The first entry of AllAlertTypes is skipped and gets no definition.
                // RemoveConfiguration does not skip it, so a definition with that name is deleted
                // if present.
                var alertTypes = AlertType.AllAlertTypes.Skip(1).ToList();
                foreach (AlertType type in alertTypes)
                {
                    // This name format must match RemoveConfiguration and the '%Valrator%' filter
                    // in GetAlertDefinitions, or definitions get duplicated or never removed.
                    string alertName = $"[Valrator] {type.Name}";
                    // Matching is on name alone, so re-running only creates missing definitions.
                    // Changes to an existing definition's template or severity are not pushed.
                    if (!existing.ContainsValue(alertName))
                    {
                        // The pattern "%Name: %" matches the "{AlertTypeName}: {Message}" text
                        // sent by TriggerFromAlert. For example, type "Offline" matches "Offline:
                        // camera lost".
                        await CreateAlertDefinition(alertName, type.Description, GetAlertSeverity(type.Severity), $"%{type.Name}: %");
                    }
                }
            }
            catch (Exception ex)
            {
                log.Log(LogLevel.Error, ex, "Unable to initialize and create event and alert definitions in SolarWinds.");
                throw;
            }
        }

        /// <summary>
        /// Deletes any Valrator-specific AlertDefinitions.
        /// </summary>
        public async Task RemoveConfiguration()
        {
            try
            {
                if (!config.Enabled)
                    return;
                var existing = await GetAlertDefinitions();
                var alertTypeNames = AlertType.AllAlertTypes.Select(a => $"[Valrator] {a.Name}").ToList();
                // Only exact name matches are deleted. Other definitions returned by the LIKE
                // query are left alone.
                var toDelete = existing.Where(kvp => alertTypeNames.Contains(kvp.Value)).Select(kvp => kvp.Key).ToList();
                await DeleteAlertDefinitions(toDelete);
            }
            catch (Exception ex)
            {
                log.Log(LogLevel.Error, ex, "Unable to delete all alert definitions in SolarWinds.");
                throw;
            }
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }

        #endregion Constructors

        #region Alert Triggering

        /// <summary>
        /// Emits syslog message(s) for each alert in the list.
        /// </summary>
        /// <param name="alerts">The alerts to emit.</param>
        public void TriggerFromAlerts(IList<Alert> alerts)
        {
            // alerts must not be null when the client is enabled. A disabled client ignores the
            // list.
            if (!config.Enabled)
                return;
            foreach (Alert alert in alerts)
                TriggerFromAlert(alert);
        }

        /// <summary>
        /// Emits a syslog message corresponding to the Valrator event/alert.
        /// </summary>
        /// <param name="alert">The alert to emit.</param>
        public void TriggerFromAlert(Alert alert)
        {
            if (!config.Enabled)
                return;
            // Every alert opens a new UDP sender on port 514 of the server's host. UDP gives no
            // delivery confirmation, so Send succeeding does not mean the server received it.
            using (var transport = new SyslogNet.Client.Transport.SyslogUdpSender(serverUri.Host, SYSLOG_PORT))
            {
                var serializer = new SyslogNet.Client.Serialization.SyslogRfc5424MessageSerializer();
                // The message text begins with "{AlertTypeName}: ". The alert definitions' LIKE
                // pattern depends on this prefix, so it must not be changed alone.
                var message = new SyslogNet.Client.SyslogMessage(
                    alert.Timestamp ?? DateTimeOffset.Now,
                    SyslogNet.Client.Facility.LogAlert,
                    SyslogClient.GetSyslogSeverity(alert),
                    Environment.MachineName,
                    "ValratorMonitor",
                    null,
                    null,
                    $"{alert.AlertTypeName}: {alert.Message}",
                    new SyslogNet.Client.StructuredDataElement[] { });
                transport.Send(message, serializer);
                // Comma-separated record kept in the separate "SolarWinds" log.
                swLog.Log(LogLevel.Debug, $"{alert.AlertTypeName},{alert.SourceKey},{alert.Message}");
                log.Log(LogLevel.Debug, $"Sent syslog alert to SolarWinds ({serverUri.Host}): {message.Message}");
            }
        }

        #endregion Alert Triggering

        #region SolarWinds Object Management

        /// <summary>
        /// Gets the alert definitions from the server. The return value is
        /// a key/value map of ID to Name.
        /// </summary>
        /// <returns>The alert definitions.</returns>
        public async Task<Dictionary<int, string>> GetAlertDefinitions()
        {
            var client = new SwisClient(serverUri.Host, credentials.UserName, credentials.Password);
            // The LIKE filter returns any definition whose name contains "Valrator", not only
            // names this client created.
            var ruleResults = await client.QueryAsync("SELECT AlertID, Name FROM Orion.AlertConfigurations WHERE Name LIKE '%Valrator%'");
            // ToDictionary maps ID to name and would throw on a duplicate AlertID. Duplicate names
            // are kept, since names are values here.
            return ruleResults["results"].ToDictionary(i => i["AlertID"].Value<int>(), i => i["Name"].Value<string>());
        }

        /// <summary>
        /// Deletes an alert definition from the SolarWinds server.
        /// </summary>
        /// <param name="alertId">The ID of the alert to delete.</param>
        public Task DeleteAlertDefinition(int alertId)
        {
            log.Log(LogLevel.Debug, $"Deleting SolarWinds alert definition: {alertId}");
            var client = new SwisClient(serverUri.Host, credentials.UserName, credentials.Password);
            return client.DeleteAsync($"swis://{serverUri.Host}/Orion/Orion.AlertConfigurations/AlertID={alertId}");
        }

        /// <summary>
        /// Deletes alert definitions from the SolarWinds server.
        /// </summary>
        /// <param name="alertIds">The ID(s) of the alert(s) to delete.</param>
        public Task DeleteAlertDefinitions(List<int> alertIds)
        {
            log.Log(LogLevel.Debug, $"Deleting SolarWinds alert definitions: " + string.Join(",", alertIds));
            var client = new SwisClient(serverUri.Host, credentials.UserName, credentials.Password);
            return client.DeleteAsync(alertIds.Select(i => $"swis://{serverUri.Host}/Orion/Orion.AlertConfigurations/AlertID={i}"));
        }

        /// <summary>
        /// Creates an alert definition in SolarWinds.
        /// </summary>
        /// <param name="name">The name of the alert definition.</param>
        /// <param name="description">The description of the alert definition.</param>
        /// <param name="severity">The severity of the alert.</param>
        /// <param name="syslogPattern">The LIKE pattern matched against syslog messages.</param>
        /// <returns>The ID of the created alert definition.</returns>
        public async Task<int> CreateAlertDefinition(string name, string description, AlertSeverity severity, string syslogPattern)
        {
            // Plain text substitution with no XML escaping: a name or description containing '<'
            // or '&' produces invalid import XML. {name} and {severity} each appear twice and
            // every occurrence is replaced.
            string xml = ImportXml.Replace("{name}", name)
                                  .Replace("{description}", description)
                                  .Replace("{severity}", severity.ToString())
                                  .Replace("{pattern}", syslogPattern);
            var client = new SwisClient(serverUri.Host, credentials.UserName, credentials.Password);
            JToken json = await client.InvokeAsync("Orion.AlertConfigurations", "Import", xml);
            // A null AlertId means the import was rejected. MigrationMessage supplies the reason
            // in the thrown exception.
            int? alertId = json["AlertId"].Value<int?>();
            string alertName = json["Name"].Value<string>();
            string message = json["MigrationMessage"].Value<string>();
            if (!alertId.HasValue)
                throw new InvalidOperationException($"Could not create SolarWinds alert definition '{name}': {message}");
            log.Log(LogLevel.Debug, $"Created SolarWinds alert definition: ({alertId.Value}) {alertName}");
            return alertId.Value;
        }

        /// <summary>
        /// Exports an alert definition by ID.
        /// </summary>
        /// <param name="alertId">The ID of the alert to export.</param>
        /// <returns>The export XML string.</returns>
        public async Task<string> ExportAlertDefinition(int alertId)
        {
            log.Log(LogLevel.Debug, $"Exporting SolarWinds alert definition: {alertId}");
            var client = new SwisClient(serverUri.Host, credentials.UserName, credentials.Password);
            JToken json = await client.InvokeAsync("Orion.AlertConfigurations", "Export", alertId);
            return json.ToString();
        }

        #endregion SolarWinds Object Management

        #region Utils

        /// <summary>
        /// Sends a test syslog message.
        /// </summary>
        /// <param name="hostname">The hostname of the solar winds instance.</param>
        public static void SendTestSyslogMessage(string hostname)
        {
            // Static so a host can be tested before any client is constructed. It does not check
            // the configuration's Enabled flag.
            using (var transport = new SyslogNet.Client.Transport.SyslogUdpSender(hostname, SYSLOG_PORT))
            {
                var serializer = new SyslogNet.Client.Serialization.SyslogRfc5424MessageSerializer();
                var message = new SyslogNet.Client.SyslogMessage(
                    DateTimeOffset.Now,
                    SyslogNet.Client.Facility.LogAlert,
                    SyslogNet.Client.Severity.Alert,
                    Environment.MachineName,
                    "ValratorMonitor",
                    null,
                    null,
                    $"Test syslog message sent from {Environment.MachineName} ({IPUtility.GetLocalIPAddress()}) at {DateTime.Now}",
                    new SyslogNet.Client.StructuredDataElement[] { });
                transport.Send(message, serializer);
                log.Log(LogLevel.Debug, $"Sent test syslog message to SolarWinds ({hostname}): {message.Message}");
            }
        }

        /// <summary>
        /// Maps the model severity onto the server's smaller scale. Emergency becomes Critical. Any
        /// unlisted value falls back to Warning.
        /// </summary>
        private static AlertSeverity GetAlertSeverity(Model.AlertSeverity alertSeverity)
        {
            switch (alertSeverity)
            {
                case Model.AlertSeverity.Critical: return AlertSeverity.Critical;
                case Model.AlertSeverity.Emergency: return AlertSeverity.Critical;
                case Model.AlertSeverity.Serious: return AlertSeverity.Serious;
                case Model.AlertSeverity.Warning: return AlertSeverity.Warning;
                case Model.AlertSeverity.Informational: return AlertSeverity.Informational;
                case Model.AlertSeverity.Notice: return AlertSeverity.Notice;
                default: return AlertSeverity.Warning;
            }
        }

        /// <summary>
        /// The numeric values are written into the import XML only through their names, via
        /// ToString in CreateAlertDefinition.
        /// </summary>
        public enum AlertSeverity
        {
            Notice = 0,
            Informational = 1,
            Warning = 2,
            Serious = 3,
            Critical = 4
        }

        #endregion
    }
}
