/*
 * ExecutionLine carries the text to run and its inputs to PSInstance.Invoke, which fills in the
 * ExecutionResult. ConcatExceptionMessages then flattens the collected errors into text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.Text;

namespace Valrator.Libraries.Powershell
{
    public class ExecutionLine
    {
        public string ExecutableValue { get; set; }

        public string Arguments { get; set; }

        public Hashtable Parameters { get; set; } = new Hashtable();

        public ExecutionResult Result { get; set; } = new ExecutionResult();

        public ExecutionLine(string executableValue, string arguments = null, Hashtable parameters = null)
        {
            this.ExecutableValue = executableValue;

            // Empty arguments stay null, so PSInstance skips AddArgument.
            if (!string.IsNullOrEmpty(arguments))
            {
                this.Arguments = arguments;
            }

            // A null or empty table keeps the default empty Hashtable, so the constructor never
            // leaves Parameters null.
            if (parameters != null && parameters.Count > 0)
            {
                this.Parameters = parameters;
            }
        }
    }

    public class ExecutionResult
    {
        public bool HasCompleted { get; set; }

        /// <summary>
        /// Stays null until a run reaches EndInvoke without throwing.
        /// </summary>
        public List<PSObject> Output { get; set; }

        public List<ErrorRecord> Errors { get; set; } = new List<ErrorRecord>();

        public string OutputMessages { get; set; }

        public bool Error { get; set; }

        public string ConcatExceptionMessages()
        {
            // Returns null rather than an empty string when there are no errors.
            if (this.Errors == null || !this.Errors.Any()) { return null; }

            var sb = new StringBuilder();
            foreach (var ex in this.Errors)
            {
                // A blank message falls back to the full exception text; errors "A" and "B" give
                // "A", newline, "B", newline.
                var message = !string.IsNullOrWhiteSpace(ex.Exception.Message) ? ex.Exception.Message : ex.Exception.ToString();
                sb.AppendLine(message);
            }

            return sb.ToString();
        }
    }
}
