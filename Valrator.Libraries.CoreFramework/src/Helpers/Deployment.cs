/*
 * Names the deployment targets; each EnumMember attribute keeps the serialized text equal to the
 * member's own name.
 */
using System.Runtime.Serialization;

namespace Valrator.Libraries.CoreFramework.Helpers
{
    public enum Deployment
    {
        [EnumMember(Value = "Cloud")]
        Cloud,
        [EnumMember(Value = "OnPrem")]
        OnPrem,
        [EnumMember(Value = "All")]
        All,
        [EnumMember(Value = "None")]
        None
    }
}
