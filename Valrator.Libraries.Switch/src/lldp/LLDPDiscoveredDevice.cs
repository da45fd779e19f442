/*
 * Holds LLDP neighbor details (port, system description, capability flags, chassis ID subtype,
 * key) on top of the base discovered-device data; ToString returns the inherited SystemName.
 */
using System.Net.NetworkInformation;
using Valrator.Libraries.Switch.Discovery;
namespace Valrator.Libraries.Switch.Lldp
{
    public class LldpDiscoveredDevice : BaseDiscoveredDevice
    {
        public string PortDescription { get; set; }
        public string SystemDescription { get; set; }
        public string PortName { get; set; }
        public bool IsNetworkBridge { get; set; }
        public bool IsTelephone { get; set; }
        /// <summary>
        /// Nullable, so an unset subtype stays distinct from any numeric value, including zero.
        /// </summary>
        public int? ChassisIdSubType {get; set; }
        public byte[] RsaPublicKey {get;set;}
        public override string ToString()
        {
            return SystemName;
        }
    }
}
