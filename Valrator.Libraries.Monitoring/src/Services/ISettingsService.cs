/*
 * Contract that exposes agent and monitoring settings, loads and saves class-typed objects by
 * filename, and sets the sink API URI.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Valrator.Libraries.Core.Services;
using Valrator.Libraries.Core.Settings;

namespace Valrator.Libraries.Monitoring.Services
{
	public interface ISettingsService : IServiceModelBase
	{
		MonitorAgentSettings AgentSettings
		{
			get;
		}

		MonitoringSettings MonitoringSettings
		{
			get;
		}

		T Load<T>(string filename) where T : class;

		/// <summary>
		/// This overload lets the caller pass a transform over the parsed JSON token, applied as
		/// part of the load.
		/// </summary>
		T Load<T>(string filename, Func<JToken, JToken> upgrade) where T : class;
		void Save<T>(T item, string filename) where T : class;

		Task SetSinkApiUriAsync(Uri sinkApiUri, CancellationToken cancelToken = default);
	}
}
