/*
 * Reads, writes and deletes the switch HTTPS settings and their certificate pieces through JSON
 * calls on the ApiRepository base, each keyed by a path under "https". Every method returns the
 * base task directly, without awaiting it, so only exceptions raised while the call is being set
 * up pass through its catch. Those are logged at Error level and rethrown, with the bare throw
 * keeping their stack trace. A fault that shows up later in the returned task reaches the caller
 * without this log entry.
 */
using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.Switch;
using Valrator.Libraries.Switch.Model;
using System;
using System.Threading.Tasks;

namespace Valrator.Libraries.Switch.Bridge
{
	public class HttpsApiRepository : ApiRepository
	{
		private static readonly Logger log = Logger.GetCurrentClassLogger();

		public HttpsApiRepository()
		{
		}

		public HttpsApiRepository(SwitchBridgeClient client) : base(client)
		{
		}

		public Task<Https> GetHttps()
		{
			Task<Https> jsonObject;
			try
			{
				jsonObject = base.GetJsonObject<Https>("https");
			}
			catch (Exception exception1)
			{
				Exception exception = exception1;
				HttpsApiRepository.log.Log(LogLevel.Error, exception, "Unable to get switch HTTPS information.", Array.Empty<object>());
				throw;
			}
			return jsonObject;
		}

		public Task SetHttps(Https https)
		{
			Task jsonObject;
			try
			{
				jsonObject = base.SetJsonObject<Https>("https", https);
			}
			catch (Exception exception1)
			{
				Exception exception = exception1;
				HttpsApiRepository.log.Log(LogLevel.Error, exception, "Unable to set switch HTTPS information.", Array.Empty<object>());
				throw;
			}
			return jsonObject;
		}

		/// <summary>
		/// Sends the Csr to "https/certificate", the same path DeleteCertificate removes, rather
		/// than to a separate endpoint.
		/// </summary>
		public Task GenerateCertificate(Csr csr)
		{
			Task jsonObject;
			try
			{
				jsonObject = base.SetJsonObject<Csr>("https/certificate", csr);
			}
			catch (Exception exception1)
			{
				Exception exception = exception1;
				HttpsApiRepository.log.Log(LogLevel.Error, exception, "Unable to generate an HTTPS certificate.", Array.Empty<object>());
				throw;
			}
			return jsonObject;
		}

		/// <summary>
		/// Deletes through the client given to the constructor.
		/// </summary>
		public Task DeleteCertificate()
		{
			Task task;
			try
			{
				task = base.DeleteJsonObject("https/certificate");
			}
			catch (Exception exception1)
			{
				Exception exception = exception1;
				HttpsApiRepository.log.Log(LogLevel.Error, exception, "Unable to delete the HTTPS certificate.", Array.Empty<object>());
				throw;
			}
			return task;
		}

		/// <summary>
		/// Like DeleteCertificate and DeleteKey, this targets its own subpath, so removing the CA
		/// does not touch the other two. No order among the three deletes is enforced here.
		/// </summary>
		public Task DeleteCA()
		{
			Task task;
			try
			{
				task = base.DeleteJsonObject("https/ca");
			}
			catch (Exception exception1)
			{
				Exception exception = exception1;
				HttpsApiRepository.log.Log(LogLevel.Error, exception, "Unable to delete the HTTPS certificate CA.", Array.Empty<object>());
				throw;
			}
			return task;
		}

		public Task DeleteKey()
		{
			Task task;
			try
			{
				task = base.DeleteJsonObject("https/key");
			}
			catch (Exception exception1)
			{
				Exception exception = exception1;
				HttpsApiRepository.log.Log(LogLevel.Error, exception, "Unable to delete the HTTPS certificate key.", Array.Empty<object>());
				throw;
			}
			return task;
		}
	}
}
