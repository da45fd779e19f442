/*
 * Numeric interface-type and port-status values to compare against IF-MIB readings.
 */
using Lextm.SharpSnmpLib;

namespace Valrator.Libraries.Snmp.Model
{
    public enum SnmpInterfaceType
    {
        ethernetCsmacd = 6
    }

    public enum SnmpPortStatus
    {
        up = 1,
        down = 2,
        testing = 3
    }
}
