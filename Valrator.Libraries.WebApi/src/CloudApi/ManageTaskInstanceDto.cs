/*
 * Flattens a task instance together with fields from its parent task and its unit into one JSON
 * object. Run time and the task type name are computed on each read rather than stored. The
 * optional task and unit passed to the constructor fill only their own groups of fields. Clone
 * copies every DTO field by reference.
 */
using Newtonsoft.Json;
using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.Model;
using System;
using System.Collections.Generic;

namespace Valrator.Libraries.WebApi.CloudApi
{
	public class ManageTaskInstanceDto : ManageTaskInstance, ICloneable
	{
		[JsonProperty("manageTaskGuid")]
		[JsonRequired]
		public string ManageTaskGuid { get; set; }

		[JsonProperty("manageTaskTypeId")]
		[JsonRequired]
		public long ManageTaskTypeId { get; set; }

		[JsonProperty("manageTaskTypeName")]
		public string ManageTaskTypeName
		{
			// Computed on every read from the type id; null for an id the lookup doesn't know.
			get { return ManageTaskType.GetManageTaskType(ManageTaskTypeId)?.Name; }
		}

		[JsonProperty("manageTaskName")]
		public string ManageTaskName { get; set; }

		[JsonProperty("manageTaskStatus")]
		public ManageTaskStatus ManageTaskStatus { get; set; }

		[JsonProperty("manageTaskParameters")]
		public string ManageTaskParameters { get; set; }

		[JsonProperty("manageTaskFiles")]
		public List<ManageTaskFile> ManageTaskFiles { get; set; }

		[JsonProperty("unitName")]
		public string UnitName { get; set; }

		[JsonProperty("unitStatus")]
		[JsonRequired]
		public UnitStatus UnitStatus { get; set; }

		[JsonProperty("unitLocation", NullValueHandling = NullValueHandling.Ignore)]
		public Location UnitLocation { get; set; }

		[JsonProperty("unitTags", NullValueHandling = NullValueHandling.Ignore)]
		public List<Tag> UnitTags { get; set; }

		[JsonProperty("runTime")]
		public string RunTime
		{
			get
			{
				if (!StartTimestamp.HasValue || !CompleteTimestamp.HasValue)
					return "--";

				var diff = CompleteTimestamp.Value.Subtract(StartTimestamp.Value);
				// Equal start and complete times also show as "--", so a zero-length run reads the
				// same as one that never started or never finished.
				if (diff.Ticks == 0)
					return "--";

				return diff.ToReadableString();
			}
		}

		public ManageTaskInstanceDto()
		{
		}

		/// <summary>
		/// When manageTask or unit is null, its group of fields keeps the type defaults.
		/// ManageTaskFiles and UnitTags are the same list objects as on the task and unit, not
		/// copies.
		/// </summary>
		public ManageTaskInstanceDto(ManageTaskInstance manageTaskInstance, ManageTask manageTask = null, Unit unit = null)
			: base(manageTaskInstance)
		{
			if (manageTaskInstance is null) throw new ArgumentNullException(nameof(manageTaskInstance));

			if (manageTask != null)
			{
				ManageTaskGuid = manageTask.ManageTaskGuid;
				ManageTaskTypeId = manageTask.ManageTaskTypeId;
				ManageTaskName = manageTask.Name;
				ManageTaskStatus = manageTask.Status;
				ManageTaskFiles = manageTask.ManageTaskFiles;
				ManageTaskParameters = manageTask.Parameters;
			}

			if (unit != null)
			{
				UnitName = unit.Name;
				UnitStatus = unit.Status;
				UnitLocation = unit.Location;
				UnitTags = unit.Tags;
			}
		}

		public override string ToString()
		{
			// Example output: [5][TaskId: 2][UnitId: 9] Nightly (TypeName) (Succeeded). A null
			// type name interpolates as empty, giving "()".
			return $"[{ManageTaskInstanceId}][TaskId: {ManageTaskId}][UnitId: {UnitId}] {ManageTaskName} ({ManageTaskTypeName}) ({Status})";
		}

		/// <summary>
		/// ManageTaskFiles is shared with the original rather than copied.
		/// </summary>
		public override ManageTaskInstance Clone()
		{
			// The copying constructor runs with no task or unit, so every DTO field here comes
			// from the initializer.
			var mti = new ManageTaskInstanceDto(this)
			{
				ManageTaskGuid = this.ManageTaskGuid,
				ManageTaskTypeId = this.ManageTaskTypeId,
				ManageTaskName = this.ManageTaskName,
				ManageTaskStatus = this.ManageTaskStatus,
				ManageTaskParameters = this.ManageTaskParameters,
				ManageTaskFiles = this.ManageTaskFiles,

				UnitName = this.UnitName,
				UnitStatus = this.UnitStatus,
				UnitLocation = this.UnitLocation,
				UnitTags = this.UnitTags
			};

			return mti;
		}
	}
}
