/*
 * Resolves which physical network adapter fills each uplink slot (two uplinks plus a fiber/admin
 * slot) for the running unit type, by matching fragments of NetworkInterface.Description and, on
 * some hardware, ordering by description or MAC address. Each public method checks the unit type
 * first and, for some types, a hardware platform query, then asks GetAllNetworkInterfaces for a
 * fresh snapshot of adapters. A match goes to GetNicFromInterface. No match goes to GetDisabledNic
 * with the expected description, so the slot is still reported. A unit type with no branch returns
 * null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.Model;

namespace Valrator.Libraries.Monitoring.Services
{
    public partial class DeviceService : UnitPipelineServiceBase, IDeviceService
    {
        /// <summary>
        /// Each branch passes the same pipeLocation, so every result is tagged "Uplink1". Branches
        /// that use SingleOrDefault throw InvalidOperationException if more than one adapter
        /// matches. Branches that use FirstOrDefault take the first match.
        /// </summary>
        public Nic GetUplink1(UnitType unitType, SwitchType? switchType)
        {
            const string pipeLocation = "Uplink1";
            const string namePrefix = "Internal - CPU to Switch";
            if (unitType == UnitType.Later_2025_Hardened)
            {
                NetworkInterface uplink1 = null; 
                // string.Contains is ordinal and case-sensitive, so the fragment must match the
                // reported description exactly in case.
                IList<NetworkInterface> intelI225V = NetworkInterface.GetAllNetworkInterfaces().Where(n => n.Description.Contains("I225-V")).ToList();

                // PhysicalAddress.ToString gives uppercase hex with no separators, so StartsWith
                // compares the leading characters of the raw address. The count decides which end
                // of the address ordering this slot takes, and GetUplink2 uses the opposite end in
                // each case. For example, with two matches "246081000001" and "246081000002", the
                // count is 2, so this slot takes "...01" and GetUplink2 takes "...02".
                if (intelI225V.Count(n => n.GetPhysicalAddress().ToString().StartsWith("246081")) > 1)
                {
                    uplink1 = intelI225V.OrderBy(n => n.GetPhysicalAddress().ToString()).FirstOrDefault();
                }
                else
                {
                    // With at most one prefixed address, the highest address is taken instead. For
                    // example, with "246081AAAAAA" and "0A0000000000", this slot takes
                    // "246081AAAAAA" and GetUplink2 takes "0A0000000000".
                    uplink1 = intelI225V.OrderByDescending(n => n.GetPhysicalAddress().ToString()).FirstOrDefault();      
                }
                

                // Check if the interface is null
                if (uplink1 == null)
                {
                    return GetDisabledNic(pipeLocation, namePrefix + " (Intel(R) Ethernet Controller I225-V #2)", "Intel(R) Ethernet Controller I225-V #2");
                }
                

                return GetNicFromInterface(pipeLocation, namePrefix + " (" + uplink1.Description + ")",
                    uplink1);
            }

            // If switchType is null or None, this branch is skipped. No later branch matches this
            // unit type, so the method falls through to return null.
            if (unitType == UnitType.Later_2021_Hardened && switchType.HasValue && switchType != SwitchType.None)
            {
                // Rugged units of this type carry a different adapter from non-rugged ones, so the
                // description fragment searched depends on this check.
                if (UnitUtility.IsRugged())
                {
                    var uplink1Rugged = NetworkInterface.GetAllNetworkInterfaces()
                        .SingleOrDefault(n => n.Description.Contains("I210 Gigabit Network"));

                    // Check if the interface is null
                    if (uplink1Rugged == null)
                    {
                        return GetDisabledNic(pipeLocation, namePrefix + " (Intel(R) I210 Gigabit Network Connection)", "Intel(R) I210 Gigabit Network Connection");
                    }
                    
                    return GetNicFromInterface(pipeLocation, namePrefix + " (" + uplink1Rugged.Description + ")",
                        uplink1Rugged);
                }

                var uplink1LatestRugged = NetworkInterface.GetAllNetworkInterfaces()
                    .SingleOrDefault(n => n.Description.Contains("I211"));

                // Check if the interface is null
                if (uplink1LatestRugged == null)
                {
                    return GetDisabledNic(pipeLocation, namePrefix + " (Intel(R) I211 Gigabit Network Connection)", "Intel(R) I211 Gigabit Network Connection");
                }
                
                return GetNicFromInterface(pipeLocation, namePrefix + " (" + uplink1LatestRugged.Description + ")",
                    uplink1LatestRugged);
            }

            if (unitType == UnitType.Later_2020_Hardened)
            {
                if (UnitUtility.GetDellPlatform() == DellPlatform.R350_XE)
                {
                    // Ordering by description makes the pick repeatable. "X" sorts before "X #2"
                    // because it is a prefix of it. So this slot gets the unnumbered adapter, and
                    // GetUplink2 uses Skip(1) to get the "#2" one.
                    var uplink1R350 = NetworkInterface.GetAllNetworkInterfaces()
                        .Where(n => n.Description.Contains("Intel(R) I350 Gigabit Network Connection"))
                        .OrderBy(n => n.Description).FirstOrDefault();

                    // Check if the interface is null
                    if (uplink1R350 == null)
                    {
                        return GetDisabledNic(pipeLocation, "Uplink 1", "Intel(R) I350 Gigabit Network Connection");
                    }
                    
                    return GetNicFromInterface(pipeLocation, "Uplink 1", uplink1R350);
                }

                // Same first-by-description rule as the branch above, applied to a different
                // adapter family on other platforms of this unit type.
                var lanLom1 = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.Description.Contains("Broadcom NetXtreme Gigabit Ethernet"))
                    .OrderBy(n => n.Description).FirstOrDefault();

                // Check if the interface is null
                if (lanLom1 == null)
                {
                    return GetDisabledNic(pipeLocation, "Uplink 1", "Broadcom NetXtreme Gigabit Ethernet");
                }
                
                return GetNicFromInterface(pipeLocation, "Uplink 1", lanLom1);
            }

            if (unitType == UnitType.Later_2023)
            {
                // The first of the matching ports in description order becomes uplink 1.
                // GetUplink2 skips one to take the next.
                var puzzle = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.Description.Contains("Intel(R) Ethernet Connection X722 for 10GBASE-T"))
                    .OrderBy(n => n.Description).FirstOrDefault();

                // Check if the interface is null
                if (puzzle == null)
                {
                    return GetDisabledNic(pipeLocation, "Uplink 1", "Intel(R) Ethernet Connection X722 for 10GBASE-T");
                }
                
                return GetNicFromInterface(pipeLocation, "Uplink 1", puzzle);
            }

            if (unitType == UnitType.Later_2024_Hardened)
            {
                var dellPlatform = UnitUtility.GetDellPlatform();
                // Edge_XR11 and Edge_XR12_XR4510c share one adapter here. Edge_XE3 and
                // Later_Edge_XE3 share another below. GetUplink2 splits the XE3 variants apart.
                if (dellPlatform is DellPlatform.Edge_XR11 or DellPlatform.Edge_XR12_XR4510c)
                {
                    var uplink1Edge = NetworkInterface.GetAllNetworkInterfaces()
                        .SingleOrDefault(n => n.Description.Contains("Realtek PCIe GbE Family Controller"));

                    // Check if the interface is null
                    if (uplink1Edge == null)
                    {
                        return GetDisabledNic(pipeLocation, "Uplink 1", "Realtek PCIe GbE Family Controller");
                    }
                    
                    return GetNicFromInterface(pipeLocation, "Uplink 1", uplink1Edge);
                }

                if (dellPlatform is DellPlatform.Edge_XE3 or DellPlatform.Later_Edge_XE3)
                {
                    var uplink1XE3 = NetworkInterface.GetAllNetworkInterfaces()
                        .SingleOrDefault(n => n.Description.Contains("I219-LM"));

                    // Check if the interface is null
                    if (uplink1XE3 == null)
                    {
                        return GetDisabledNic(pipeLocation, "Uplink 1", "Intel(R) Ethernet Connection I219-LM");
                    }
                    
                    return GetNicFromInterface(pipeLocation, "Uplink 1", uplink1XE3);
                }

                // Any other platform of this unit type falls back to the first entry of
                // GetGenericNics. GetUplink2 takes its second entry. If the sequence is empty, the
                // result is null rather than a disabled placeholder.
                return GetGenericNics().FirstOrDefault();
            }

            if (unitType == UnitType.Original_2020_Hardened)
            {
                // SingleOrDefault throws if two adapter descriptions contain this fragment.
                var uplink1 = NetworkInterface.GetAllNetworkInterfaces()
                    .SingleOrDefault(n => n.Description.Contains("82579LM"));

                // Check if the interface is null
                if (uplink1 == null)
                {
                    return GetDisabledNic(pipeLocation, "Uplink 1", "Intel(R) 82579LM Gigabit Network Connection");
                }
                
                return GetNicFromInterface(pipeLocation, "Uplink 1", uplink1);
            }

            // Unit types with no branch, including Later_2021_Hardened without a usable
            // switchType, get null. Callers must handle that.
            return null;
        }

        /// <summary>
        /// Mirrors GetUplink1 branch for branch, but usually takes the second candidate (Skip(1))
        /// or a different description fragment. Unlike GetUplink1, it takes no switchType, so
        /// Later_2021_Hardened always resolves here.
        /// </summary>
        public Nic GetUplink2(UnitType unitType)
        {
            const string pipeLocation = "Uplink2";
            const string namePrefix = "U2 Uplink";
            if (unitType == UnitType.Later_2025_Hardened)
            {
                NetworkInterface uplink1 = null;
                IList<NetworkInterface> intelI225V = NetworkInterface.GetAllNetworkInterfaces().Where(n => n.Description.Contains("I225-V")).ToList();

                // Same prefix count as GetUplink1, but the two orderings are swapped, so the two
                // uplinks take opposite ends of the MAC ordering.
                if (intelI225V.Count(n => n.GetPhysicalAddress().ToString().StartsWith("246081")) > 1)
                {
                    uplink1 = intelI225V.OrderByDescending(n => n.GetPhysicalAddress().ToString()).FirstOrDefault();
                }
                else
                {
                    uplink1 = intelI225V.OrderBy(n => n.GetPhysicalAddress().ToString()).FirstOrDefault();
                }
                

                // Check if the interface is null
                if (uplink1 == null)
                {
                    return GetDisabledNic(pipeLocation, namePrefix + " (Intel(R) Ethernet Controller I225-V)", "Intel(R) Ethernet Controller I225-V");
                }
                

                return GetNicFromInterface(pipeLocation, namePrefix + " (" + uplink1.Description + ")",
                    uplink1);
            }
            if (unitType == UnitType.Later_2021_Hardened)
            {
                // FirstOrDefault tolerates several matching adapters, unlike the SingleOrDefault
                // branches, and takes the first one enumerated.
                var uplink2Rugged = NetworkInterface.GetAllNetworkInterfaces()
                    .FirstOrDefault(n => n.Description.Contains("I217"));

                // Check if the interface is null
                if (uplink2Rugged == null)
                {
                    return GetDisabledNic(pipeLocation, namePrefix + " (Intel(R) Ethernet Connection I217-LM)", 
                        "Intel(R) Ethernet Connection I217-LM");
                }
                
                return GetNicFromInterface(pipeLocation, namePrefix + " (" + uplink2Rugged.Description + ")",
                    uplink2Rugged);
            }

            if (unitType == UnitType.Later_2020_Hardened)
            {
                if (UnitUtility.GetDellPlatform() == DellPlatform.R350_XE)
                {
                    // Skip(1) after ordering by description takes the second matching adapter.
                    // With only one match the result is null, and a disabled "#2" entry is
                    // returned.
                    var uplink2R350 = NetworkInterface.GetAllNetworkInterfaces()
                        .Where(n => n.Description.Contains("Intel(R) I350 Gigabit Network Connection"))
                        .OrderBy(n => n.Description).Skip(1).FirstOrDefault();

                    // Check if the interface is null
                    if (uplink2R350 == null)
                    {
                        return GetDisabledNic(pipeLocation, "Uplink 2", "Intel(R) I350 Gigabit Network Connection #2");
                    }
                    
                    return GetNicFromInterface(pipeLocation, "Uplink 2", uplink2R350);
                }

                // Second adapter by description order. It pairs with the first one chosen in
                // GetUplink1.
                var lanLom2 = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.Description.Contains("Broadcom NetXtreme Gigabit Ethernet"))
                    .OrderBy(n => n.Description).Skip(1).FirstOrDefault();

                // Check if the interface is null
                if (lanLom2 == null)
                {
                    return GetDisabledNic(pipeLocation, "Uplink 2", "Broadcom NetXtreme Gigabit Ethernet #2");
                }
                
                return GetNicFromInterface(pipeLocation, "Uplink 2", lanLom2);
            }

            if (unitType == UnitType.Later_2023)
            {
                // Second port by description order. With fewer than two matches, the disabled
                // branch below is used.
                var puzzle = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.Description.Contains("Intel(R) Ethernet Connection X722 for 10GBASE-T"))
                    .OrderBy(n => n.Description).Skip(1).FirstOrDefault();

                // Check if the interface is null
                if (puzzle == null)
                {
                    return GetDisabledNic(pipeLocation, "Uplink 2", "Intel(R) Ethernet Connection X722 for 10GBASE-T #2");
                }
                
                return GetNicFromInterface(pipeLocation, "Uplink 2", puzzle);
            }

            if (unitType == UnitType.Later_2024_Hardened)
            {
                var dellPlatform = UnitUtility.GetDellPlatform();

                // Edge_XE3 and Later_Edge_XE3 carry different second adapters, so they are tested
                // separately. Edge XR platforms fall through to the generic list.
                if (dellPlatform == DellPlatform.Edge_XE3)
                {
                    var uplink2Edge = NetworkInterface.GetAllNetworkInterfaces()
                        .SingleOrDefault(n => n.Description.Contains("Aquantia AQtion 10Gbit Network Adapter"));

                    // Check if the interface is null
                    if (uplink2Edge == null)
                    {
                        return GetDisabledNic(pipeLocation, "Uplink 2", "Aquantia AQtion 10Gbit Network Adapter");
                    }
                    
                    return GetNicFromInterface(pipeLocation, "Uplink 2", uplink2Edge);
                }

                if (dellPlatform == DellPlatform.Later_Edge_XE3)
                {
                    var uplink2XE3 = NetworkInterface.GetAllNetworkInterfaces()
                        .SingleOrDefault(n => n.Description.Contains("Intel(R) Ethernet Network Adapter I225-T1"));

                    // Check if the interface is null
                    if (uplink2XE3 == null)
                    {
                        return GetDisabledNic(pipeLocation, "Uplink 2", "Intel(R) Ethernet Network Adapter I225-T1");
                    }
                    
                    return GetNicFromInterface(pipeLocation, "Uplink 2", uplink2XE3);
                }

                // Second entry of GetGenericNics, pairing with FirstOrDefault in GetUplink1. The
                // result is null when fewer than two entries exist.
                return GetGenericNics().Skip(1).FirstOrDefault();
            }

            if (unitType == UnitType.Original_2020_Hardened)
            {
                // Matches any description containing the fragment. SingleOrDefault throws if two
                // adapters match.
                var uplink2 = NetworkInterface.GetAllNetworkInterfaces()
                    .SingleOrDefault(n => n.Description.Contains("Realtek"));

                // Check if the interface is null
                if (uplink2 == null)
                {
                    return GetDisabledNic(pipeLocation, "Uplink 2", "Realtek PCIe GBE Family Controller");
                }
                
                return GetNicFromInterface(pipeLocation, "Uplink 2", uplink2);
            }

            // Unit types without a second uplink branch return null.
            return null;
        }

        /// <summary>
        /// Only two unit types have this slot. For Later_2025_Hardened it holds an admin uplink
        /// rather than a fiber port, yet it is still reported under the "Uplink2Fiber" location.
        /// </summary>
        public Nic GetUplink2Fiber(UnitType unitType)
        {
            const string pipeLocation = "Uplink2Fiber";
            if (unitType == UnitType.Later_2025_Hardened)
            {
                // SingleOrDefault throws if more than one adapter description contains this
                // fragment.
                var adminUplink = NetworkInterface.GetAllNetworkInterfaces()
                    .SingleOrDefault(n => n.Description.Contains("I219-LM"));

                // Check if the interface is null
                if (adminUplink == null)
                {
                    return GetDisabledNic(pipeLocation, "Admin Uplink (Intel(R) Ethernet Connection I219)", "Intel(R) Ethernet Connection I219");
                }
                
                return GetNicFromInterface(pipeLocation, "Admin Uplink (" + adminUplink.Description + ")",
                    adminUplink);
            }
            if (unitType == UnitType.Later_2021_Hardened)
            {
                // FirstOrDefault accepts several fiber matches and takes the first one enumerated.
                var uplink2Fiber = NetworkInterface.GetAllNetworkInterfaces()
                    .FirstOrDefault(n => n.Description.Contains("I210 Gigabit Fiber"));

                // Check if the interface is null
                if (uplink2Fiber == null)
                {
                    return GetDisabledNic(pipeLocation, "SFP2 (Intel(R) I210 Gigabit Fiber Network Connection)", "Intel(R) I210 Gigabit Fiber Network Connection");
                }
                
                return GetNicFromInterface(pipeLocation, "SFP2 (" + uplink2Fiber.Description + ")",
                    uplink2Fiber);
            }

            // All other unit types return null, because they have no fiber or admin slot.
            return null;
        }
    }
}
