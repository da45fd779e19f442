using System.Collections.Generic;
using Valrator.Libraries.Model;

namespace Valrator.Libraries.Monitoring.Raid
{
    /// <summary>
    /// One kind of RAID controller: whether it is present, its arrays, its member disks and their
    /// SMART attributes.
    /// </summary>
    public interface IRaidInterface
    {
        bool ControllerExists { get; }
        bool CheckControllerExists();
        List<RaidArray> GetRaidArrays();
        List<Disk> GetDisks();
        List<SmartAttribute> GetSmartAttributes(Disk disk);
    }
}
