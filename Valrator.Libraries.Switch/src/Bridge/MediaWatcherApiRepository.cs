/*
 * Reads and writes the switch media watcher setting as one JSON object at the "mediaWatcher" path,
 * so the getter returns the same type the setter sends back. Both calls hand the base task
 * straight to the caller. Exceptions raised while starting that task are logged and then rethrown.
 */
using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.Switch;
using Valrator.Libraries.Switch.Model;
using System;
using System.Threading.Tasks;

namespace Valrator.Libraries.Switch.Bridge
{
	public class MediaWatcherApiRepository : ApiRepository
	{
		private static readonly Logger log = Logger.GetCurrentClassLogger();

		public MediaWatcherApiRepository()
		{
		}

		public MediaWatcherApiRepository(SwitchBridgeClient client) : base(client)
		{
		}

		public Task<Valrator.Libraries.Switch.Model.MediaWatcher> GetMediaWatcher()
		{
			Task<Valrator.Libraries.Switch.Model.MediaWatcher> jsonObject;
			try
			{
				jsonObject = base.GetJsonObject<Valrator.Libraries.Switch.Model.MediaWatcher>("mediaWatcher");
			}
			catch (Exception exception1)
			{
				Exception exception = exception1;
				MediaWatcherApiRepository.log.Log(LogLevel.Error, exception, "Unable to get the switch media watcher status.", Array.Empty<object>());
				throw;
			}
			return jsonObject;
		}

		/// <summary>
		/// No null check is made, so a null argument is passed on to SetJsonObject as it stands.
		/// </summary>
		public Task SetMediaWatcher(Valrator.Libraries.Switch.Model.MediaWatcher mediaWatcher)
		{
			Task jsonObject;
			try
			{
				jsonObject = base.SetJsonObject<Valrator.Libraries.Switch.Model.MediaWatcher>("mediaWatcher", mediaWatcher);
			}
			catch (Exception exception1)
			{
				Exception exception = exception1;
				MediaWatcherApiRepository.log.Log(LogLevel.Error, exception, "Unable to set the port status.", Array.Empty<object>());
				throw;
			}
			return jsonObject;
		}
	}
}
