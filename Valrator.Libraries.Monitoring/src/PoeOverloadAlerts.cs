/*
 * Per-key PoE overload alert state stored in AlertStates.PoeOverload, holding a list of string and
 * violation pairs that starts empty.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using static Valrator.Libraries.Switch.Model.MediaWatcher;

namespace Valrator.Libraries.Monitoring
{
	[JsonObject]
	public class PoeOverloadAlerts
	{
        [JsonProperty("lastEvents"), JsonRequired]
        public List<Tuple<string, MonitoringRule.Violation>> LastEvents { get; set; }

        public PoeOverloadAlerts()
		{
            LastEvents = new List<Tuple<string, MonitoringRule.Violation>>();
		}
    }
}
