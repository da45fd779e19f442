/*
 * LLDP value sets: LldpSysCap decodes the first octet of a system-capabilities bit string, highest
 * bit first, and LldpChassisIdSubtype numbers the ways a chassis id is encoded.
 */
using System;

namespace Valrator.Libraries.Snmp.Model
{
    [Flags]
    public enum LldpSysCap : byte
    {
        other = 0x80,
        repeater = 0x40,
        bridge = 0x20,
        accessPoint = 0x10,
        router = 0x08,
        telephone = 0x04,
        docsisCableDevice = 0x02,
        stationOnly = 0x01
    }

    public enum LldpChassisIdSubtype
    {
        chassisComponent = 1,
        interfaceAlias = 2,
        portComponent = 3,
        macAddress = 4,
        networkAddress = 5,
        interfaceName = 6,
        local = 7
    }
}
