using Newtonsoft.Json;

namespace Valrator.Libraries.Monitoring
{
	/// <summary>
	/// One Windows event of interest in a MonitoredEventLog: the event source and its event id, as
	/// they make up a Windows event alert's "source (eventId): message" text.
	/// </summary>
	public class WindowsEventLogEvent
	{
		[JsonProperty("source"), JsonRequired]
		public string Source { get; set; }
		[JsonProperty("eventId"), JsonRequired]
		public long EventId { get; set; }
	}
}
