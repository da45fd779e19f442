/*
 * Holds the apiHost value, read from and written to the JSON property of that name.
 */
using Newtonsoft.Json;
using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.Monitoring;
using System.Web.Http;

namespace Valrator.Monitor.MonitorApi.Controllers
{
	public class MonitorCloudUIConfigFile
	{
		[JsonProperty("apiHost")]
		public string ApiHost { get; set; }
	}
}
