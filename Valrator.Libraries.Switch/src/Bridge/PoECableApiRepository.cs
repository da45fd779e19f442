/*
 * Reads PoE and cable information and sends three kinds of PoE changes: per-port status, a
 * switch-wide master flag and per-port power limit, each to its own subpath under "poeCable".
 * Every method returns the base task unawaited. Exceptions raised while starting it are logged at
 * Error level and rethrown.
 */
using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.Switch;
using Valrator.Libraries.Switch.Model;
using System;
using System.Threading.Tasks;

namespace Valrator.Libraries.Switch.Bridge
{
	public class PoECableApiRepository : ApiRepository
	{
		private static readonly Logger log = Logger.GetCurrentClassLogger();

		public PoECableApiRepository()
		{
		}

		public PoECableApiRepository(SwitchBridgeClient client) : base(client)
		{
		}

		public Task<PoECable> GetPoECable()
		{
			Task<PoECable> jsonObject;
			try
			{
				jsonObject = base.GetJsonObject<PoECable>("poeCable");
			}
			catch (Exception exception1)
			{
				Exception exception = exception1;
				PoECableApiRepository.log.Log(LogLevel.Error, exception, "Unable to get switch PoE/Cable information.", Array.Empty<object>());
				throw;
			}
			return jsonObject;
		}

		/// <summary>
		/// Unlike OverviewApiRepository.SetPortStatus, no null check is made here, so a null port
		/// is handed to SetJsonObject as it stands.
		/// </summary>
		public Task SetPortPoEStatus(Port port)
		{
			Task jsonObject;
			try
			{
				jsonObject = base.SetJsonObject<Port>("poeCable/port", port);
			}
			catch (Exception exception1)
			{
				Exception exception = exception1;
				PoECableApiRepository.log.Log(LogLevel.Error, exception, "Unable to set the port PoE status.", Array.Empty<object>());
				throw;
			}
			return jsonObject;
		}

		/// <summary>
		/// The bool itself is the body passed to SetJsonObject, with no wrapping object.
		/// </summary>
		public Task SetMasterPoEStatus(bool enabled)
		{
			Task jsonObject;
			try
			{
				jsonObject = base.SetJsonObject<bool>("poeCable/master", enabled);
			}
			catch (Exception exception1)
			{
				Exception exception = exception1;
				PoECableApiRepository.log.Log(LogLevel.Error, exception, "Unable to set the master PoE status.", Array.Empty<object>());
				throw;
			}
			return jsonObject;
		}

		/// <summary>
		/// Takes the same Port type as SetPortPoEStatus; within this class, only the path tells the
		/// two requests apart.
		/// </summary>
		public Task SetPortPowerLimit(Port port)
		{
			Task jsonObject;
			try
			{
				jsonObject = base.SetJsonObject<Port>("poeCable/powerLimit", port);
			}
			catch (Exception exception1)
			{
				Exception exception = exception1;
				PoECableApiRepository.log.Log(LogLevel.Error, exception, "Unable to set the port PoE power limit.", Array.Empty<object>());
				throw;
			}
			return jsonObject;
		}
	}
}
