namespace Valrator.Libraries.Snmp.SnmpModelAccess
{
    /// <summary>
    /// Adds no overrides, so every read uses the base SnmpModelAccess behaviour.
    /// </summary>
    class SG350_10P_ModelAccess : SnmpModelAccess
    {
    }
}
