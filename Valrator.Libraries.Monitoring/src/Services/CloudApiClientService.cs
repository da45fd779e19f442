using DynamicData.Binding;
using Ninject;
using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.Core.Services;
using Valrator.Libraries.Model;
using Valrator.Libraries.WebApi;
using System;
using System.IO;
using System.Net.Http;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Valrator.Libraries.Monitoring.Services
{
    /// <summary>Merges cloud API endpoints from the cloud &amp; chains credentials (that may be required) from monitoring settings.</summary>
    public class CloudApiClientService : ApiClientServiceBase, ICloudApiClientService
    {
		public CloudApiClientService(IKernel kernel, Logger logger, IAppStateService appStateService, ISettingsService settingsService)
			: base(kernel, logger, appStateService, settingsService)
		{
			IDisposable updateOptions = _appStateService.WhenValueChanged(ss => ss.AppState, true)
				.Where(appState => appState >= AppState.Authenticating)
				.Take(1)
				.CombineLatest(_settingsService.WhenValueChanged(ss => ss.AgentSettings, true)
					.Select(settings => settings.WhenValueChanged(s => s.CloudApiUri, true))
					.Switch(),
					_settingsService.WhenValueChanged(ss => ss.MonitoringSettings, true)
					.Select(settings => settings.WhenValueChanged(s => s.Proxy, true))
					.Switch(), (appState, uri, proxy) => new { Uri = uri, Proxy = proxy })
				.DistinctUntilChanged()
				.Select(uriproxy => BuildWebApiClientOptions(uriproxy.Uri, uriproxy.Proxy))
				.Subscribe(options => Options = options);

			RegisterForDispose(updateOptions);
		}

		/// <summary>Demux the ApiResponse and return the TResult.</summary>
		public Task CallApiAsync<TClient>(string username, string password,
		  Func<TClient, Task<HttpResponseMessage>> api, CancellationToken cancelToken = default(CancellationToken)) where TClient : WebApiClient
		{
			return CallApiAsync(username, password, api, null, true, cancelToken);
		}
		/// <summary>Demux the ApiResponse and return the TResult.</summary>
		public Task CallApiAsync<TClient>(string username, string password,
		  Func<TClient, Task<HttpResponseMessage>> api,
		  Func<HttpResponseMessage, Task> result, CancellationToken cancelToken = default(CancellationToken)) where TClient : WebApiClient
		{
			return CallApiAsync(username, password, api, result, true, cancelToken);
		}
		/// <summary>Demux the ApiResponse and return the TResult.</summary>
		public Task CallApiAsync<TClient>(string username, string password,
		  Func<TClient, Task<HttpResponseMessage>> api,
		  bool ensureSuccess, CancellationToken cancelToken = default(CancellationToken)) where TClient : WebApiClient
		{
			return CallApiAsync(username, password, api, null, ensureSuccess, cancelToken);
		}
		/// <summary>Demux the ApiResponse and return the TResult.</summary>
		public async Task CallApiAsync<TClient>(string username, string password,
			 Func<TClient, Task<HttpResponseMessage>> api,
			 Func<HttpResponseMessage, Task> result, bool ensureSuccess,
			 CancellationToken cancelToken = default(CancellationToken)) where TClient : WebApiClient
		{
			var options = await GetWebApiClientOptionsAsync(cancelToken).ConfigureAwait(false);
			options.Username = username;
			options.Password = password;

			await CallApiAsync(api, result, options, ensureSuccess, cancelToken).ConfigureAwait(false);
		}


		/// <summary>Demux the ApiResponse and return the TResult.</summary>
		public Task<TResult> CallApiAsync<TClient, TResult>(string username, string password,
		  Func<TClient, Task<HttpResponseMessage>> api, CancellationToken cancelToken = default(CancellationToken)) where TClient : WebApiClient
		{
			return CallApiAsync<TClient, TResult>(username, password, api, null, true, cancelToken);
		}
		/// <summary>Demux the ApiResponse and return the TResult.</summary>
		public Task<TResult> CallApiAsync<TClient, TResult>(string username, string password,
		  Func<TClient, Task<HttpResponseMessage>> api,
		  Func<HttpResponseMessage, Task<TResult>> result, CancellationToken cancelToken = default(CancellationToken)) where TClient : WebApiClient
		{
			return CallApiAsync<TClient, TResult>(username, password, api, result, true, cancelToken);
		}
		/// <summary>Demux the ApiResponse and return the TResult.</summary>
		public Task<TResult> CallApiAsync<TClient, TResult>(string username, string password,
		  Func<TClient, Task<HttpResponseMessage>> api,
		  bool ensureSuccess, CancellationToken cancelToken = default(CancellationToken)) where TClient : WebApiClient
		{
			return CallApiAsync<TClient, TResult>(username, password, api, null, ensureSuccess, cancelToken);
		}
		/// <summary>Demux the ApiResponse and return the TResult.</summary>
		public async Task<TResult> CallApiAsync<TClient, TResult>(string username, string password,
			 Func<TClient, Task<HttpResponseMessage>> api,
			 Func<HttpResponseMessage, Task<TResult>> result, bool ensureSuccess,
			 CancellationToken cancelToken = default(CancellationToken)) where TClient : WebApiClient
		{
			var options = await GetWebApiClientOptionsAsync(cancelToken).ConfigureAwait(false);
			options.Username = username;
			options.Password = password;

			return await CallApiAsync(api, result, options, ensureSuccess, cancelToken).ConfigureAwait(false);
		}


		/// <summary>Demux the ApiResponse and return the TResult.</summary>
		public Task<Stream?> CallApiStreamAsync<TClient>(string username, string password,
		  Func<TClient, Task<HttpResponseMessage>> api, CancellationToken cancelToken = default(CancellationToken)) where TClient : WebApiClient
		{
			return CallApiStreamAsync(username, password, api, null, true, cancelToken);
		}
		/// <summary>Demux the ApiResponse and return the TResult.</summary>
		public Task<Stream?> CallApiStreamAsync<TClient>(string username, string password,
		  Func<TClient, Task<HttpResponseMessage>> api,
		  Func<HttpResponseMessage, Task<Stream?>> result, CancellationToken cancelToken = default(CancellationToken)) where TClient : WebApiClient
		{
			return CallApiStreamAsync(username, password, api, result, true, cancelToken);
		}
		/// <summary>Demux the ApiResponse and return the TResult.</summary>
		public Task<Stream?> CallApiStreamAsync<TClient>(string username, string password,
		  Func<TClient, Task<HttpResponseMessage>> api,
		  bool ensureSuccess, CancellationToken cancelToken = default(CancellationToken)) where TClient : WebApiClient
		{
			return CallApiStreamAsync(username, password, api, null, ensureSuccess, cancelToken);
		}
		/// <summary>Demux the ApiResponse and return the TResult.</summary>
		public async Task<Stream?> CallApiStreamAsync<TClient>(string username, string password,
			 Func<TClient, Task<HttpResponseMessage>> api,
			 Func<HttpResponseMessage, Task<Stream?>> result, bool ensureSuccess,
			 CancellationToken cancelToken = default(CancellationToken)) where TClient : WebApiClient
		{
			var options = await GetWebApiClientOptionsAsync(cancelToken).ConfigureAwait(false);
			options.Username = username;
			options.Password = password;

			return await CallApiStreamAsync(api, result, options, ensureSuccess, cancelToken).ConfigureAwait(false);
		}
	}
}
