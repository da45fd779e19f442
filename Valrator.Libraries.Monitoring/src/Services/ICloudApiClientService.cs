/*
 * Extends the base API client contract with overloads that take a username and password ahead of
 * the request delegate, so one call can carry its own credentials. They mirror the base void,
 * TResult and Stream families, with the same optional result callback and ensureSuccess flag. None
 * of them accepts a WebApiClientOptions argument. The inherited base overloads remain available
 * for calls without credentials.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Valrator.Libraries.WebApi;

namespace Valrator.Libraries.Monitoring.Services
{
	public interface ICloudApiClientService : IApiClientServiceBase
	{
		/// <summary>
		/// Because username and password come first, these signatures cannot collide with the
		/// inherited ones, whose first parameter is the delegate.
		/// </summary>
		Task CallApiAsync<TClient>(string username, string password, Func<TClient, Task<HttpResponseMessage>> api, CancellationToken cancelToken = default) where TClient : WebApiClient;

		Task CallApiAsync<TClient>(string username, string password, Func<TClient, Task<HttpResponseMessage>> api, Func<HttpResponseMessage, Task> result, CancellationToken cancelToken = default) where TClient : WebApiClient;

		Task CallApiAsync<TClient>(string username, string password, Func<TClient, Task<HttpResponseMessage>> api, bool ensureSuccess, CancellationToken cancelToken = default) where TClient : WebApiClient;

		Task CallApiAsync<TClient>(string username, string password, Func<TClient, Task<HttpResponseMessage>> api, Func<HttpResponseMessage, Task> result, bool ensureSuccess, CancellationToken cancelToken = default) where TClient : WebApiClient;

		/// <summary>
		/// With no callback, turning the response into TResult is left to the implementation, as in
		/// the matching base overload.
		/// </summary>
		Task<TResult> CallApiAsync<TClient, TResult>(string username, string password, Func<TClient, Task<HttpResponseMessage>> api, CancellationToken cancelToken = default) where TClient : WebApiClient;

		Task<TResult> CallApiAsync<TClient, TResult>(string username, string password, Func<TClient, Task<HttpResponseMessage>> api, Func<HttpResponseMessage, Task<TResult>> result, CancellationToken cancelToken = default) where TClient : WebApiClient;

		Task<TResult> CallApiAsync<TClient, TResult>(string username, string password, Func<TClient, Task<HttpResponseMessage>> api, bool ensureSuccess, CancellationToken cancelToken = default) where TClient : WebApiClient;

		Task<TResult> CallApiAsync<TClient, TResult>(string username, string password, Func<TClient, Task<HttpResponseMessage>> api, Func<HttpResponseMessage, Task<TResult>> result, bool ensureSuccess, CancellationToken cancelToken = default) where TClient : WebApiClient;

		/// <summary>
		/// The Stream overloads keep the credentials-first order, and a callback, when given, must
		/// return the Stream itself.
		/// </summary>
		Task<System.IO.Stream> CallApiStreamAsync<TClient>(string username, string password, Func<TClient, Task<HttpResponseMessage>> api, CancellationToken cancelToken = default) where TClient : WebApiClient;

		Task<System.IO.Stream> CallApiStreamAsync<TClient>(string username, string password, Func<TClient, Task<HttpResponseMessage>> api, Func<HttpResponseMessage, Task<System.IO.Stream>> result, CancellationToken cancelToken = default) where TClient : WebApiClient;

		Task<System.IO.Stream> CallApiStreamAsync<TClient>(string username, string password, Func<TClient, Task<HttpResponseMessage>> api, bool ensureSuccess, CancellationToken cancelToken = default) where TClient : WebApiClient;

		Task<System.IO.Stream> CallApiStreamAsync<TClient>(string username, string password, Func<TClient, Task<HttpResponseMessage>> api, Func<HttpResponseMessage, Task<System.IO.Stream>> result, bool ensureSuccess, CancellationToken cancelToken = default) where TClient : WebApiClient;
	}
}
