/// <summary>
/// The ThisAssembly class.
/// </summary>
[System.CodeDom.Compiler.GeneratedCode("Nerdbank.GitVersioning.Tasks", "3.4.255.64262")]
[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
internal static class ThisAssembly
{
    internal const string AssemblyConfiguration = "Release";
    internal const string AssemblyFileVersion = "4.1.4.11";
    internal const string AssemblyInformationalVersion = "4.1.4+807e0020d1";
    internal const string AssemblyName = "Valrator.Libraries.Snmp";
    internal const string AssemblyTitle = "Valrator.Libraries.Snmp";
    internal const string AssemblyVersion = "4.1.4.11";
    internal const string GitCommitId = "807e0020d1769c8460894b9ef6b3d0589f54ed0d";
    internal const bool IsPrerelease = false;
    internal const bool IsPublicRelease = true;
    internal const string RootNamespace = "Valrator.Libraries.Snmp";
    internal static readonly global::System.DateTime GitCommitDate = new global::System.DateTime(638041367480000000L, global::System.DateTimeKind.Utc);
}
