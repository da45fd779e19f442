using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using Valrator.Libraries.CoreFramework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Valrator.Libraries.Snmp.SnmpModelAccess
{
    /// <summary>
    /// Reads switch settings through this model's MIB names, each scalar addressed by a fixed
    /// instance suffix.
    /// </summary>
    class CNGE11FX3TX8MSPOE_ModelAccess : SnmpModelAccess
    {
        public override string GetIpv4Mask()
        {

            var oid = new Variable(_mibReference.GetOid("CNGE11FX3TX8MSPOE::IpConfigInterfacesIpv4PrefixSize.1"));
            var result = GetSnmpGauge32(oid);

            if (result != null)
            {
                // Sets the top "result" bits of the mask in network order, e.g. prefix 25 gives
                // 255.255.255.128.
                var mask = new byte[4];
                for (int i = 0; i < result; i++)
                {
                    mask[i / 8] |= (byte)(0x80 >> (i % 8));
                }

                return new IPAddress(mask).ToString();
            }
            return null;
        }

        public override string GetFirmwareVersion()
        {
            var oid = new Variable(_mibReference.GetOid("CNGE11FX3TX8MSPOE::FirmwareStatusImageVersion.1"));

            return GetSnmpString(oid);
        }

        public override bool? GetDhcpServerEnabled()
        {
            var oid = new Variable(_mibReference.GetOid("CNGE11FX3TX8MSPOE::DhcpServerConfigGlobalsMode.0"));
            var result = GetSnmpInteger(oid);
            if (result.HasValue)
            {
                // Only mode 1 counts as enabled; any other value reads as disabled.
                return (result.Value == 1) ? true : false;
            }
            return null;
        }

        public override string GetIpType()
        {
            var oid = new Variable(_mibReference.GetOid("CNGE11FX3TX8MSPOE::IpStatusInterfacesDhcpClientV4State.1"));
            var result = GetSnmpObject(oid);
            if (result != null)
            {
                // A missing DHCP client state instance is taken to mean the interface is
                // statically addressed.
                return (result.Data.TypeCode == Lextm.SharpSnmpLib.SnmpType.NoSuchInstance) ? "static" : "dhcp";
            }

            return null;
        }

        public override string GetDnsServer()
        {
            var oid = new Variable(_mibReference.GetOid("CNGE11FX3TX8MSPOE::DnsConfigServersStaticIpAddress.0"));
            var value = GetSnmpString(oid);

            // The agent reports this literal text when no DNS server is configured; it is mapped
            // to null.
            return (value == "<no-address>") ? null : value;
        }

        public override string GetGateway()
        {

            ObjectIdentifier oid = _mibReference.GetOid("CNGE11FX3TX8MSPOE::IpStatusRoutesIpv4DerivedNextHopInterface");
            var vars = new List<Variable>();
            SnmpWalkRequest(_snmpVersion, _receiver, _credential1, _credential2, _credential3, _hashMethod, _privacyMethod, oid, vars, SnmpTimeout, WalkMode.WithinSubtree);
            foreach (var variable in vars)
            {
                var varNumeric = variable.Id.ToNumerical();
                var oidNumeric = oid.ToNumerical();
                // The route is encoded in the index: one byte per sub-identifier after the column
                // OID, holding the destination, prefix length and next hop.
                var bytes = varNumeric.Skip(oidNumeric.Length).Select(x => (byte)x).ToArray();

                var addr = new IPAddress(BitConverter.ToUInt32(bytes, 0));
                if (addr.Equals(IPAddress.Any) && bytes[4] == 0x0)
                {
                    return new IPAddress(BitConverter.ToUInt32(bytes, 5)).ToString();
                }
            }
            return null;
        }
    }
}
