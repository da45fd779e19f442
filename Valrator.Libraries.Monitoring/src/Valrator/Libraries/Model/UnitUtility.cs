using System;
using System.Collections.Generic;
using System.Linq;
using Valrator.Libraries.CoreFramework.Helpers;

namespace Valrator.Libraries.Model
{
    /// <summary>
    /// The identity of the machine the agent runs on, read from WMI (SMBIOS) through WmiUtility:
    /// manufacturer and model from Win32_ComputerSystem, serial number (the Dell service tag on
    /// Dell machines) from Win32_BIOS, machine id from Win32_ComputerSystemProduct.UUID. The unit
    /// type is the Win32_ComputerSystem OEM string that names a UnitType, written when the unit was
    /// built; a machine without one is a plain Server.
    /// </summary>
    public static class UnitUtility
    {
        private const string DellManufacturer = "Dell";

        /// <summary>
        /// Model names of the Dell platforms, matched as parts of the Win32_ComputerSystem model.
        /// </summary>
        private static readonly (string Model, DellPlatform Platform)[] DellPlatformModels =
        {
            ("Edge Gateway 3000", DellPlatform.EdgeGateway3000),
            ("Edge Gateway 5000", DellPlatform.EdgeGateway5000),
            ("Edge Gateway 5100", DellPlatform.EdgeGateway5100),
            ("XE3", DellPlatform.Edge_XE3),
            ("XR11", DellPlatform.Edge_XR11),
            ("XR12", DellPlatform.Edge_XR12_XR4510c),
            ("XR4510c", DellPlatform.Edge_XR12_XR4510c),
            ("R350", DellPlatform.R350_XE),
            ("R650xs", DellPlatform.R650xs),
            ("T350", DellPlatform.T350),
            ("T550", DellPlatform.T550),
        };

        public static UnitType GetUnitType()
        {
            var oemStrings = GetValue("Win32_ComputerSystem", "OEMStringArray") as string[] ?? new string[0];
            foreach (var oemString in oemStrings.Where(s => !string.IsNullOrWhiteSpace(s)))
            {
                // Only names count, so numbered Dell entries such as "1[0A5C]" never match.
                if (Enum.GetNames(typeof(UnitType)).Contains(oemString.Trim()))
                {
                    return (UnitType)Enum.Parse(typeof(UnitType), oemString.Trim());
                }
            }
            return UnitType.Server;
        }

        public static string GetManufacturer() => (GetValue("Win32_ComputerSystem", "Manufacturer") as string)?.Trim();

        public static string GetModelName() => (GetValue("Win32_ComputerSystem", "Model") as string)?.Trim();

        public static string GetSerialNumber() => (GetValue("Win32_BIOS", "SerialNumber") as string)?.Trim();

        /// <summary>
        /// SMBIOS holds no manufacture date, so none is known.
        /// </summary>
        public static DateTime? GetManufactureTimestamp() => null;

        public static bool IsDellPlatform() => GetDellPlatform() != null;

        /// <summary>
        /// Null when the machine is not one of the Dell platforms.
        /// </summary>
        public static DellPlatform? GetDellPlatform()
        {
            if ((GetManufacturer() ?? string.Empty).IndexOf(DellManufacturer, StringComparison.OrdinalIgnoreCase) < 0)
            {
                return null;
            }

            var model = GetModelName() ?? string.Empty;
            foreach (var (dellModel, platform) in DellPlatformModels)
            {
                if (model.IndexOf(dellModel, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return platform;
                }
            }
            return null;
        }

        /// <summary>
        /// Dell writes the service tag into the SMBIOS serial number.
        /// </summary>
        public static string GetDellServiceTag() => IsDellPlatform() ? GetSerialNumber() : null;

        /// <summary>
        /// The built-in switch follows from the unit type.
        /// </summary>
        public static SwitchType GetSwitchType()
        {
            switch (GetUnitType())
            {
                case UnitType.MPRO:
                case UnitType.MediaPCAppliance:
                    return SwitchType.MPro;
                case UnitType.Peach:
                case UnitType.SdCore17:
                    return SwitchType.Peach;
                case UnitType.MediaBlackBox:
                    return SwitchType.BlackBox;
                case UnitType.ServerSwitchIQ:
                case UnitType.ServerSwitchIQ2G:
                    return SwitchType.Managed;
                default:
                    return SwitchType.None;
            }
        }

        /// <summary>
        /// The SMBIOS system UUID; Guid.Empty when there is none.
        /// </summary>
        public static Guid GetMachineId()
        {
            return Guid.TryParse(GetValue("Win32_ComputerSystemProduct", "UUID") as string, out var machineId) ? machineId : Guid.Empty;
        }

        /// <summary>
        /// Rugged models carry the word in their model name.
        /// </summary>
        public static bool IsRugged() => GetModelName()?.IndexOf("Rugged", StringComparison.OrdinalIgnoreCase) >= 0;

        private static object GetValue(string wmiClass, string propertyName)
        {
            try
            {
                return WmiUtility.GetWmiProperty(wmiClass, propertyName).Value;
            }
            catch (KeyNotFoundException)
            {
                // The class has no instance on this machine.
                return null;
            }
        }
    }
}
