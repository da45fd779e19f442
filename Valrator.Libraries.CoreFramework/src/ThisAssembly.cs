#nullable enable
#pragma warning disable SA1310 // Field names must not contain underscore
namespace Valrator.Libraries.CoreFramework
{
    using System;
    [System.CodeDom.Compiler.GeneratedCode("Nerdbank.GitVersioning.Tasks", "3.4.255.64262")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    internal static class ThisAssembly
    {
        /// <summary>
        /// The commit id that produced this assembly.
        /// </summary>
        internal const string GitCommitId = "807e0020d1769c8460894b9ef6b3d0589f54ed0d";
        /// <summary>
        /// The date that the commit was made that produced this assembly.
        /// </summary>
        internal static readonly System.DateTime GitCommitDate = new System.DateTime(638041367480000000, System.DateTimeKind.Utc);
        /// <summary>
        /// The 'informational version' of this assembly.
        /// </summary>
        internal const string AssemblyInformationalVersion = "4.1.4+807e0020d1";
        /// <summary>
        /// The version of the file.
        /// </summary>
        internal const string AssemblyFileVersion = "4.1.4.11";
        /// <summary>
        /// The Assembly configuration.
        /// </summary>
        internal const string AssemblyConfiguration = "Release";
        /// <summary>
        /// The name of the assembly.
        /// </summary>
        internal const string AssemblyName = "Valrator.Libraries.CoreFramework";
        /// <summary>
        /// The (possibly truncated) version of the assembly that would be considered a breaking change from older builds.
        /// </summary>
        internal const string AssemblyVersion = "4.1.4.11";
        /// <summary>
        /// The title of the assembly (typically project name).
        /// </summary>
        internal const string AssemblyTitle = "Valrator.Libraries.CoreFramework";
        /// <summary>
        /// The root namespace for all source code files in this project.
        /// </summary>
        internal const string RootNamespace = "Valrator.Libraries.CoreFramework";
        /// <summary>
        /// A value indicating whether this assembly is built using publicly available source.
        /// </summary>
        internal const bool IsPublicRelease = true;
        /// <summary>
        /// A value indicating whether this build was produced from a commit with no unstable code or settings.
        /// </summary>
        internal const bool IsPrerelease = false;
    }
}
