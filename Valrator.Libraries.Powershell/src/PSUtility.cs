using System.Collections;

namespace Valrator.Libraries.Powershell
{
    /// <summary>
    /// Each static call creates a fresh instance, runs once and disposes it, so no state or
    /// handlers carry over between calls.
    /// </summary>
    public class PSUtility
    {
        #region - Methods -

        /// <summary>
        /// Invoke Scrip or Command
        /// </summary>
        /// <param name="commandText">Script or Command</param>
        /// <param name="executionType">Script or Command</param>
        /// <param name="tryX64">Using tryX64 will ensure x64 is used if possible</param>
        public static ExecutionLine Invoke(string commandText, ExecutionType executionType = ExecutionType.Script, string arguments = null, Hashtable parameters = null, bool tryX64 = false)
        {
            var executionLine = new ExecutionLine(commandText, arguments, parameters);
            // The result is read from the passed line, which stays usable after the instance is
            // disposed.
            using (var instance = new PSInstance(tryX64)) { instance.Invoke(executionLine, executionType); return executionLine; }
        }

        /// <summary>
        /// Invoke Script or Funtion with custom powershell modules
        /// </summary>
        /// <param name="psmoduleFolders">Powershell module folders</param>
        /// <param name="commandText">Script or Command</param>
        /// <param name="executionType">Script or Command</param>
        public static ExecutionLine Invoke(string[] psmoduleFolders, string commandText, ExecutionType executionType = ExecutionType.Script, string arguments = null, Hashtable parameters = null)
        {
            var executionLine = new ExecutionLine(commandText, arguments, parameters);
            using (var instance = new PSInstance(psmoduleFolders)) { instance.Invoke(executionLine, executionType); return executionLine; }
        }

        /// <summary>
        /// Invoke with execution line
        /// </summary>
        /// <param name="executionLine">Execution Line</param>
        /// <param name="executionType">Script or command</param>
        /// <param name="tryX64">tryX64 first - this will ensure a x64 run when possible</param>
        public static void Invoke(ExecutionLine executionLine, ExecutionType executionType = ExecutionType.Script, bool tryX64 = false)
        {
            // Defaults to false here while the instance constructor defaults to true, so callers
            // get the in-process shell unless they ask for x64.
            using (var instance = new PSInstance(tryX64)) { instance.Invoke(executionLine, executionType); }
        }

        /// <param name="psmoduleFolders">Folder with .PSD1 powrshell module files</param>
        public static void Invoke(string[] psmoduleFolders, ExecutionLine executionLine, ExecutionType executionType = ExecutionType.Script)
        {
            // Module folders take the custom runspace path; the x64 helper process is not used
            // with them.
            using (var instance = new PSInstance(psmoduleFolders)) { instance.Invoke(executionLine, executionType); }
        }

        #endregion

    }
}
