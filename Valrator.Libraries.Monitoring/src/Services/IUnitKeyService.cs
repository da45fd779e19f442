/*
 * Read-only contract for unit identity: key data, type, key, serial number, model, manufacturer,
 * switch type, machine id and name, and platform details. The manufacture time and the platform
 * are nullable.
 */
using System;
using Valrator.Libraries.Core.Services;
using Valrator.Libraries.Model;

namespace Valrator.Libraries.Monitoring.Services
{
	public interface IUnitKeyService : IServiceBase
	{
		Valrator.Libraries.Model.UnitKeyData UnitKeyData
		{
			get;
		}
		UnitType UnitType
		{
			get;
		}

		string UnitKey
		{
			get;
		}
		string SerialNumber
		{
			get;
		}
		string ModelName
		{
			get;
		}
		String Manufacturer
		{
			get;
		}
		DateTime? ManufactureTimestamp
		{
			get;
		}
		SwitchType SwitchType
		{
			get;
		}
		Guid MachineId
		{
			get;
		}
		string MachineName
		{
			get;
		}
		DellPlatform? DellPlatform
		{
			get;
		}
		string DellServiceTag
		{
			get;
		}
	}
}
