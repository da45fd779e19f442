/*
 * Contract for SSDP discovery that keeps separate lists of all discovered devices, SSIQs and
 * EndpointDefenders, returns cached devices and can send a search.
 */
using System.Collections.Generic;
using Valrator.Libraries.Core.Services;
using Valrator.Libraries.Switch.Ssdp;

namespace Valrator.Libraries.Monitoring.Services
{
	public interface ISsdpDiscoveryService : IServiceBase
	{
		IList<SsdpDiscoveredDevice> DiscoveredDevices
		{
			get;
		}
		IList<SsdpDiscoveredDevice> DiscoveredSsiqs
		{
			get;
		}
		IList<SsdpDiscoveredDevice> DiscoveredEndpointDefenders
		{
			get;
		}

		IList<SsdpDiscoveredDevice> GetCachedDevices();
		void SendSsdpSearch();
	}
}
