/*
 * Records one run of a managed task against one unit: its ids, status, text output, output file
 * path, start, complete and update times, and the input and output file lists.
 * ManageTaskInstanceId, ManageTaskId, UnitId and Status are JsonRequired, so deserializing JSON
 * that lacks any of them fails. Copies come from the copy constructor, which Clone calls. Clone is
 * virtual, so subclasses can supply their own copy.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Valrator.Libraries.Model
{
	[JsonObject()]
	public class ManageTaskInstance : ICloneable
	{
		#region Properties declaration block
		[JsonProperty("manageTaskInstanceId"), JsonRequired]
		public long ManageTaskInstanceId { get; set; }

		[JsonProperty("manageTaskId"), JsonRequired]
		public long ManageTaskId { get; set; }

		[JsonProperty("unitId"), JsonRequired]
		public long UnitId { get; set; }

		[JsonProperty("status"), JsonRequired]
		public ManageTaskStatus Status { get; set; }

		[JsonProperty("output")]
		public string Output { get; set; }

		[JsonProperty("outputFilePath")]
		public string OutputFilePath { get; set; }

		[JsonProperty("startTimestamp")]
		public DateTime? StartTimestamp { get; set; }

		[JsonProperty("completeTimestamp")]
		public DateTime? CompleteTimestamp { get; set; }

		[JsonProperty("updateTimestamp")]
		public DateTime? UpdateTimestamp { get; set; }

		[JsonProperty("files")]
		public List<ManageTaskFile> Files { get; set; }

		[JsonProperty("outputFiles")]
		public List<ManageTaskFile> OutputFiles { get; set; }
		#endregion

		#region Constructors
		public ManageTaskInstance() : base() { }

		/// <summary>
		/// A null source does not throw. It yields an instance with default values: ids 0, null
		/// strings and null lists.
		/// </summary>
		public ManageTaskInstance(ManageTaskInstance other)
		{
			if (other != null)
			{
				ManageTaskInstanceId = other.ManageTaskInstanceId;
				ManageTaskId = other.ManageTaskId;
				UnitId = other.UnitId;
				Status = other.Status;
				Output = other.Output;
				OutputFilePath = other.OutputFilePath;
				StartTimestamp = other.StartTimestamp;
				CompleteTimestamp = other.CompleteTimestamp;
				UpdateTimestamp = other.UpdateTimestamp;
				// Both lists are assigned by reference, so the copy shares the same List objects
				// and ManageTaskFile entries. Adding or removing a file through either instance
				// changes both.
				Files = other.Files;
				OutputFiles = other.OutputFiles;
			}
		}
		#endregion

		#region Public methods
		public override string ToString()
		{
			// Example: instance 42, task 7, unit 3 gives "[42][TaskId: 7][UnitId: 3]" followed by
			// the Status enum value's name.
			return String.Format("[{0}][TaskId: {1}][UnitId: {2}] {3}", ManageTaskInstanceId, ManageTaskId, UnitId, Status);
		}

		public virtual ManageTaskInstance Clone()
		{
			return new ManageTaskInstance(this);
		}

		object ICloneable.Clone()
		{
			return Clone();
		}
		#endregion
	}
}
