/*
 * Pipeline step contract for SNMP devices. It offers a replaceable list of registered devices, a
 * reload flag, registration, unregistration and credential checks from DTOs, and SnmpDevice models
 * produced for a unit and serial number.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Valrator.Libraries.Model;
using Valrator.Libraries.WebApi.MonitorApi;

namespace Valrator.Libraries.Monitoring.Services
{
	public interface ISnmpDeviceService : IUnitPipelineServiceModelBase
	{
		IList<RegisteredSnmpDevice> RegisteredSnmpDevices
		{
			get;
		}
		bool ReloadRequested
		{
			get;
		}

		void SetRegisteredSnmpDevices(IList<RegisteredSnmpDevice> registeredSnmpDevices);
		Task RegisterSnmpDeviceAsync(SnmpRegisterDeviceDto registerDto, CancellationToken cancelToken = default);
		Task UnregisterSnmpDeviceAsync(SnmpRegisterDeviceDto registerDto, CancellationToken cancelToken = default);
		Task VerifySnmpCredentialsAsync(SnmpVerifyCredentialsDto verifyCredentialsDto, CancellationToken cancelToken = default);
		/// <summary>
		/// The token here is named cancellationToken, not cancelToken as elsewhere, which matters
		/// to callers that use named arguments.
		/// </summary>
		Task<IList<SnmpDevice>> GetSnmpDevicesAsync(Unit oldUnit, string serialNumber, CancellationToken cancellationToken = default);
	}
}
