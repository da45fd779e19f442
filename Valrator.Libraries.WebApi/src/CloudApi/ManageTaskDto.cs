/*
 * Builds an API view of a ManageTask. It can swap in fuller unit records from the account and adds
 * account display fields and per-status instance counts. Each raw instance is wrapped in a
 * ManageTaskInstanceDto that also carries task and unit details. Clone goes through the same
 * constructor and then overwrites the DTO fields from this instance.
 */
using Newtonsoft.Json;
using Valrator.Libraries.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valrator.Libraries.WebApi.CloudApi
{
	[JsonObject]
	public class ManageTaskDto : ManageTask
	{
		[JsonProperty("manageTaskInstances")]
		public List<ManageTaskInstanceDto> ManageTaskInstances { get; set; }

		[JsonProperty("targetUnitIds")]
		public List<long> TargetUnitIds { get; set; }

		[JsonProperty("accountName")]
		public string AccountName { get; set; }

		[JsonProperty("accountStatus")]
		public AccountStatus? AccountStatus { get; set; }

		[JsonProperty("accountFaviconUrl")]
		public string AccountFaviconUrl { get; set; }


		[JsonProperty("totalInstances")]
		public long TotalInstances { get; set; }

		[JsonProperty("scheduledInstances")]
		public long ScheduledInstances { get; set; }

		[JsonProperty("executingInstances")]
		public long ExecutingInstances { get; set; }

		[JsonProperty("succeededInstances")]
		public long SucceededInstances { get; set; }

		[JsonProperty("failedInstances")]
		public long FailedInstances { get; set; }

		[JsonProperty("cancelledInstances")]
		public long CancelledInstances { get; set; }

		public ManageTaskDto()
		{
		}

		/// <summary>
		/// With a non-empty accountUnits list, each task unit is replaced by the account unit with
		/// the same UnitId, and a unit with no match becomes a null entry. With null or empty
		/// accountUnits, the task's own Units list is kept as it is. Each instance is paired with
		/// its matching account unit in the same way, or with null.
		/// </summary>
		public ManageTaskDto(ManageTask manageTask, Account account = null, List<Unit> accountUnits = null) : base(manageTask)
		{
			if (manageTask is null) throw new ArgumentNullException(nameof(manageTask));

			// Manage Task Units
			Units = accountUnits?.Any() != true
				? manageTask.Units
				: manageTask.Units?.Select(u => accountUnits.FirstOrDefault(au => au.UnitId == u.UnitId)).ToList();

			// Manage Task Instances
			ManageTaskInstances = manageTask.ManageTaskInstances?.Select(mti => new ManageTaskInstanceDto(mti, manageTask, accountUnits?.FirstOrDefault(u => u.UnitId == mti.UnitId))).ToList();

			// Account
			AccountName = account?.Name;
			AccountStatus = account?.Status;
			// Null when there is no account or its favicon token is null or empty. Otherwise it is
			// a relative path such as /api/images/abc for token abc.
			AccountFaviconUrl = !string.IsNullOrEmpty(account?.FaviconToken) ? $"/api/images/{account.FaviconToken}" : null;


			// A null instance list gives zero for every count. Example: instances Succeeded,
			// Succeeded, Failed give Total 3, Succeeded 2, Failed 1 and 0 for the rest. The five
			// status counts add up to Total only when every instance has one of these five
			// statuses.
			TotalInstances = manageTask.ManageTaskInstances?.Count ?? 0;
			ScheduledInstances = manageTask.ManageTaskInstances?.Count(mti => mti.Status == ManageTaskStatus.Scheduled) ?? 0;
			ExecutingInstances = manageTask.ManageTaskInstances?.Count(mti => mti.Status == ManageTaskStatus.Executing) ?? 0;
			SucceededInstances = manageTask.ManageTaskInstances?.Count(mti => mti.Status == ManageTaskStatus.Succeeded) ?? 0;
			FailedInstances = manageTask.ManageTaskInstances?.Count(mti => mti.Status == ManageTaskStatus.Failed) ?? 0;
			CancelledInstances = manageTask.ManageTaskInstances?.Count(mti => mti.Status == ManageTaskStatus.Cancelled) ?? 0;
		}

		public override ManageTask Clone()
		{
			// The constructor runs first with no account or units, and the initializer then
			// replaces what it computed. The instance and file lists are new lists holding the
			// same items.
			var mt = new ManageTaskDto(this)
			{
				// DTO Fields
				ManageTaskInstances = ManageTaskInstances?.ToList(),
				AccountName = this.AccountName,
				AccountStatus = this.AccountStatus,
				AccountFaviconUrl = this.AccountFaviconUrl,
				TotalInstances = this.TotalInstances,
				ScheduledInstances = this.ScheduledInstances,
				ExecutingInstances = this.ExecutingInstances,
				SucceededInstances = this.SucceededInstances,
				FailedInstances = this.FailedInstances,
				CancelledInstances = this.CancelledInstances,

				// Model Fields
				ManageTaskFiles = this.ManageTaskFiles?.ToList(),
			};

			return mt;
		}
	}
}
