/*
 * Groups parameter classes for three kinds of task as nested classes. The outer class has no
 * members of its own and serves only as a container.
 */
namespace Valrator.Libraries.Model
{
	public class ManageTaskParams
	{
		public ManageTaskParams() { }

		public class RestartWindowsServiceParams
		{
			public string ServiceName { get; set; }

			public RestartWindowsServiceParams() { }
		}

		public class ApplyWindowsUpdateParams
		{
			public bool AllowReboot { get; set; }

			public ApplyWindowsUpdateParams() { }
		}

		public class RunApplicationParams
		{
			public bool RebootDevice { get; set; }

			public string Args { get; set; }

			public RunApplicationParams() { }
		}
	}
}
