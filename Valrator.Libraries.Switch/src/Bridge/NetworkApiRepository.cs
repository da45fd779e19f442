/*
 * Reads switch network information and writes its configuration and DHCP server settings through
 * JSON calls on the ApiRepository base. Reads use "network", while writes go to the subpaths
 * "network/configuration" and "network/dhcp", so each setting is sent on its own. Each call
 * returns the base task unawaited. Exceptions raised while starting it are logged at Error level
 * and rethrown.
 */
using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.Switch;
using Valrator.Libraries.Switch.Model;
using System;
using System.Threading.Tasks;

namespace Valrator.Libraries.Switch.Bridge
{
	public class NetworkApiRepository : ApiRepository
	{
		private static readonly Logger log = Logger.GetCurrentClassLogger();

		public NetworkApiRepository()
		{
		}

		public NetworkApiRepository(SwitchBridgeClient client) : base(client)
		{
		}

		public Task<Network> GetNetwork()
		{
			Task<Network> jsonObject;
			try
			{
				jsonObject = base.GetJsonObject<Network>("network");
			}
			catch (Exception exception1)
			{
				Exception exception = exception1;
				NetworkApiRepository.log.Log(LogLevel.Error, exception, "Unable to get switch network information.", Array.Empty<object>());
				throw;
			}
			return jsonObject;
		}

		public Task SetConfiguration(Configuration configuration)
		{
			// The null check sits outside the try, so an ArgumentNullException reaches the caller
			// without an error log entry.
			if (configuration == null)
			{
				throw new ArgumentNullException("configuration");
			}
			Task jsonObject;
			try
			{
				jsonObject = base.SetJsonObject<Configuration>("network/configuration", configuration);
			}
			catch (Exception exception1)
			{
				Exception exception = exception1;
				NetworkApiRepository.log.Log(LogLevel.Error, exception, "Unable to set switch network configuration.", Array.Empty<object>());
				throw;
			}
			return jsonObject;
		}

		public Task SetDhcp(Dhcp dhcp)
		{
			// Same ordering as in SetConfiguration: a null dhcp is rejected before any request is
			// attempted.
			if (dhcp == null)
			{
				throw new ArgumentNullException("dhcp");
			}
			Task jsonObject;
			try
			{
				jsonObject = base.SetJsonObject<Dhcp>("network/dhcp", dhcp);
			}
			catch (Exception exception1)
			{
				Exception exception = exception1;
				NetworkApiRepository.log.Log(LogLevel.Error, exception, "Unable to set switch DHCP server configuration.", Array.Empty<object>());
				throw;
			}
			return jsonObject;
		}
	}
}
