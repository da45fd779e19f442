/*
 * Fetches the switch MAC address table from "diagnostics/macTable" as a MacTableContainer, using
 * only the client-taking constructor. The returned task is not awaited here, so the catch logs and
 * rethrows only failures that occur before the task is handed back.
 */
using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.Switch;
using Valrator.Libraries.Switch.Model;
using System;
using System.Threading.Tasks;

namespace Valrator.Libraries.Switch.Bridge
{
	public class MacTableApiRepository : ApiRepository
	{
		private static readonly Logger log = Logger.GetCurrentClassLogger();

		public MacTableApiRepository(SwitchBridgeClient client) : base(client)
		{
		}

		public Task<MacTableContainer> GetMacTable()
		{
			Task<MacTableContainer> jsonObject;
			try
			{
				jsonObject = base.GetJsonObject<MacTableContainer>("diagnostics/macTable");
			}
			catch (Exception exception1)
			{
				Exception exception = exception1;
				MacTableApiRepository.log.Log(LogLevel.Error, exception, "Unable to get the switch overview information.", Array.Empty<object>());
				throw;
			}
			return jsonObject;
		}
	}
}
