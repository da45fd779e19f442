/*
 * Declares a generic way to call web API clients. The caller passes a delegate that receives a
 * client of type TClient, which must derive from WebApiClient, and returns the HttpResponseMessage
 * of one request. There are three families of overloads: one returns nothing, one returns a
 * TResult and one returns a Stream. Each family offers every combination of an optional response
 * callback, a WebApiClientOptions value and a bool ensureSuccess flag, and every overload ends in
 * an optional CancellationToken. The interface also extends IServiceBase and IDisposable, so
 * whoever owns an implementation must dispose it.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Valrator.Libraries.Core.Services;
using Valrator.Libraries.WebApi;

namespace Valrator.Libraries.Monitoring.Services
{
	public interface IApiClientServiceBase : IServiceBase, IDisposable
	{
		/// <summary>
		/// Read-only through this contract: no setter is declared, so callers that need other
		/// options must pass a WebApiClientOptions argument to an overload that takes one.
		/// </summary>
		WebApiClientOptions Options
		{
			get;
		}

		/// <summary>
		/// The simplest overload takes only the request delegate, with no callback, options or
		/// flag, so all handling of the response is left to the implementation.
		/// </summary>
		Task CallApiAsync<TClient>(Func<TClient, Task<HttpResponseMessage>> api, CancellationToken cancelToken = default) where TClient : WebApiClient;

		/// <summary>
		/// The callback receives the HttpResponseMessage that the api delegate produced and returns
		/// a plain Task, so the caller can inspect the response without producing a value.
		/// </summary>
		Task CallApiAsync<TClient>(Func<TClient, Task<HttpResponseMessage>> api, Func<HttpResponseMessage, Task> result, CancellationToken cancelToken = default) where TClient : WebApiClient;

		Task CallApiAsync<TClient>(Func<TClient, Task<HttpResponseMessage>> api, WebApiClientOptions options, CancellationToken cancelToken = default) where TClient : WebApiClient;

		Task CallApiAsync<TClient>(Func<TClient, Task<HttpResponseMessage>> api, Func<HttpResponseMessage, Task> result, WebApiClientOptions options, CancellationToken cancelToken = default) where TClient : WebApiClient;

		/// <summary>
		/// ensureSuccess is passed as a plain bool next to the delegate, and its effect on the
		/// response is set by the implementing class.
		/// </summary>
		Task CallApiAsync<TClient>(Func<TClient, Task<HttpResponseMessage>> api, bool ensureSuccess, CancellationToken cancelToken = default) where TClient : WebApiClient;

		Task CallApiAsync<TClient>(Func<TClient, Task<HttpResponseMessage>> api, Func<HttpResponseMessage, Task> result, bool ensureSuccess, CancellationToken cancelToken = default) where TClient : WebApiClient;

		Task CallApiAsync<TClient>(Func<TClient, Task<HttpResponseMessage>> api, WebApiClientOptions options, bool ensureSuccess, CancellationToken cancelToken = default) where TClient : WebApiClient;

		/// <summary>
		/// This is the fullest void overload; every void CallApiAsync above is this signature with
		/// some of result, options and ensureSuccess left out.
		/// </summary>
		Task CallApiAsync<TClient>(Func<TClient, Task<HttpResponseMessage>> api, Func<HttpResponseMessage, Task> result, WebApiClientOptions options, bool ensureSuccess, CancellationToken cancelToken = default) where TClient : WebApiClient;

		/// <summary>
		/// With no callback, only the type argument names TResult, so turning the response into
		/// that value is left to the implementation.
		/// </summary>
		Task<TResult> CallApiAsync<TClient, TResult>(Func<TClient, Task<HttpResponseMessage>> api, CancellationToken cancelToken = default) where TClient : WebApiClient;

		/// <summary>
		/// Here the callback itself returns Task&lt;TResult&gt;, so the value this method returns
		/// comes from the caller's own conversion of the response.
		/// </summary>
		Task<TResult> CallApiAsync<TClient, TResult>(Func<TClient, Task<HttpResponseMessage>> api, Func<HttpResponseMessage, Task<TResult>> result, CancellationToken cancelToken = default) where TClient : WebApiClient;

		Task<TResult> CallApiAsync<TClient, TResult>(Func<TClient, Task<HttpResponseMessage>> api, WebApiClientOptions options, CancellationToken cancelToken = default) where TClient : WebApiClient;

		Task<TResult> CallApiAsync<TClient, TResult>(Func<TClient, Task<HttpResponseMessage>> api, Func<HttpResponseMessage, Task<TResult>> result, WebApiClientOptions options, CancellationToken cancelToken = default) where TClient : WebApiClient;

		Task<TResult> CallApiAsync<TClient, TResult>(Func<TClient, Task<HttpResponseMessage>> api, bool ensureSuccess, CancellationToken cancelToken = default) where TClient : WebApiClient;

		Task<TResult> CallApiAsync<TClient, TResult>(Func<TClient, Task<HttpResponseMessage>> api, Func<HttpResponseMessage, Task<TResult>> result, bool ensureSuccess, CancellationToken cancelToken = default) where TClient : WebApiClient;

		Task<TResult> CallApiAsync<TClient, TResult>(Func<TClient, Task<HttpResponseMessage>> api, WebApiClientOptions options, bool ensureSuccess, CancellationToken cancelToken = default) where TClient : WebApiClient;

		/// <summary>
		/// This is the fullest TResult overload and mirrors the void one, except that the callback
		/// returns Task&lt;TResult&gt;.
		/// </summary>
		Task<TResult> CallApiAsync<TClient, TResult>(Func<TClient, Task<HttpResponseMessage>> api, Func<HttpResponseMessage, Task<TResult>> result, WebApiClientOptions options, bool ensureSuccess, CancellationToken cancelToken = default) where TClient : WebApiClient;

		/// <summary>
		/// The Stream family has the same shape as the other two but fixes the result type to
		/// System.IO.Stream, so callers get a body stream without supplying a type argument for it.
		/// </summary>
		Task<System.IO.Stream> CallApiStreamAsync<TClient>(Func<TClient, Task<HttpResponseMessage>> api, CancellationToken cancelToken = default) where TClient : WebApiClient;

		Task<System.IO.Stream> CallApiStreamAsync<TClient>(Func<TClient, Task<HttpResponseMessage>> api, Func<HttpResponseMessage, Task<System.IO.Stream>> result, CancellationToken cancelToken = default) where TClient : WebApiClient;

		Task<System.IO.Stream> CallApiStreamAsync<TClient>(Func<TClient, Task<HttpResponseMessage>> api, WebApiClientOptions options, CancellationToken cancelToken = default) where TClient : WebApiClient;

		Task<System.IO.Stream> CallApiStreamAsync<TClient>(Func<TClient, Task<HttpResponseMessage>> api, Func<HttpResponseMessage, Task<System.IO.Stream>> result, WebApiClientOptions options, CancellationToken cancelToken = default) where TClient : WebApiClient;

		Task<System.IO.Stream> CallApiStreamAsync<TClient>(Func<TClient, Task<HttpResponseMessage>> api, bool ensureSuccess, CancellationToken cancelToken = default) where TClient : WebApiClient;

		Task<System.IO.Stream> CallApiStreamAsync<TClient>(Func<TClient, Task<HttpResponseMessage>> api, Func<HttpResponseMessage, Task<System.IO.Stream>> result, bool ensureSuccess, CancellationToken cancelToken = default) where TClient : WebApiClient;

		Task<System.IO.Stream> CallApiStreamAsync<TClient>(Func<TClient, Task<HttpResponseMessage>> api, WebApiClientOptions options, bool ensureSuccess, CancellationToken cancelToken = default) where TClient : WebApiClient;

		/// <summary>
		/// In the fullest Stream overload, the callback, when given, must itself return the Stream
		/// that is handed back.
		/// </summary>
		Task<System.IO.Stream> CallApiStreamAsync<TClient>(Func<TClient, Task<HttpResponseMessage>> api, Func<HttpResponseMessage, Task<System.IO.Stream>> result, WebApiClientOptions options, bool ensureSuccess, CancellationToken cancelToken = default) where TClient : WebApiClient;
	}
}
