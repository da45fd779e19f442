using System;
using System.Reflection;


[System.CodeDom.Compiler.GeneratedCodeAttribute("Nerdbank.GitVersioning.Tasks", "3.4.255.64262")]
[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute()]
internal static partial class ThisAssembly {
    /// <summary>
    /// The Git commit ID from which this assembly was built.
    /// </summary>
    internal const string GitCommitId = "807e0020d1769c8460894b9ef6b3d0589f54ed0d";

    /// <summary>
    /// The Git commit date from which this assembly was built.
    /// </summary>
    internal static readonly global::System.DateTime GitCommitDate = new global::System.DateTime(638041367480000000L, global::System.DateTimeKind.Utc);

    /// <summary>
    /// The version number according to Git version height and the HEAD reference.
    /// Also includes any "-suffix" prerelease portion defined in a version.json file.
    /// </summary>
    internal const string AssemblyInformationalVersion = "4.1.4+807e0020d1";

    /// <summary>
    /// The .NET compliant version number, derived from <see cref="AssemblyInformationalVersion" />.
    /// Contains only the major.minor.build portion of the version number. May contain a revision number.
    /// </summary>
    internal const string AssemblyVersion = "4.1.4.11";

    /// <summary>
    /// The fully-expanded version number for the AssemblyFileVersion from the version.json settings.
    /// </summary>
    internal const string AssemblyFileVersion = "4.1.4.11";

    /// <summary>
    /// The configuration with which the assembly was built.
    /// </summary>
    internal const string AssemblyConfiguration = "Release";

    /// <summary>
    /// A value indicating whether the version.json includes a prerelease suffix. All public releases should have none.
    /// </summary>
    internal const bool IsPrerelease = false;

    /// <summary>
    /// A value indicating whether all commits since the last version height increment were all on a publicly available branch.
    /// </summary>
    internal const bool IsPublicRelease = true;

    /// <summary>
    /// The AssemblyName of the compilation.
    /// </summary>
    internal const string AssemblyName = "Valrator.Libraries.Model";

    /// <summary>
    /// The AssemblyTitle of the compilation.
    /// </summary>
    internal const string AssemblyTitle = "Valrator.Libraries.Model";

    /// <summary>
    /// The RootNamespace of the compilation.
    /// </summary>
    internal const string RootNamespace = "Valrator.Libraries.Model";
}
