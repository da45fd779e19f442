/*
 * Pipeline step contract that gathers hardware and service details of a unit: processors, memory,
 * GPUs, disks, volumes, RAID arrays, NICs, the switch, power supplies and VMS services.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Valrator.Libraries.Model;

namespace Valrator.Libraries.Monitoring.Services
{
	public interface IDeviceService : IUnitPipelineServiceBase
	{
		Task<Unit> GetUnitAsync(CancellationToken cancelToken = default);
		/// <summary>
		/// Overloads that take oldUnit receive a previously built Unit as input, while the forms
		/// without it receive no prior Unit at all.
		/// </summary>
		Task<Unit> GetUnitAsync(Unit oldUnit, CancellationToken cancelToken = default);
		IList<Processor> GetProcessors();
		Memory GetMemory();
		IList<Gpu> GetGpus();
		IList<Disk> GetDisks();
		IList<Volume> GetVolumes();
		IList<RaidArray> GetRaidArrays();
		IList<Nic> GetAllNics();
		Task<Valrator.Libraries.Model.Switch> GetSwitchAsync(CancellationToken cancelToken = default);
		Task<Valrator.Libraries.Model.Switch> GetSwitchAsync(Unit oldUnit, CancellationToken cancelToken = default);
		IList<PowerSupply> GetPowerSupplies();
		IList<PowerSupply> GetPowerSupplies(Unit oldUnit);
		IList<VmsService> GetVmsServices();
		IList<VmsService> GetVmsServices(Unit oldUnit);
	}
}
