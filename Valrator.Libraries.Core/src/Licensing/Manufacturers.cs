/*
 * Holds the manufacturer string that new licenses default to.
 */
#pragma warning disable 1591
namespace Valrator.Libraries.Core.Licensing
{
    public static class Manufacturers
    {
        public static readonly string ValratorTechnologiesInc = "Valrator Technologies, Inc.";
    }
}
#pragma warning restore 1591
