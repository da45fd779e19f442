/*
 * Contract that exposes devices found through LLDP and lets callers add or update a cached device,
 * getting an LldpDiscoveredDevice back.
 */
using System.Collections.Generic;
using Valrator.Libraries.Core.Services;
using Valrator.Libraries.Switch.Lldp;

namespace Valrator.Libraries.Monitoring.Services
{
	public interface ILldpDiscoveryService : IServiceBase
	{
		IList<LldpDiscoveredDevice> GetDiscoveredDevices();
		LldpDiscoveredDevice AddOrUpdateCachedDevice(LldpDiscoveredDevice device);
	}
}
