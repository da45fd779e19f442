/*
 * Collects the machine's identifying facts once, in the constructor, and serves them both as
 * read-only properties and as a single UnitKeyData record. Which sources are queried depends on
 * the unit type. MPRO units take model and serial from cached switch info. Other units read them
 * through UnitUtility, and Dell camera and NVR units also read a platform and a service tag. The
 * unit key is the serial number, except on Dell NVR units, where it is the MAC address of a chosen
 * network adapter.
 */
using Microsoft.Extensions.Logging;
using Valrator.Libraries.Core.Services;
using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.Model;
using Valrator.Libraries.Monitoring.Services;
using Valrator.Libraries.Monitoring.Switch;
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;

namespace Valrator.Libraries.Monitoring.Services
{
	public class UnitKeyService : ServiceBase, IUnitKeyService
	{
		private readonly UnitKeyData _unitKeyData;
		private readonly UnitType _unitType;
		private readonly string _unitKey;
		private readonly string _serialNumber;
		private readonly string _modelName;
		private readonly string _manufacturer;
		private readonly DateTime? _manufactureTimestamp;
		private readonly SwitchType _switchType;
		private readonly Guid _machineId;
		private readonly string _machineName;
		private readonly DellPlatform? _dellPlatform;
		private readonly string _dellServiceTag;

		public UnitKeyService(ILogger<UnitKeyService> logger)
			: base(logger)
		{
			// The unit type is read first because every later branch depends on it, including the
			// choice of unit key.
			_unitType = UnitUtility.GetUnitType();
			_manufacturer = UnitUtility.GetManufacturer();
			if (_unitType != UnitType.MPRO)
			{
				_serialNumber = UnitUtility.GetSerialNumber();
				_modelName = UnitUtility.GetModelName();
				_manufactureTimestamp = UnitUtility.GetManufactureTimestamp();
				// Only Dell units fill these two fields; on every other unit they stay null.
				if (_unitType == UnitType.camera_dell || _unitType == UnitType.nvr_dell)
				{
					_dellPlatform = UnitUtility.GetDellPlatform();
					_dellServiceTag = UnitUtility.GetDellServiceTag();
				}
			}
			else
			{
				// If the switch info cannot be read, model name and serial number stay null, and
				// so does the unit key on MPRO units.
				var switchInfo = GetMPROSwitchInfo();
				if (switchInfo != null)
				{
					_modelName = switchInfo.ModelName;
					_serialNumber = switchInfo.SerialNumber;
				}
			}
			_switchType = UnitUtility.GetSwitchType();
			_machineId = UnitUtility.GetMachineId();
			_machineName = Dns.GetHostName();
			// GetDellUnitKey reads _dellPlatform, so this line must stay after the Dell branch
			// that sets it.
			_unitKey = _unitType == UnitType.nvr_dell ? GetDellUnitKey() : _serialNumber;
			// A placeholder value is kept but compacted. For example, "To Be Filled by O.E.M."
			// becomes "ToBeFilledbyOEM" before the warning logs it.
			if (_unitKey == "To Be Filled by O.E.M.")
			{
                _unitKey = _unitKey.Replace(".", "").Replace(" ", "");
				Logger.LogWarning("Invalid unit key: {unitKey}", _unitKey);
            }
			_unitKeyData = new UnitKeyData
			(
				_unitType,
				_unitKey,
				_serialNumber,
				_modelName,
				_manufacturer,
				_manufactureTimestamp,
				_switchType,
				_machineId,
				_machineName,
				_dellPlatform,
				_dellServiceTag
			);
			Logger.LogInformation("Got unit key data: {unitKeyData}.", UnitKeyData);
		}

		public UnitKeyData UnitKeyData => _unitKeyData;
		public UnitType UnitType => _unitType;
		public string UnitKey => _unitKey;
		public string SerialNumber => _serialNumber;
		public string ModelName => _modelName;
		public string Manufacturer => _manufacturer;
		public DateTime? ManufactureTimestamp => _manufactureTimestamp;
		public SwitchType SwitchType => _switchType;
		public Guid MachineId => _machineId;
		public string MachineName => _machineName;
		public DellPlatform? DellPlatform => _dellPlatform;
		public string DellServiceTag => _dellServiceTag;

		/// <summary>
		/// Known Edge Gateway platforms pick their adapter by its description text, and
		/// SingleOrDefault requires at most one adapter to match.
		/// </summary>
		private string GetDellUnitKey()
		{
			if (_unitType != UnitType.nvr_dell)
				throw new InvalidOperationException("Not a Dell unit.");

			NetworkInterface networkInterface = null;
			if (_dellPlatform == Valrator.Libraries.Model.DellPlatform.EdgeGateway3000 || _dellPlatform == Valrator.Libraries.Model.DellPlatform.EdgeGateway5100)
				networkInterface = NetworkInterface.GetAllNetworkInterfaces().SingleOrDefault(n => n.Description.Contains("Realtek PCIe GbE Family Controller"));
			else if (_dellPlatform == Valrator.Libraries.Model.DellPlatform.EdgeGateway5000)
				networkInterface = NetworkInterface.GetAllNetworkInterfaces().SingleOrDefault(n => n.Description.Contains("I219-LM"));

			// Fallback used when the platform is not one of those listed or no adapter matched. It
			// takes the first adapter, ordered by name, that is up, is Ethernet, has a non-empty
			// MAC, and is not TAP, Bluetooth or virtual.
			if (networkInterface == null)
				networkInterface = NetworkInterface.GetAllNetworkInterfaces()
					.Where(n => n.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
					.Where(n => !n.Description.Contains("TAP"))
					.Where(n => !n.Description.Contains("Bluetooth"))
					.Where(n => !n.Description.Contains("Virtual"))
					.Where(n => n.OperationalStatus == OperationalStatus.Up)
					.Where(n => !string.IsNullOrEmpty(n.GetPhysicalAddress()?.ToString()))
					.OrderBy(n => n.Name)
					.FirstOrDefault();

			// PhysicalAddress.ToString gives the MAC as hex digits with no separators, and that
			// string becomes the key.
			return networkInterface.GetPhysicalAddress().ToString();
		}

		/// <summary>
		/// Returns null on any failure. An IOException is logged as a warning with only its
		/// message; any other exception is logged as an error with the exception itself.
		/// </summary>
		private MPROSwitchInfo GetMPROSwitchInfo()
		{
			MPROSwitchInfo mproSwitchInfo = null;
			try
			{
				mproSwitchInfo = MPROSwitchInterface.GetCachedSwitchInfo();
			}
			catch (System.IO.IOException ioe)
			{
				Logger.LogWarning("Unable to read MPRO system information: {message}", ioe.Message);
			}
			catch (Exception ex)
			{
				Logger.LogError(ex, "Unable to read MPRO system information.", Array.Empty<object>());
			}
			return mproSwitchInfo;
		}
	}
}
