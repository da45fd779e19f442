/*
 * Runs a PowerShell script or command in one of three hosts: an in-process default, an
 * out-of-process runspace started from a 64-bit-redirected executable path, or an in-process
 * runspace preloaded with module manifests. Both public Invoke overloads funnel into the private
 * Invoke, which builds one command or script, attaches its argument and parameters, runs it
 * synchronously, and writes output, stream messages and errors into the ExecutionLine's Result.
 * Dispose releases the PowerShell object, the runspace and the process instance, in that order.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Text;

namespace Valrator.Libraries.Powershell
{
    public class PSInstance : IDisposable
    {
        /// <summary>
        /// Set only on the 64-bit path; runspace is also set on the module path, and both stay null
        /// on the default path, which is why Dispose uses null-conditional calls.
        /// </summary>
        private PowerShellProcessInstance pspi;
        private Runspace runspace;
        private PowerShell instance;

        #region - CTOR -

        /// <summary>
        /// New PowerShell Instance without custom Modules
        /// </summary>
        /// <param name="tryX64">Boolean value to try x64</param>
        public PSInstance(bool tryX64 = true)
        {
            // The parameter defaults to true here, so a parameterless constructor goes out of
            // process, while the PSUtility overloads default tryX64 to false.
            if (tryX64)
            {
                this.TryCreateX64Runspace();
                return;
            }

            this.CreateDefaultRunspace();
        }

        /// <summary>
        /// Create a PowerShell Instance with custom PowerShell Modules
        /// </summary>
        /// <param name="psModuleFolders">Folders searched for psd1 module files</param>
        public PSInstance(string[] psModuleFolders)
        {
            // An empty array also raises ArgumentNullException, not ArgumentException.
            if (psModuleFolders == null || !psModuleFolders.Any()) { throw new ArgumentNullException(nameof(psModuleFolders)); }
            this.CreateCustomRunspace(psModuleFolders);
        }

        #endregion

        #region - Public Invoke Methods -

        /// <summary>
        /// Invoke Script or Command
        /// </summary>
        /// <param name="commandText">Script / Command</param>
        /// <param name="executionType">Script or Command</param>
        public ExecutionLine Invoke(string commandText, ExecutionType executionType = ExecutionType.Script, string commandArguments = null, Hashtable commandParams = null)
        {
            var executionLine = new ExecutionLine(commandText, commandArguments, commandParams);
            this.Invoke(executionType, executionLine);
            return executionLine;
        }

        /// <summary>
        /// Invoke Execution ExecutionLine
        /// </summary>
        /// <param name="executionLine">ExecutionLine</param>
        /// <param name="executionType">Script or Command</param>
        public void Invoke(ExecutionLine executionLine, ExecutionType executionType = ExecutionType.Script)
        {
            this.Invoke(executionType, executionLine);
        }

        #endregion

        #region - Private Methods -

        private void CreateDefaultRunspace()
        {
            this.instance = PowerShell.Create();
        }

        private void TryCreateX64Runspace()
        {
            this.pspi = new PowerShellProcessInstance();
            // A 32-bit process sees its PowerShell under SysWOW64; Windows resolves the sysnative
            // alias to the 64-bit System32, so "C:\Windows\SysWOW64\..." becomes
            // "c:\windows\sysnative\..." and launches 64-bit PowerShell. A path without that
            // segment is only lowercased.
            this.pspi.Process.StartInfo.FileName = this.pspi.Process.StartInfo.FileName.ToLowerInvariant()
                                                                                        .Replace("\\syswow64\\", "\\sysnative\\");

            this.runspace = RunspaceFactory.CreateOutOfProcessRunspace(null, this.pspi);
            // The runspace is opened before being attached, so the pipeline can run in it right
            // away.
            this.runspace.Open();
            this.instance = PowerShell.Create();
            this.instance.Runspace = runspace;
        }

        private void CreateCustomRunspace(string[] psmoduleFolders)
        {
            var iss = InitialSessionState.CreateDefault();
            // Imports this library's own assembly as a module, in addition to the .psd1 files
            // found below.
            iss.ImportPSModule(new[] { System.Reflection.Assembly.GetExecutingAssembly().Location });

            foreach (var folder in psmoduleFolders)
            {
                // Folders are searched recursively; a folder that does not exist makes
                // Directory.GetFiles throw, and the exception escapes the constructor.
                foreach (var psmodule in Directory.GetFiles(folder, "*.psd1", SearchOption.AllDirectories))
                {
                    iss.ImportPSModule(new[] { psmodule });
                }
            }

            this.runspace = RunspaceFactory.CreateRunspace(iss);
            this.runspace.Open();
            this.instance = PowerShell.Create();
            this.instance.Runspace = runspace;
        }

        private void Invoke(ExecutionType executionType, ExecutionLine executionLine)
        {
            try
            {
                var outputMessages = new StringBuilder();
                // Information records are written whole through ToString, while the verbose, debug
                // and warning records below contribute only their Message text.
                this.instance.Streams.Information.DataAdded += (sender, e) =>
                {
                    var record = ((PSDataCollection<InformationRecord>)sender)[e.Index];
                    if (record?.MessageData != null) { outputMessages.AppendLine(record.ToString()); }
                };

                // One local handler serves three streams; T must match each stream's record type,
                // because sender is cast to PSDataCollection<T>.
                void DataAddedHandler<T>(object sender, DataAddedEventArgs e) where T : InformationalRecord
                {
                    var record = ((PSDataCollection<T>)sender)[e.Index];
                    if (!string.IsNullOrEmpty(record.Message)) { outputMessages.AppendLine(record.Message); }
                }
                this.instance.Streams.Verbose.DataAdded += DataAddedHandler<VerboseRecord>;
                this.instance.Streams.Debug.DataAdded += DataAddedHandler<DebugRecord>;
                this.instance.Streams.Warning.DataAdded += DataAddedHandler<WarningRecord>;

                // Removes commands left from an earlier call, so a reused instance runs only this
                // line.
                this.instance.Commands.Clear();
                switch (executionType)
                {
                    case ExecutionType.Command:
                        this.instance.AddCommand(executionLine.ExecutableValue);
                        break;

                    // Because default shares the Script case, any unlisted enum value runs as a
                    // script.
                    default:
                    case ExecutionType.Script:
                        this.instance.AddScript(executionLine.ExecutableValue);
                        break;
                }

                if (!string.IsNullOrEmpty(executionLine.Arguments))
                {
                    // The whole Arguments string is passed as one positional argument and is not
                    // split.
                    this.instance.AddArgument(executionLine.Arguments);
                }

                //Add Parameters
                if (executionLine.Parameters?.Count > 0)
                {
                    foreach (DictionaryEntry parameter in executionLine.Parameters)
                    {
                        // Keys are converted to strings; values are passed with their own types.
                        this.instance.AddParameter(parameter.Key.ToString(), parameter.Value);
                    }
                }

                //Invoke and Get Results
                var asyncResult = this.instance.BeginInvoke();
                // EndInvoke blocks until the pipeline finishes. A terminating error thrown here
                // skips the remaining steps and goes to the catch block, leaving HasCompleted
                // false.
                executionLine.Result.Output = this.instance.EndInvoke(asyncResult).ToList();
                executionLine.Result.OutputMessages = outputMessages.ToString();

                // Non-terminating errors do not throw; they only set HadErrors and are collected
                // from the error stream.
                if (this.instance.HadErrors)
                {
                    executionLine.Result.Error = true;
                    executionLine.Result.Errors = this.instance.Streams.Error.ReadAll().ToList();
                }

                executionLine.Result.HasCompleted = true;
            }
            catch (Exception ex)
            {
                executionLine.Result.Error = true;
                // Appends to the Errors list that ExecutionResult initializes, using a fresh GUID
                // as the error id. Output keeps whatever value it had before.
                executionLine.Result.Errors.Add(new ErrorRecord(ex, Guid.NewGuid().ToString(), ErrorCategory.NotSpecified, null));
            }
        }
        #endregion

        #region - Dispose -

        public void Dispose()
        {
            this.instance?.Dispose();
            this.runspace?.Dispose();
            this.pspi?.Dispose();
            GC.SuppressFinalize(this);
        }

        #endregion

    }

    #region - Enums -
    public enum ExecutionType { Command, Script }
    #endregion
}
