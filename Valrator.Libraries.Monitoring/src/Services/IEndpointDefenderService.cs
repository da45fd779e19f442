/*
 * Pipeline step contract for EndpointDefender devices. The list of registered devices can be read
 * or replaced as a whole, devices are registered and unregistered from RegisterDeviceDto values,
 * and device models are produced for a unit and serial number.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Valrator.Libraries.Model;
using Valrator.Libraries.Switch.Model;
using Valrator.Libraries.WebApi.MonitorApi;

namespace Valrator.Libraries.Monitoring.Services
{
	public interface IEndpointDefenderService : IUnitPipelineServiceModelBase
	{
		IList<RegisteredEndpointDefender> RegisteredEndpointDefenders
		{
			get;
		}
		/// <summary>
		/// This flag is exposed read-only next to the registration list, and the interface declares
		/// no way to set or clear it.
		/// </summary>
		bool ReloadRequested
		{
			get;
		}

		void SetRegisteredEndpointDefenders(IList<RegisteredEndpointDefender> registeredEndpointDefenders);
		Task RegisterEndpointDefenderAsync(RegisterDeviceDto registerDto, CancellationToken cancelToken = default);
		Task UnregisterEndpointDefenderAsync(RegisterDeviceDto registerDto, CancellationToken cancelToken = default);
		/// <summary>
		/// Applies static network settings to the registered EndpointDefender with the DTO's MAC address; false when
		/// no such device is registered.
		/// </summary>
		Task<bool> SetNetworkConfigurationAsync(NetworkConfigurationDto networkConfigDto, CancellationToken cancelToken = default);
		Task<IList<Valrator.Libraries.Model.EndpointDefender>> GetEndpointDefendersAsync(Unit oldUnit, string serialNumber, CancellationToken cancelToken = default);
		/// <summary>
		/// Converts the switch library's CameraDefense into the model library's
		/// CameraDefenseStatus. Both namespaces are imported, so the fully qualified names are what
		/// tell the two types apart.
		/// </summary>
		Valrator.Libraries.Model.CameraDefenseStatus GetCameraDefenseStatus(Valrator.Libraries.Switch.Model.CameraDefense cd);
	}
}
