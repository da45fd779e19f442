/*
 * Fetches the LLDP neighbor table from the bridge's "diagnostics/lldpNeighbors" path as an
 * LldpNeighborsContainer. Unlike several sibling repositories, it offers only the client-taking
 * constructor, so an instance always starts from a given SwitchBridgeClient. Errors raised while
 * starting the request are logged and rethrown.
 */
using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.Model;
using Valrator.Libraries.Switch;
using System;
using System.Threading.Tasks;

namespace Valrator.Libraries.Switch.Bridge
{
	public class LldpNeighborsApiRepository : ApiRepository
	{
		private static readonly Logger log = Logger.GetCurrentClassLogger();

		public LldpNeighborsApiRepository(SwitchBridgeClient client) : base(client)
		{
		}

		public Task<LldpNeighborsContainer> GetLldpNeighbors()
		{
			Task<LldpNeighborsContainer> jsonObject;
			try
			{
				jsonObject = base.GetJsonObject<LldpNeighborsContainer>("diagnostics/lldpNeighbors");
			}
			catch (Exception exception1)
			{
				Exception exception = exception1;
				LldpNeighborsApiRepository.log.Log(LogLevel.Error, exception, "Unable to get the switch overview information.", Array.Empty<object>());
				throw;
			}
			return jsonObject;
		}
	}
}
