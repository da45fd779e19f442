using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.Switch.Model;
using Valrator.Libraries.Switch.SwitchApi;
using System;
using System.Threading.Tasks;

namespace Valrator.Libraries.Switch.Bridge
{
	/// <summary>
	/// The admin endpoints over the bridge: the admin object, audit logs, users, registration, and
	/// the factory reset and reboot commands.
	/// </summary>
	public class AdminApiRepository : ApiRepository
	{
		private static readonly Logger log = Logger.GetCurrentClassLogger();

		public AdminApiRepository(SwitchBridgeClient client) : base(client)
		{
		}

		/// <summary>
		/// Like the other wrappers here, the try block only sees exceptions thrown while the
		/// request is being started. A fault carried by the returned task reaches the caller
		/// without this log entry.
		/// </summary>
		public Task<Admin> GetAdmin()
		{
			Task<Admin> jsonObject;
			try
			{
				jsonObject = base.GetJsonObject<Admin>("admin");
			}
			catch (Exception exception1)
			{
				Exception exception = exception1;
				AdminApiRepository.log.Log(LogLevel.Error, exception, "Unable to get the switch admin information.", Array.Empty<object>());
				throw;
			}
			return jsonObject;
		}

		/// <summary>
		/// The logs come back as text; a null start time asks for all of them.
		/// </summary>
		public Task<string> GetAuditLogs(DateTime? startTime)
		{
			Task<string> jsonObject;
			try
			{
				jsonObject = base.GetJsonObject<string, GetAuditLogsDto>("admin/audit", new GetAuditLogsDto { StartTime = startTime });
			}
			catch (Exception exception1)
			{
				Exception exception = exception1;
				AdminApiRepository.log.Log(LogLevel.Error, exception, "Unable to get the switch audit logs.", Array.Empty<object>());
				throw;
			}
			return jsonObject;
		}

		/// <summary>
		/// Password changes and new users go to the same admin/security endpoint; the two calls
		/// differ only in the logged message.
		/// </summary>
		public Task ChangePassword(Security security)
		{
			return SetSecurity(security, "Unable to change the switch password.");
		}

		public Task AddUser(Security security)
		{
			return SetSecurity(security, "Unable to add the switch user.");
		}

		/// <summary>
		/// Same admin/security path as SetSecurity, sent as a delete.
		/// </summary>
		public Task DeleteUser(Security security)
		{
			if (security == null)
			{
				throw new ArgumentNullException("security");
			}
			Task task;
			try
			{
				task = base.DeleteJsonObject<Security>("admin/security", security);
			}
			catch (Exception exception1)
			{
				Exception exception = exception1;
				AdminApiRepository.log.Log(LogLevel.Error, exception, "Unable to delete the switch user.", Array.Empty<object>());
				throw;
			}
			return task;
		}

		public Task Register(Register register)
		{
			if (register == null)
			{
				throw new ArgumentNullException("register");
			}
			Task jsonObject;
			try
			{
				jsonObject = base.SetJsonObject<Register>("admin/register", register);
			}
			catch (Exception exception1)
			{
				Exception exception = exception1;
				AdminApiRepository.log.Log(LogLevel.Error, exception, "Unable to register with the switch.", Array.Empty<object>());
				throw;
			}
			return jsonObject;
		}

		/// <summary>
		/// Same admin/register path as Register, sent as a delete.
		/// </summary>
		public Task Unregister(Register register)
		{
			if (register == null)
			{
				throw new ArgumentNullException("register");
			}
			Task task;
			try
			{
				task = base.DeleteJsonObject<Register>("admin/register", register);
			}
			catch (Exception exception1)
			{
				Exception exception = exception1;
				AdminApiRepository.log.Log(LogLevel.Error, exception, "Unable to unregister from the switch.", Array.Empty<object>());
				throw;
			}
			return task;
		}

		/// <summary>
		/// Reset and reboot go straight to the client with no logging wrapper, so this class logs
		/// no failure for them.
		/// </summary>
		public Task ResetToFactoryDefault()
		{
			return base.Client.ResetToFactoryDefault();
		}

		public Task Reboot()
		{
			return base.Client.Reboot();
		}

		private Task SetSecurity(Security security, string errorMessage)
		{
			if (security == null)
			{
				throw new ArgumentNullException("security");
			}
			Task jsonObject;
			try
			{
				jsonObject = base.SetJsonObject<Security>("admin/security", security);
			}
			catch (Exception exception1)
			{
				Exception exception = exception1;
				AdminApiRepository.log.Log(LogLevel.Error, exception, errorMessage, Array.Empty<object>());
				throw;
			}
			return jsonObject;
		}
	}
}
