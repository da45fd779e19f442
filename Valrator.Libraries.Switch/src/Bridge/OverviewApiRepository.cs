/*
 * Reads the switch overview and changes the status of a single port through the "overview" path
 * and its "overview/port" subpath. Both methods return the base task unawaited and log, then
 * rethrow, exceptions raised while starting the call.
 */
using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.Switch;
using Valrator.Libraries.Switch.Model;
using System;
using System.Threading.Tasks;

namespace Valrator.Libraries.Switch.Bridge
{
	public class OverviewApiRepository : ApiRepository
	{
		private static readonly Logger log = Logger.GetCurrentClassLogger();

		public OverviewApiRepository()
		{
		}

		public OverviewApiRepository(SwitchBridgeClient client) : base(client)
		{
		}

		public Task<Overview> GetOverview()
		{
			Task<Overview> jsonObject;
			try
			{
				jsonObject = base.GetJsonObject<Overview>("overview");
			}
			catch (Exception exception1)
			{
				Exception exception = exception1;
				OverviewApiRepository.log.Log(LogLevel.Error, exception, "Unable to get the switch overview information.", Array.Empty<object>());
				throw;
			}
			return jsonObject;
		}

		public Task SetPortStatus(Port port)
		{
			// Checked before the try, so a null port throws ArgumentNullException immediately and
			// is not logged as a request failure.
			if (port == null)
			{
				throw new ArgumentNullException("port");
			}
			Task jsonObject;
			try
			{
				jsonObject = base.SetJsonObject<Port>("overview/port", port);
			}
			catch (Exception exception1)
			{
				Exception exception = exception1;
				OverviewApiRepository.log.Log(LogLevel.Error, exception, "Unable to set the port status.", Array.Empty<object>());
				throw;
			}
			return jsonObject;
		}
	}
}
