/*
 * Contract for scanning for Windows updates that also exposes when the last scan ran and the scan
 * interval.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Valrator.Libraries.Core.Services;
using Valrator.Libraries.Model;

namespace Valrator.Libraries.Monitoring.Services
{
	public interface IScanService : IServiceBase
	{
		DateTime LastScan
		{
			get;
		}

		TimeSpan ScanInterval
		{
			get;
		}

		Task<IList<Update>> ScanForWindowsUpdatesAsync(CancellationToken cancelToken);
	}
}
