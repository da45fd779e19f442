#pragma warning disable 1591
namespace Valrator.Libraries.Core.Licensing
{
    /// <summary>
    /// Names of the licensed features, as listed in License.Features. The first feature also
    /// names the license ("Monitor License").
    /// </summary>
    public static class Features
    {
        public static readonly string Monitor = "Monitor";
    }
}
#pragma warning restore 1591
