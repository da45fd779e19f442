/*
 * Exposes a list of SNMP-queried devices, and unlike most contracts here it does not extend
 * IServiceBase.
 */
using System.Collections.Generic;
using Valrator.Libraries.Switch.Snmp;

namespace Valrator.Libraries.Monitoring.Services
{
	public interface ISnmpQueryService
	{
		IList<SnmpQueriedDevice> GetQueriedDevices();
	}
}
