/*
 * Serializable named event log. Events stays null until assigned, and only internal code or
 * Json.NET sets Name.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Valrator.Libraries.Monitoring
{
	public class MonitoredEventLog
	{
		[JsonProperty("events"), JsonRequired]
		public List<WindowsEventLogEvent> Events { get; set; }
		[JsonProperty("name"), JsonRequired]
		public string Name { get; internal set; }

		public MonitoredEventLog()
		{
		}
	}
}
