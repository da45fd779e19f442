/*
 * Reads camera defense state and whitelist violations from the switch bridge as JSON. Each method
 * passes a resource path to the ApiRepository base and returns its task without awaiting it. Any
 * exception thrown while the base call starts is logged at Error level and rethrown unchanged, so
 * callers still see it.
 */
using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.Switch;
using Valrator.Libraries.Switch.Model;
using System;
using System.Threading.Tasks;

namespace Valrator.Libraries.Switch.Bridge
{
	public class CameraDefenseApiRepository : ApiRepository
	{
		private static readonly Logger log = Logger.GetCurrentClassLogger();

		public CameraDefenseApiRepository()
		{
		}

		public CameraDefenseApiRepository(SwitchBridgeClient client) : base(client)
		{
		}

		public Task<CameraDefense> GetCameraDefense()
		{
			Task<CameraDefense> jsonObject;
			try
			{
				jsonObject = base.GetJsonObject<CameraDefense>("cameraDefense");
			}
			catch (Exception exception1)
			{
				Exception exception = exception1;
				CameraDefenseApiRepository.log.Log(LogLevel.Error, exception, "Unable to get the switch camera defense information.", Array.Empty<object>());
				throw;
			}
			return jsonObject;
		}

		/// <summary>
		/// Uses a separate resource path from GetCameraDefense, so the two reads are independent
		/// and can be issued in any order.
		/// </summary>
		public Task<WhitelistViolations> GetWhitelistViolations()
		{
			Task<WhitelistViolations> jsonObject;
			try
			{
				jsonObject = base.GetJsonObject<WhitelistViolations>("cameraDefenseViolations");
			}
			catch (Exception exception1)
			{
				Exception exception = exception1;
				CameraDefenseApiRepository.log.Log(LogLevel.Error, exception, "Unable to get the switch whitelist violations information.", Array.Empty<object>());
				throw;
			}
			return jsonObject;
		}
	}
}
