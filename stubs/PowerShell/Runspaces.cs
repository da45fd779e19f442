// Stand-in for System.Management.Automation (see System.Management.Automation.csproj): runspaces. Every runspace
// runs its commands in-process over the same state file; the out-of-process helper is described, never started.
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace System.Management.Automation.Runspaces
{
    public class Runspace : IDisposable
    {
        internal Runspace(IEnumerable<string> modules) { Modules = new List<string>(modules); }

        internal List<string> Modules { get; }

        public void Open() { }

        public void Dispose() { }
    }

    public static class RunspaceFactory
    {
        public static Runspace CreateRunspace(InitialSessionState initialSessionState)
        {
            return new Runspace(initialSessionState.Modules);
        }

        /// <summary>
        /// Starts no helper process and ignores both arguments, unlike PowerShell, which launches
        /// the process when the runspace opens.
        /// </summary>
        public static Runspace CreateOutOfProcessRunspace(TypeTable typeTable, PowerShellProcessInstance processInstance)
        {
            return new Runspace(new string[0]);
        }
    }

    public class InitialSessionState
    {
        internal List<string> Modules { get; } = new List<string>();

        public static InitialSessionState CreateDefault() { return new InitialSessionState(); }

        public void ImportPSModule(string[] name) { Modules.AddRange(name); }
    }

    public sealed class TypeTable { }
}

namespace System.Management.Automation
{
    /// <summary>The helper shell process of an out-of-process runspace.</summary>
    public sealed class PowerShellProcessInstance : IDisposable
    {
        public PowerShellProcessInstance()
        {
            Process = new Process { StartInfo = new ProcessStartInfo(Path.Combine(Environment.SystemDirectory, "WindowsPowerShell", "v1.0", "powershell.exe")) };
        }

        public Process Process { get; }

        public void Dispose() { Process.Dispose(); }
    }
}
