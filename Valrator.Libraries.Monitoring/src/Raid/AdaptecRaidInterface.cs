using Valrator.Libraries.Model;
using Valrator.Libraries.CoreFramework;
using System.Collections.Generic;
using System.Linq;

namespace Valrator.Libraries.Monitoring.Raid
{
	public class AdaptecRaidInterface : IRaidInterface
	{
		private static readonly Logger log = Logger.GetCurrentClassLogger();

		/// <summary>
		/// Cached for the whole process after the first check. There is no lock, so simultaneous
		/// first calls may each query the controller.
		/// </summary>
		private static bool? controllerExists = null;
		public static bool ControllerExists
		{
			get
			{
				if (controllerExists == null)
					return (bool)(controllerExists = CheckControllerExists());
				else
					return (bool)controllerExists;
			}
		}

		/// <summary>
		/// Always queries the controller and bypasses the cache.
		/// </summary>
		public static bool CheckControllerExists()
		{
			return ArcconfWrapper.GetControllerCount() > 0;
		}

		bool IRaidInterface.ControllerExists => AdaptecRaidInterface.ControllerExists;
		bool IRaidInterface.CheckControllerExists() => AdaptecRaidInterface.CheckControllerExists();


		/// <summary>
		/// Gets info about RAID arrays.
		/// </summary>
		/// <returns>A list of RAID arrays.</returns>
		public List<RaidArray> GetRaidArrays()
		{
			// Without a controller an empty list is returned and arcconf is not queried.
			if (!ControllerExists)
				return new List<RaidArray>();


			var contInfo = ArcconfWrapper.GetControllerInfo();
			var arrayInfo = ArcconfWrapper.GetLogicalDeviceInfo();

			// Size is taken as megabytes from its first token and turned into bytes, e.g. "2 MB"
			// gives 2097152. A missing Size gives 0, and a non-numeric first token throws
			// FormatException.
			return arrayInfo.Values.Select(arrayProps => new RaidArray()
			{
				RaidArrayKey = arrayProps.TryGetValue("Logical Device name"),
				Name = arrayProps.TryGetValue("Logical Device name"),
				Status = MapRaidArrayStatus(arrayProps.TryGetValue("Status of Logical Device")),
				StatusMessage = arrayProps.TryGetValue("Status of Logical Device"),
				Controller = contInfo.TryGetValue("Controller Model") + " (" + contInfo.TryGetValue("Controller Serial Number") + ") [" + contInfo.TryGetValue("Firmware") + "]",
				Type = MapRaidArrayType(arrayProps.TryGetValue("RAID level")),
				Capacity = long.Parse((arrayProps.TryGetValue("Size") ?? "0").Split(' ')[0]) * 1024 * 1024
			}).ToList();
		}


		/// <summary>
		/// Gets info about physical disks.
		/// </summary>
		/// <returns>A list of physical disks.</returns>
		public List<Disk> GetDisks()
		{
			if (!ControllerExists)
				return new List<Disk>();


			var diskInfo = ArcconfWrapper.GetPhysicalDeviceInfo();
			var smartInfo = ArcconfWrapper.GetSmartAttributes();

			// Entries without a serial number are skipped, so only devices that report one become
			// disks.
			return diskInfo.Values
				.Where(diskProps => !string.IsNullOrEmpty(diskProps.TryGetValue("Serial number")))
				.Select(diskProps => new Disk()
				{
					DiskKey = diskProps.TryGetValue("Serial number"),
					Name = diskProps.TryGetValue("Model"),
					Status = MapDiskStatus(diskProps.TryGetValue("State")),
					StatusMessage = diskProps.TryGetValue("State"),
					Bay = MapDriveBay(diskProps.TryGetValue("Reported Channel,Device(T:L)")),
					Type = DiskType.Hdd,
					Capacity = long.Parse((diskProps.TryGetValue("Total Size") ?? "0").Split(' ')[0]) * 1024 * 1024,
					ModelName = diskProps.TryGetValue("Model"),
					SerialNumber = diskProps.TryGetValue("Serial number"),
					Firmware = diskProps.TryGetValue("Firmware"),
					SmartData = smartInfo.TryGetValue(MapDriveBay(diskProps.TryGetValue("Reported Channel,Device(T:L)")) - 1, out var smartData) ? smartData : smartData
				}).ToList();
		}

		/// <summary>
		/// Gets the SMART attributes for the specified disk.
		/// </summary>
		/// <param name="disk">The disk to retrieve SMART attributes for.</param>
		/// <returns>A list of SMART attributes.</returns>
		public List<SmartAttribute> GetSmartAttributes(Disk disk)
		{
			var smartInfo = ArcconfWrapper.GetSmartAttributes();
			return smartInfo.TryGetValue(disk.Bay - 1, out var smartData) ? smartData : new List<SmartAttribute>();
		}

		/// <summary>
		/// Any status not listed, including null, is reported as Normal.
		/// </summary>
		RaidArrayStatus MapRaidArrayStatus(string arrayStatus)
		{
			// Strip out text in parentheses as it contains additional info relating to various status codes (e.g. ERR and SCSI Sense Key).
			string status = arrayStatus?.Split('(').First();

			switch (status)
			{
				case "Optimal":
					return RaidArrayStatus.Normal;
				case "Degraded":
				case "Interim Recovery":
					return RaidArrayStatus.Degraded;
				case "Rebuilding":
					return RaidArrayStatus.Rebuilding;
				case "Failed":
					return RaidArrayStatus.Broken;
				default:
					return RaidArrayStatus.Normal;
			}
		}

		/// <summary>
		/// Only exact "Online", "Rebuilding" and "Failed" are recognised; everything else,
		/// including null, is OK.
		/// </summary>
		DiskStatus MapDiskStatus(string diskStatus)
		{
			switch (diskStatus)
			{
				case "Online":
					return DiskStatus.OK;
				case "Rebuilding":
					return DiskStatus.Rebuilding;
				case "Failed":
					return DiskStatus.Failed;
				default:
					return DiskStatus.OK;
			}
		}

		/// <summary>
		/// Matches the RAID level text exactly; any other level, or null, is Unknown.
		/// </summary>
		RaidArrayType MapRaidArrayType(string raidType)
		{
			switch (raidType)
			{
				case "0":
					return RaidArrayType.Raid0;
				case "1":
					return RaidArrayType.Raid1;
				case "5":
					return RaidArrayType.Raid5;
				case "6":
					return RaidArrayType.Raid6;
				case "10":
					return RaidArrayType.Raid10;
				default:
					return RaidArrayType.Unknown;
			}
		}

		/// <summary>
		/// Takes the device number after the comma and makes it one-based, e.g. "0,3(3:0)" gives 4.
		/// A null or malformed value throws.
		/// </summary>
		int MapDriveBay(string channel)
		{
			return int.Parse(channel.Split(',', '(')[1]) + 1;
		}
	}
}
