/*
 * Defines the fixed catalogue of task kinds as nine static readonly instances with ids 0 through
 * 8. Each carries a display name, description, parameter flag and group name. GetManageTaskType
 * maps an id to the shared instance itself. GetAllManageTaskTypes and the AllTaskTypes property
 * build a fresh list of clones in id order, so edits to list entries leave the shared definitions
 * untouched.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Valrator.Libraries.Model
{
	[JsonObject()]
	public class ManageTaskType : ICloneable
	{
		#region Public static methods

		/// <summary>
		/// Builds a new list on every read, so two reads return different List objects holding
		/// separate clones.
		/// </summary>
		public static List<ManageTaskType> AllTaskTypes
		{
			get
			{
				return GetAllManageTaskTypes();
			}
		}
		#endregion

		#region Properties declaration block
		[JsonProperty("taskTypeId"), JsonRequired]
		public long TaskTypeId { get; set; }

		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("description")]
		public string Description { get; set; }

		/// <summary>
		/// The private setter means only code inside this class assigns it, through the object
		/// initializers below and Clone.
		/// </summary>
		[JsonProperty("requiresParams")]
		public bool RequiresParams { get; private set; }

		[JsonProperty("groupName")]
		public string GroupName { get; private set; }
		#endregion

		#region Instance definitions
		/// <summary>
		/// These initializers can assign the private-set RequiresParams and GroupName because they
		/// run inside the class. TaskTypeId, Name and Description have public setters, so the
		/// shared instances stay changeable by any holder.
		/// </summary>
		public static readonly ManageTaskType NoOp = new ManageTaskType()
		{
			TaskTypeId = 0,
			Name = "No Operation",
			Description = "No-op task for testing.",
			RequiresParams = false,
			GroupName= "Actions",
		};

		public static readonly ManageTaskType PowershellScript = new ManageTaskType()
		{
			TaskTypeId = 1,
			Name = "Custom Script (Powershell)",
			Description = "Executes a custom Powershell script on the selected devices.",
			RequiresParams = true,
			GroupName = "Scripts",
		};

		public static readonly ManageTaskType RebootDevice = new ManageTaskType()
		{
			TaskTypeId = 2,
			Name = "Reboot Device",
			Description = "Reboots the target device.",
			RequiresParams = false,
			GroupName = "Actions",
		};

		public static readonly ManageTaskType WindowsUpdate = new ManageTaskType()
		{
			TaskTypeId = 3,
			Name = "Windows Update",
			Description = "Specifies the Windows Updates that the selected devices should install.",
			RequiresParams = true,
			GroupName = "Windows",
		};

		public static readonly ManageTaskType RestartWindowsService = new ManageTaskType()
		{
			TaskTypeId = 4,
			Name = "Restart Windows Service",
			Description = "Restarts the specified windows service.",
			RequiresParams = true,
			GroupName = "Windows",
		};

		public static readonly ManageTaskType GatherLogs = new ManageTaskType()
		{
			TaskTypeId = 5,
			Name = "Gather Logs",
			Description = "Gather various logs for analysis.",
			RequiresParams = false,
			GroupName = "Actions",
		};

		public static readonly ManageTaskType InstallCylance = new ManageTaskType()
		{
			TaskTypeId = 6,
			Name = "Install Cylance",
			Description = "Installs the Cylance antivirus service. Requires an ApplianceDefense license.",
			RequiresParams = false,
			GroupName = "Actions",
		};

		public static readonly ManageTaskType ApplyWindowsUpdate = new ManageTaskType()
		{
			TaskTypeId = 7,
			Name = "Apply Windows Update File",
			Description = "Installs the specified Windows Update KB on the selected devices.",
			RequiresParams = true,
			GroupName = "Windows",
		};

		public static readonly ManageTaskType RunApplication = new ManageTaskType()
		{
			TaskTypeId = 8,
			Name = "Run Application File",
			Description = "Runs the specified application file on the selected devices.",
			RequiresParams = true,
			GroupName = "Actions",
		};
		#endregion

		#region Public static methods

		/// <summary>
		/// Returns the shared static instance, not a clone, so changing its public properties
		/// alters the definition for every later caller. Any id outside 0 to 8, such as 9 or -1,
		/// reaches default and returns null, so callers must check the result.
		/// </summary>
		public static ManageTaskType GetManageTaskType(long manageTaskTypeId)
		{
			switch (manageTaskTypeId)
			{
				case 0: return ManageTaskType.NoOp;
				case 1: return ManageTaskType.PowershellScript;
				case 2: return ManageTaskType.RebootDevice;
				case 3: return ManageTaskType.WindowsUpdate;
				case 4: return ManageTaskType.RestartWindowsService;
				case 5: return ManageTaskType.GatherLogs;
				case 6: return ManageTaskType.InstallCylance;
				case 7: return ManageTaskType.ApplyWindowsUpdate;
				case 8: return ManageTaskType.RunApplication;
				default: return null;
			}
		}

		/// <summary>
		/// Lists the types in ascending id order, 0 to 8. A new type must be added both here and in
		/// GetManageTaskType to be found by both.
		/// </summary>
		public static List<ManageTaskType> GetAllManageTaskTypes()
		{
			return new List<ManageTaskType>() { ManageTaskType.NoOp.Clone(), ManageTaskType.PowershellScript.Clone(), ManageTaskType.RebootDevice.Clone(), ManageTaskType.WindowsUpdate.Clone(), ManageTaskType.RestartWindowsService.Clone(), ManageTaskType.GatherLogs.Clone(), ManageTaskType.InstallCylance.Clone(), ManageTaskType.ApplyWindowsUpdate.Clone(), ManageTaskType.RunApplication.Clone() };
		}
		#endregion

		#region Public methods
		public override string ToString()
		{
			// Example: RebootDevice prints "[2] Reboot Device".
			return String.Format("[{0}] {1}", TaskTypeId, Name);
		}

		/// <summary>
		/// Copies all five properties. Each is a string, bool or long, so the copy shares no
		/// mutable state with its source.
		/// </summary>
		public ManageTaskType Clone()
		{
			return new ManageTaskType
			{
				TaskTypeId = TaskTypeId,
				Name = Name,
				Description = Description,
				RequiresParams = RequiresParams,
				GroupName = GroupName,
			};
		}

		object ICloneable.Clone()
		{
			return Clone();
		}
		#endregion
	}
}
