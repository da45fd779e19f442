/*
 * Contract for loading MIB files and translating between MIB object names and numeric OIDs.
 */
using Lextm.SharpSnmpLib;

namespace Valrator.Libraries.Snmp
{
    public interface IOidReferenceService
    {
        void LoadModelMib(string oidRoot);
        ObjectIdentifier GetOid(string name);
        string GetName(ObjectIdentifier oid);
    }
}
