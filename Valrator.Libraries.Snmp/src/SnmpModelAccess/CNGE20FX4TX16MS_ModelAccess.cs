using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.Model;
using System;
using System.Collections.Generic;

namespace Valrator.Libraries.Snmp.SnmpModelAccess
{
    /// <summary>
    /// Builds the bridge MAC table from four parallel MIB columns that share the same row index.
    /// </summary>
    class CNGE20FX4TX16MS_ModelAccess : SnmpModelAccess
    {
        public override void GetMacTable(List<BridgeMacTableEntry> macTable)
        {

            var vars = new List<Variable>();
            var macDictionary = new Dictionary<int, BridgeMacTableEntry>();

            var oid = _mibReference.GetOid("CNGE20FX4TX16MS::macAddressInfoMAC");
            SnmpWalkRequest(_snmpVersion, _receiver, _credential1, _credential2, _credential3, _hashMethod, _privacyMethod, oid, vars, SnmpTimeout, WalkMode.WithinSubtree);
            foreach (var variable in vars)
            {
                var item = new BridgeMacTableEntry();

                var variableNumeric = variable.Id.ToNumerical();
                var oidNumeric = oid.ToNumerical();
                // The row index is the first sub-identifier after the column OID, e.g. column
                // ...1.3 with variable ...1.3.7 gives row 7.
                var index = (int)variableNumeric[oidNumeric.Length];

                // Colons are stripped so the address is stored as plain hex digits.
                item.FdbAddress = variable.Data.ToString().Replace(":", "");
                // The MAC column defines which rows exist; later columns only fill rows already
                // present.
                macDictionary[index] = item;
            }

            vars.Clear();
            oid = _mibReference.GetOid("CNGE20FX4TX16MS::macAddressInfoVlan");
            SnmpWalkRequest(_snmpVersion, _receiver, _credential1, _credential2, _credential3, _hashMethod, _privacyMethod, oid, vars, SnmpTimeout, WalkMode.WithinSubtree);
            foreach (var variable in vars)
            {
                var variableNumeric = variable.Id.ToNumerical();
                var oidNumeric = oid.ToNumerical();
                var index = (int)variableNumeric[oidNumeric.Length];
                // Rows seen only in later columns are ignored rather than creating entries without
                // an address.
                if (macDictionary.ContainsKey(index))
                {
                    macDictionary[index].VlanId = ((Integer32)variable.Data).ToInt32();
                }
            }


            vars.Clear();
            oid = _mibReference.GetOid("CNGE20FX4TX16MS::macAddressInfoPort");
            SnmpWalkRequest(_snmpVersion, _receiver, _credential1, _credential2, _credential3, _hashMethod, _privacyMethod, oid, vars, SnmpTimeout, WalkMode.WithinSubtree);
            foreach (var variable in vars)
            {
                var variableNumeric = variable.Id.ToNumerical();
                var oidNumeric = oid.ToNumerical();
                var index = (int)variableNumeric[oidNumeric.Length];
                if (macDictionary.ContainsKey(index))
                {
                    // Port values carry a "GE" prefix; Int32.Parse throws if anything non-numeric
                    // remains after removing it.
                    var v = variable.Data.ToString().Replace("GE", "");
                    macDictionary[index].IfIndex = Int32.Parse(v);
                }
            }

            vars.Clear();
            oid = _mibReference.GetOid("CNGE20FX4TX16MS::macAddressInfoType");
            SnmpWalkRequest(_snmpVersion, _receiver, _credential1, _credential2, _credential3, _hashMethod, _privacyMethod, oid, vars, SnmpTimeout, WalkMode.WithinSubtree);
            foreach (var variable in vars)
            {
                var variableNumeric = variable.Id.ToNumerical();
                var oidNumeric = oid.ToNumerical();
                var index = (int)variableNumeric[oidNumeric.Length];
                if (macDictionary.ContainsKey(index))
                {
                    var v = ((Integer32)variable.Data).ToInt32();
                    // Type 2 maps to status 3 and every other type to status 1.
                    macDictionary[index].FdbStatus = (v == 2) ? 3 : 1;
                }
            }


            // Rows are appended in dictionary order, not sorted by index.
            macTable.AddRange(macDictionary.Values);
        }
    }
}
