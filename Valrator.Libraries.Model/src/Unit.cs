using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace Valrator.Libraries.Model
{
	/// <summary>
	/// Class Unit.
	/// </summary>
	[JsonObject]
	public class Unit : ICloneable
	{
		/// <summary>
		/// Gets or sets the unit identifier.
		/// </summary>
		/// <value>The unit identifier.</value>
		[JsonProperty("unitId"), JsonRequired]
		public long UnitId { get; set; }

		/// <summary>
		/// Gets or sets the unit key.
		/// </summary>
		/// <value>The unit key.</value>
		[JsonProperty("unitKey"), JsonRequired]
		public string UnitKey { get; set; }

		/// <summary>
		/// Gets or sets the account identifier.
		/// </summary>
		/// <value>The account identifier.</value>
		[JsonProperty("accountId")]
		public long AccountId { get; set; }

		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>The name.</value>
		[JsonProperty("name"), JsonRequired]
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the status.
		/// </summary>
		/// <value>The status.</value>
		[JsonProperty("status"), JsonRequired]
		public UnitStatus Status { get; set; }

		/// <summary>
		/// Gets or sets the status message.
		/// </summary>
		/// <value>The status message.</value>
		[JsonProperty("statusMessage", NullValueHandling = NullValueHandling.Include)]
		public string StatusMessage { get; set; }

		/// <summary>
		/// Gets or sets the location identifier.
		/// </summary>
		/// <value>The location identifier.</value>
		[JsonProperty("locationId")]
		public long? LocationId { get; set; }

		/// <summary>
		/// Gets or sets the manufacturer.
		/// </summary>
		/// <value>The manufacturer.</value>
		[JsonProperty("manufacturer"), JsonRequired]
		public string Manufacturer { get; set; }

		/// <summary>
		/// Gets or sets the name of the model.
		/// </summary>
		/// <value>The name of the model.</value>
		[JsonProperty("modelName"), JsonRequired]
		public string ModelName { get; set; }

		/// <summary>
		/// Gets or sets the serial number.
		/// </summary>
		/// <value>The serial number.</value>
		[JsonProperty("serialNumber"), JsonRequired]
		public string SerialNumber { get; set; }

		/// <summary>
		/// Gets or sets the unit type.
		/// </summary>
		/// <value>The unit type.</value>
		[JsonProperty("type"), JsonRequired]
		public UnitType Type { get; set; }

		/// <summary>
		/// Gets or sets the type of the switch.
		/// </summary>
		/// <value>The type of the switch.</value>
		[JsonProperty("switchType")]
		public SwitchType SwitchType { get; set; }

		/// <summary>
		/// Gets or sets the name of the machine.
		/// </summary>
		/// <value>The name of the machine.</value>
		[JsonProperty("machineName"), JsonRequired]
		public string MachineName { get; set; }

		/// <summary>
		/// Gets or sets the operating system.
		/// </summary>
		/// <value>The operating system.</value>
		[JsonProperty("operatingSystem"), JsonRequired]
		public string OperatingSystem { get; set; }

		/// <summary>
		/// Gets or sets the time zone.
		/// </summary>
		/// <value>The time zone.</value>
		[JsonProperty("timeZone"), JsonRequired]
		public string TimeZone { get; set; }

		/// <summary>
		/// Gets or sets the last boot.
		/// </summary>
		/// <value>The last boot.</value>
		[JsonProperty("lastBoot"), JsonRequired]
		public DateTime LastBoot { get; set; }

		/// <summary>
		/// Gets or sets the bios.
		/// </summary>
		/// <value>The bios.</value>
		[JsonProperty("bios"), JsonRequired]
		public string Bios { get; set; }

		/// <summary>
		/// Gets or sets the oem strings.
		/// </summary>
		/// <value>The oem strings.</value>
		[JsonProperty("oemStrings")]
		public string OemStrings { get; set; }

		/// <summary>
		/// <see langword="true" /> if this instance has cylance; otherwise, <see langword="false" />.
		/// </summary>
		/// <value><c>true</c> if this instance has cylance; otherwise, <c>false</c>.</value>
		[JsonProperty("hasCylance"), JsonRequired]
		public bool HasCylance { get; set; }

		/// <summary>
		/// Gets or sets the manufacture timestamp.
		/// </summary>
		/// <value>The manufacture timestamp.</value>
		[JsonProperty("manufactureTimestamp")]
		public DateTime? ManufactureTimestamp { get; set; }

		/// <summary>
		/// Gets or sets the assembly timestamp.
		/// </summary>
		/// <value>The assembly timestamp.</value>
		[JsonProperty("assemblyTimestamp")]
		public DateTime? AssemblyTimestamp { get; set; }

		/// <summary>
		/// Gets or sets the windows image.
		/// </summary>
		/// <value>The windows image.</value>
		[JsonProperty("windowsImage")]
		public string WindowsImage { get; set; }

		/// <summary>
		/// Gets or sets the monitor.
		/// </summary>
		/// <value>The monitor.</value>
		[JsonProperty("monitor")]
		public string Monitor { get; set; }

		/// <summary>
		/// Gets or sets the setup wizard.
		/// </summary>
		/// <value>The setup wizard.</value>
		[JsonProperty("setupWizard")]
		public string SetupWizard { get; set; }

		/// <summary>
		/// Gets or sets the dot net version.
		/// </summary>
		/// <value>The dot net version.</value>
		[JsonProperty("dotNetVersion")]
		public string DotNetVersion { get; set; }

		/// <summary>
		/// Gets or sets the powershell version.
		/// </summary>
		/// <value>The powershell version.</value>
		[JsonProperty("powershellVersion")]
		public string PowershellVersion { get; set; }

		/// <summary>
		/// Gets or sets the VMs.
		/// </summary>
		/// <value>The VMs.</value>
		[JsonProperty("vms")]
		public string Vms { get; set; }

		/// <summary>
		/// Gets or sets the name of the license.
		/// </summary>
		/// <value>The name of the license.</value>
		[JsonProperty("licenseName")]
		public string LicenseName { get; set; }

		/// <summary>
		/// Gets or sets the license customer.
		/// </summary>
		/// <value>The license customer.</value>
		[JsonProperty("licenseCustomer")]
		public string LicenseCustomer { get; set; }

		/// <summary>
		/// Gets or sets the license date.
		/// </summary>
		/// <value>The license date.</value>
		[JsonProperty("licenseDate")]
		public DateTime? LicenseDate { get; set; }

		/// <summary>
		/// Gets or sets the license expiration.
		/// </summary>
		/// <value>The license expiration.</value>
		[JsonProperty("licenseExpiration")]
		public DateTime? LicenseExpiration { get; set; }

		/// <summary>
		/// Gets or sets the license features.
		/// </summary>
		/// <value>The license features.</value>
		[JsonProperty("licenseFeatures")]
		public string LicenseFeatures { get; set; }

		/// <summary>
		/// Gets or sets the license ports.
		/// </summary>
		/// <value>The license ports.</value>
		[JsonProperty("licensePorts")]
		public int? LicensePorts { get; set; }

		/// <summary>
		/// Gets or sets the license ports used.
		/// </summary>
		/// <value>The license ports used.</value>
		[JsonProperty("licensePortsUsed")]
		public int? LicensePortsUsed { get; set; }

		/// <summary>
		/// Gets or sets the service tag.
		/// </summary>
		/// <value>The service tag.</value>
		[JsonProperty("serviceTag")]
		public string ServiceTag { get; set; }

		/// <summary>
		/// Gets or sets the total input current.
		/// </summary>
		/// <value>The total input current.</value>
		[JsonProperty("totalInputCurrent")]
		public int? TotalInputCurrent { get; set; }

		/// <summary>
		/// Gets or sets the total power consumption.
		/// </summary>
		/// <value>The total power consumption.</value>
		[JsonProperty("totalPowerConsumption")]
		public int? TotalPowerConsumption { get; set; }

		/// <summary>
		/// Gets or sets the lifetime power consumption.
		/// </summary>
		/// <value>The lifetime power consumption.</value>
		[JsonProperty("lifetimePowerConsumption")]
		public int? LifetimePowerConsumption { get; set; }

		/// <summary>
		/// Gets or sets the power usage summary.
		/// </summary>
		/// <value>The power usage summary.</value>
		[JsonProperty("powerUsageSummary")]
		public string PowerUsageSummary { get; set; }


		/// <summary>
		/// Gets or sets the ping timestamp.
		/// </summary>
		/// <value>The ping timestamp.</value>
		[JsonProperty("pingTimestamp")]
		public DateTime? PingTimestamp { get; set; }

		/// <summary>
		/// Gets or sets the create timestamp.
		/// </summary>
		/// <value>The create timestamp.</value>
		[JsonProperty("createTimestamp", NullValueHandling = NullValueHandling.Ignore)]
		public DateTime? CreateTimestamp { get; set; }

		/// <summary>
		/// Gets or sets the update timestamp.
		/// </summary>
		/// <value>The update timestamp.</value>
		[JsonProperty("updateTimestamp", NullValueHandling = NullValueHandling.Ignore)]
		public DateTime? UpdateTimestamp { get; set; }

		/// <summary>
		/// Gets or sets the location.
		/// </summary>
		/// <value>The location.</value>
		[JsonProperty("location", NullValueHandling = NullValueHandling.Ignore)]
		public Location Location { get; set; }

		/// <summary>
		/// Gets or sets the tags.
		/// </summary>
		/// <value>The tags.</value>
		[JsonProperty("tags", NullValueHandling = NullValueHandling.Ignore)]
		public List<Tag> Tags { get; set; }

		/// <summary>
		/// Gets or sets the processors.
		/// </summary>
		/// <value>The processors.</value>
		[JsonProperty("processors")]
		public List<Processor> Processors { get; set; }

		/// <summary>
		/// Gets or sets the memory.
		/// </summary>
		/// <value>The memory.</value>
		[JsonProperty("memory"), JsonRequired]
		public Memory Memory { get; set; }

		/// <summary>
		/// Gets or sets the power supplies.
		/// </summary>
		/// <value>The power supplies.</value>
		[JsonProperty("powerSupplies"), JsonRequired]
		public List<PowerSupply> PowerSupplies { get; set; }

		/// <summary>
		/// Gets or sets the gpus.
		/// </summary>
		/// <value>The gpus.</value>
		[JsonProperty("gpus")]
		public List<Gpu> Gpus { get; set; }

		/// <summary>
		/// Gets or sets the disks.
		/// </summary>
		/// <value>The disks.</value>
		[JsonProperty("disks"), JsonRequired]
		public List<Disk> Disks { get; set; }

		/// <summary>
		/// Gets or sets the volumes.
		/// </summary>
		/// <value>The volumes.</value>
		[JsonProperty("volumes"), JsonRequired]
		public List<Volume> Volumes { get; set; }

		/// <summary>
		/// Gets or sets the raid arrays.
		/// </summary>
		/// <value>The raid arrays.</value>
		[JsonProperty("raidArrays")]
		public List<RaidArray> RaidArrays { get; set; }

		/// <summary>
		/// Gets or sets the uplink1.
		/// </summary>
		/// <value>The uplink1.</value>
		[JsonProperty("uplink1")]
		public Nic Uplink1 { get; set; }

		/// <summary>
		/// Gets or sets the uplink2.
		/// </summary>
		/// <value>The uplink2.</value>
		[JsonProperty("uplink2")]
		public Nic Uplink2 { get; set; }

		/// <summary>
		/// Gets or sets the uplink2 fiber.
		/// </summary>
		/// <value>The uplink2 fiber.</value>
		[JsonProperty("uplink2Fiber")]
		public Nic Uplink2Fiber { get; set; }

		/// <summary>
		/// Gets or sets the SFP1.
		/// </summary>
		/// <value>The SFP1.</value>
		[JsonProperty("sfp1")]
		public Nic Sfp1 { get; set; }

		/// <summary>
		/// Gets or sets the SFP2.
		/// </summary>
		/// <value>The SFP2.</value>
		[JsonProperty("sfp2")]
		public Nic Sfp2 { get; set; }

		/// <summary>
		/// Gets or sets the nics.
		/// </summary>
		/// <value>The nics.</value>
		[JsonProperty("nics")]
		public List<Nic> Nics { get; set; }

		/// <summary>
		/// Gets or sets the switch.
		/// </summary>
		/// <value>The switch.</value>
		[JsonProperty("switch")]
		public Switch Switch { get; set; }

		/// <summary>
		/// Gets or sets the endpoint defenders.
		/// </summary>
		/// <value>The endpoint defenders.</value>
		[JsonProperty("endpointDefenders")]
		public List<EndpointDefender> EndpointDefenders { get; set; }

		/// <summary>
		/// Gets or sets the snmp devices.
		/// </summary>
		/// <value>The snmp devices.</value>
		[JsonProperty("snmpDevices")]
		public List<SnmpDevice> SnmpDevices { get; set; }

		/// <summary>
		/// Gets or sets the malware protections.
		/// </summary>
		/// <value>The malware protections.</value>
		[JsonProperty("malwareProtections")]
		public List<MalwareProtection> MalwareProtections { get; set; }

		/// <summary>
		/// Gets or sets the VMS services.
		/// </summary>
		/// <value>The VMS services.</value>
		[JsonProperty("vmsServices")]
		public List<VmsService> VmsServices { get; set; }

		/// <summary>
		/// Gets or sets the unit fields.
		/// </summary>
		/// <value>The unit fields.</value>
		[JsonProperty("unitFields")]
		public UnitFields UnitFields { get; set; }

		/// <summary>
		/// Gets or sets the updates.
		/// </summary>
		/// <value>The updates.</value>
		[JsonProperty("updates")]
		public List<Update> Updates { get; set; }

		public Unit()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Unit" /> class.
		/// </summary>
		/// <param name="unit">The unit.</param>
		public Unit(Unit unit)
		{
			// A null source leaves every member at its default, so the result matches a unit built
			// with the parameterless constructor.
			if(unit != null)
			{
				// Value-type and string members are assigned directly. Every property declared on
				// the class must be listed here or Clone will drop it.
				UnitId = unit.UnitId;
				UnitKey = unit.UnitKey;
				AccountId = unit.AccountId;
				Name = unit.Name;
				Status = unit.Status;
				StatusMessage = unit.StatusMessage;
				LocationId = unit.LocationId;
				Manufacturer = unit.Manufacturer;
				ModelName = unit.ModelName;
				SerialNumber = unit.SerialNumber;
				Type = unit.Type;
				SwitchType = unit.SwitchType;
				MachineName = unit.MachineName;
				OperatingSystem = unit.OperatingSystem;
				TimeZone = unit.TimeZone;
				LastBoot = unit.LastBoot;
				Bios = unit.Bios;
				OemStrings = unit.OemStrings;
				HasCylance = unit.HasCylance;
				ManufactureTimestamp = unit.ManufactureTimestamp;
				AssemblyTimestamp = unit.AssemblyTimestamp;
				WindowsImage = unit.WindowsImage;
				Monitor = unit.Monitor;
				SetupWizard = unit.SetupWizard;
				DotNetVersion = unit.DotNetVersion;
				PowershellVersion = unit.PowershellVersion;
				Vms = unit.Vms;
				LicenseName = unit.LicenseName;
				LicenseCustomer = unit.LicenseCustomer;
				LicenseDate = unit.LicenseDate;
				LicenseExpiration = unit.LicenseExpiration;
				LicenseFeatures = unit.LicenseFeatures;
				LicensePorts = unit.LicensePorts;
				LicensePortsUsed = unit.LicensePortsUsed;
				ServiceTag = unit.ServiceTag;
				TotalInputCurrent = unit.TotalInputCurrent;
				TotalPowerConsumption = unit.TotalPowerConsumption;
				LifetimePowerConsumption = unit.LifetimePowerConsumption;
				PowerUsageSummary = unit.PowerUsageSummary;
				PingTimestamp = unit.PingTimestamp;
				CreateTimestamp = unit.CreateTimestamp;
				UpdateTimestamp = unit.UpdateTimestamp;
				// Reference members are copied through their own Clone, so editing the copy's
				// Location, Memory, NICs, Switch or UnitFields leaves the source untouched.
				Location = unit.Location?.Clone();
				// ToList builds a new list holding the same element objects. Adding to or removing
				// from the copy's list leaves the source alone, but changing an element changes it
				// in both units. A null list stays null.
				Tags = unit.Tags?.ToList();
				Processors = unit.Processors?.ToList();
				Memory = unit.Memory?.Clone();
				PowerSupplies = unit.PowerSupplies?.ToList();
				Gpus = unit.Gpus?.ToList();
				Disks = unit.Disks?.ToList();
				Volumes = unit.Volumes?.ToList();
				RaidArrays = unit.RaidArrays?.ToList();
				Uplink1 = unit.Uplink1?.Clone();
				Uplink2 = unit.Uplink2?.Clone();
				Uplink2Fiber = unit.Uplink2Fiber?.Clone();
				Sfp1 = unit.Sfp1?.Clone();
				Sfp2 = unit.Sfp2?.Clone();
				Nics = unit.Nics?.ToList();
				Switch = unit.Switch?.Clone();
				EndpointDefenders = unit.EndpointDefenders?.ToList();
				SnmpDevices	= unit.SnmpDevices?.ToList();
				MalwareProtections = unit.MalwareProtections?.ToList();
				VmsServices = unit.VmsServices?.ToList();
				UnitFields = unit.UnitFields?.Clone();
				Updates = unit.Updates?.ToList();
			}
		}

		/// <summary>
		/// Gets a pretty <see cref="string" /> representation of this object.
		/// </summary>
		/// <returns>System.String.</returns>
		public virtual string ToPrettyString()
		{
			// Lines appear in a fixed order: identity, hardware, network, firmware and software,
			// licence and warranty dates, then services and updates.
			StringBuilder sb = new StringBuilder();

			// Every label is left-aligned in a 32-character column so that the values line up.
			// Labels must stay under 32 characters or the column shifts.
			sb.AppendLine($"{"Manufacturer:",-32}{Manufacturer}");
			sb.AppendLine($"{"Model name:",-32}{ModelName}");
			sb.AppendLine($"{"Serial number:",-32}{SerialNumber}");
			sb.AppendLine($"{"Type:",-32}{Type}");

			// None is the enum's "no switch" value and is left out of the summary.
			if(SwitchType != SwitchType.None)
			{
				sb.AppendLine($"{"Switch Type:",-32}{SwitchType}");
			}

			if(!String.IsNullOrEmpty(ServiceTag))
			{
				sb.AppendLine($"{"Service tag:",-32}{ServiceTag}");
			}

			// Checks the name through a null Location so that a missing location or an empty name
			// both skip the line.
			if(!String.IsNullOrEmpty(Location?.Name))
			{
				sb.AppendLine($"{"Location:",-32}{Location.Name}");
			}

			if(Processors != null)
			{
				foreach(var processor in Processors)
				{
					sb.AppendLine($"{"Processor:",-32}{processor.Name} ({processor.PhysicalCores} cores)");
				}
			}

			if(Memory != null)
			{
				// The per-module size is Capacity divided by Quantity using long division, so
				// 34359738368 with Quantity 2 prints "32.0 GB (2 x 16.0 GB)". A Quantity of zero
				// prints a per-module size of "0.0 B".
				sb.AppendLine($"{"Memory:",-32}{ConvertCapacity(Memory.Capacity)} ({Memory.Quantity} x {ConvertCapacity(Memory.Quantity != 0 ? Memory.Capacity / Memory.Quantity : 0)})");
			}

			if(PowerSupplies != null)
			{
				foreach(var powerSupply in PowerSupplies)
				{
					sb.AppendLine($"{"Power supply:",-32}{powerSupply.Name} - {powerSupply.OutputWatts}W - {powerSupply.Manufacturer} {powerSupply.ModelName} [{powerSupply.SerialNumber} / {powerSupply.Firmware}]");
				}
			}

			if(Gpus != null)
			{
				foreach(var gpu in Gpus)
				{
					sb.AppendLine($"{"GPU:",-32}{gpu.Name} ({ConvertCapacity(gpu.Memory)}) [{gpu.Resolution}]");
				}
			}

			if(Disks != null)
			{
				foreach(var disk in Disks)
				{
					sb.AppendLine($"{"Disk:",-32}[{disk.Bay} - {disk.Type}] {disk.ModelName} ({ConvertCapacity(disk.Capacity)}) [{disk.SerialNumber} / {disk.Firmware}]");
				}
			}

			if(Volumes != null)
			{
				foreach(var volume in Volumes)
				{
					sb.AppendLine($"{"Volume:",-32}{volume.Name} ({ConvertCapacity(volume.Capacity)})");
				}
			}

			if(RaidArrays != null)
			{
				foreach(var raidArray in RaidArrays)
				{
					sb.AppendLine($"{"RAID:",-32}[{raidArray.Type}] {raidArray.Name} ({ConvertCapacity(raidArray.Capacity)}) [{raidArray.Controller}]");
				}
			}

			if(Uplink1 != null)
			{
				sb.AppendLine($"{"NIC:",-32}{Uplink1.Name} ({Uplink1.MacAddress})");
			}

			if(Uplink2 != null)
			{
				sb.AppendLine($"{"NIC:",-32}{Uplink2.Name} ({Uplink2.MacAddress})");
			}

			if(Uplink2Fiber != null)
			{
				sb.AppendLine($"{"NIC:",-32}{Uplink2Fiber.Name} ({Uplink2Fiber.MacAddress})");
			}

			if(Sfp1 != null)
			{
				sb.AppendLine($"{"NIC:",-32}{Sfp1.Name} ({Sfp1.MacAddress})");
			}

			if(Sfp2 != null)
			{
				sb.AppendLine($"{"NIC:",-32}{Sfp2.Name} ({Sfp2.MacAddress})");
			}

			if(Switch != null)
			{
				// A null IsLicensed prints as False.
				sb.AppendLine($"{"Switch:",-32}{Switch.Name} -- {Switch.ModelName} / {Switch.SerialNumber} - {Switch.Firmware} ({Switch.IPAddress} / {Switch.SubnetMask}) ({Switch.MaximumPoEPower}w) [{Switch.FirmwareLicenseFeatures}] [Licensed: {Switch.IsLicensed ?? false}]");
			}

			if(EndpointDefenders != null)
			{
				foreach(var endpointDefender in EndpointDefenders)
				{
					sb.AppendLine($"{"EndpointDefender:",-32}{endpointDefender.Name} -- {endpointDefender.ModelName} / {endpointDefender.SerialNumber} - {endpointDefender.Firmware} ({endpointDefender.IPAddress} / {endpointDefender.SubnetMask}) ({endpointDefender.MaximumPoEPower}w) [{endpointDefender.FirmwareLicenseFeatures}] [Licensed: {endpointDefender.IsLicensed ?? false}]");
				}
			}

			sb.AppendLine($"{"BIOS:",-32}{Bios}");

			if(!String.IsNullOrEmpty(OemStrings))
			{
				// Each comma-separated entry gets its own numbered line, with the number
				// right-aligned in two characters. Empty entries between commas are kept and
				// numbered too.
				List<string> entries = new List<string>(OemStrings.Split(','));

				for(int i = 0; i < entries.Count; i++)
				{
					sb.AppendLine($"{"OEM strings:",-32}[{i + 1,2}] {entries[i]}");
				}
			}

			if(!String.IsNullOrEmpty(OperatingSystem))
			{
				sb.AppendLine($"{"Operating system:",-32}{OperatingSystem}");
			}

			if(!String.IsNullOrEmpty(WindowsImage))
			{
				sb.AppendLine($"{"Windows image:",-32}{WindowsImage}");
			}

			if(!String.IsNullOrEmpty(Monitor))
			{
				// Monitor line appends LicenseFeatures in brackets only when they are non-empty.
				if(!String.IsNullOrEmpty(LicenseFeatures))
				{
					sb.AppendLine($"{"Monitor version:",-32}v{Monitor} [{LicenseFeatures}]");
				}
				else
				{
					sb.AppendLine($"{"Monitor version:",-32}v{Monitor}");
				}
			}

			if(!String.IsNullOrEmpty(SetupWizard))
			{
				sb.AppendLine($"{"SetupWizard version:",-32}v{SetupWizard}");
			}

			sb.AppendLine($"{"Cylance:",-32}{HasCylance}");

			if(!String.IsNullOrEmpty(LicenseName))
			{
				// LicenseFeatures is shown in parentheses even when empty, so the result can read
				// "Name ()".
				string features = LicenseName + " (" + LicenseFeatures + ")";

				if(LicensePorts.HasValue)
				{
					features += $" [{LicensePorts}]";
				}

				if(LicenseExpiration.HasValue)
				{
					features += $" [{LicenseExpiration}]";
				}

				sb.AppendLine($"{"License:",-32}{features}");
			}

			// Always printed, with an empty value when null, unlike the optional lines above.
			sb.AppendLine($"{"Assembly timestamp:",-32}{AssemblyTimestamp}");
			// Falls back to the UnitFields copy when the unit's own timestamp is null. The line is
			// always printed, even when both are null, and then it has an empty value.
			sb.AppendLine($"{"Manufacture timestamp:",-32}{ManufactureTimestamp ?? UnitFields?.ManufactureTimestamp}");

			if(UnitFields?.ActivationTimestamp.HasValue == true)
			{
				sb.AppendLine($"{"Activation timestamp:",-32}{UnitFields.ActivationTimestamp}");
			}

			if(UnitFields?.RegistrationTimestamp.HasValue == true)
			{
				sb.AppendLine($"{"Registration timestamp:",-32}{UnitFields.RegistrationTimestamp}");
			}

			if(UnitFields?.WarrantyExpiration.HasValue == true || UnitFields?.OverrideWarrantyExpiration.HasValue == true)
			{
				// An override date wins over the reported one whenever it is set. Either date
				// being present is enough to print the line.
				sb.AppendLine($"{"Warranty expiration:",-32}{UnitFields?.OverrideWarrantyExpiration ?? UnitFields.WarrantyExpiration}");
			}

			if(UnitFields?.ApplianceDefenseExpiration.HasValue == true || UnitFields?.OverrideApplianceDefenseExpiration.HasValue == true)
			{
				// Same precedence as warranty: the override expiration replaces the reported one
				// when present.
				sb.AppendLine($"{"ApplianceDefense expiration:",-32}{UnitFields?.OverrideApplianceDefenseExpiration ?? UnitFields.ApplianceDefenseExpiration}");
			}

			// Unlike the other optional fields, this line always appears, with "Not Available"
			// when the version is null, empty or whitespace.
			sb.AppendLine($"{"Powershell Version:", -32}{(!string.IsNullOrWhiteSpace(PowershellVersion) ? PowershellVersion : "Not Available")}");
			
			if(MalwareProtections != null)
			{
				foreach(var malwareProtections in MalwareProtections)
				{
					sb.AppendLine($"{"Malware Protection:",-32}{malwareProtections}");
				}
			}

			if(VmsServices != null)
			{
				foreach(var vmsService in VmsServices)
				{
					sb.AppendLine($"{"VMS Service:",-32}{vmsService.Name} - {vmsService.ProductName} {vmsService.ProductVersion} ({vmsService.VmsServiceType}) - {vmsService.MachineName} [{vmsService.Hostname}]");

					// The code null-checks VmsServices but not the RecordingServers, Cameras or
					// CameraStreams of each service. A null list there throws
					// NullReferenceException.
					foreach(var recordingServer in vmsService.RecordingServers)
					{
						sb.AppendLine($"{"  Recording Server:",-32}{recordingServer.Name} - {recordingServer.Hostname} / {recordingServer.IPAddress} - Storage used: {ConvertCapacity(recordingServer.StorageUsed)} / {ConvertCapacity(recordingServer.StorageCapacity)}");
					}

					foreach(var camera in vmsService.Cameras)
					{
						sb.AppendLine($"{"  Camera:",-32}{camera.Name} [Channel {camera.Channel}] - {camera.ModelName} [{camera.SerialNumber} / {camera.FirmwareVersion}] - {camera.Address} / {camera.MacAddress} / {camera.Username} - Enabled: {camera.Enabled} / Record enabled: {camera.RecordingEnabled}");
					}

					foreach(var cameraStream in vmsService.CameraStreams)
					{
						// A stream whose CameraKey matches no camera in the same service prints an
						// empty camera name. If several cameras share a key, the first one is
						// used.
						sb.AppendLine($"{"  Camera Stream:",-32}{cameraStream.Name} [Camera: {vmsService.Cameras.FirstOrDefault(c => c.CameraKey == cameraStream.CameraKey)?.Name}] - {cameraStream.FramesPerSecond}fps @ {cameraStream.Resolution} - Profile: {cameraStream.ProfileName} / Codec: {cameraStream.Codec} - Record enabled: {cameraStream.RecordEnabled}");
					}
				}
			}

			if(Updates != null)
			{
				// Updates are sorted by category and then severity before grouping, so groups
				// appear in the order in which each UpdateType is first met in that sort. Grouping
				// is by the UpdateType reference unless that type overrides equality. Updates
				// without a type sort first and share one group whose heading name is empty.
				foreach(var update in Updates.OrderBy(u => u.UpdateType?.Category).ThenBy(u => u.UpdateType?.Severity).GroupBy(u => u.UpdateType))
				{
					// Count() enumerates the group once more. The titles below are printed in the
					// sorted order.
					sb.AppendLine($"{"Update:",-32}{update.Key?.Name} ({update.Count()})");

					foreach(var update2 in update)
					{
						sb.AppendLine($"{"",-32}  {update2.Title}");
					}
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Returns a <see cref="String" /> that represents this instance.
		/// </summary>
		/// <returns>A <see cref="String" /> that represents this instance.</returns>
		public override string ToString()
		{
			// The short form holds only identity fields. Use ToPrettyString for the inventory.
			return $"[{UnitId}] [{UnitKey}] {Name}";
		}

		/// <summary>
		/// Clones this instance.
		/// </summary>
		/// <returns>A new Unit</returns>
		public virtual Unit Clone()
		{
			// Goes through the copy constructor, so its copying rules apply here too.
			return new Unit(this);
		}

		/// <summary>
		/// The explicit interface method returns the same typed copy for callers that use
		/// ICloneable.
		/// </summary>
		object ICloneable.Clone()
		{
			return this.Clone();
		}

		/// <summary>
		/// Formats a byte count with the largest unit from B to TB that keeps the value at or below
		/// 1024, one decimal place. For example, 5368709120 becomes "5.0 GB" (5368709120 / 1024 /
		/// 1024 / 1024), and 1024 stays "1,024.0 B" because the loop only divides while the value
		/// is strictly greater than 1024.
		/// </summary>
		private string ConvertCapacity(long capacity)
		{
			string[] postfix = new String[] { "B", "KB", "MB", "GB", "TB" };

			int index = 0;
			double value = capacity;

			// The index bound stops at TB, so larger values stay in TB with a growing number, such
			// as "2,048.0 TB". Zero and negative inputs never enter the loop and are printed in
			// bytes.
			while(value > 1024 && index < postfix.Length - 1)
			{
				value /= 1024;
				index++;
			}

			// The loop already keeps index below postfix.Length, so this clamp never changes the
			// value.
			index = Math.Min(index, postfix.Length);

			return string.Format("{0:#,##0.0} {1}", value, postfix[index]);
		}
	}
}
