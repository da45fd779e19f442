/*
 * An exception for failed switch commands that can carry an optional integer status code. The
 * status-taking constructors first chain to the matching message or inner-exception form and then
 * store the code.
 */
using System;

namespace Valrator.Libraries.Switch.Bridge
{
    public class SwitchCommandException : Exception
    {
        /// <summary>
        /// Stays null unless one of the status-taking constructors was used, so callers must check
        /// HasValue before reading it.
        /// </summary>
        private readonly int? status;
        public int? Status => status;

        public SwitchCommandException() : base()
        {
        }

        public SwitchCommandException(string message) : base(message)
        {
        }

        public SwitchCommandException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public SwitchCommandException(int status) : this()
        {
            this.status = status;
        }

        public SwitchCommandException(int status, string message) : this(message)
        {
            this.status = status;
        }

        public SwitchCommandException(int status, string message, Exception innerException) : this(message, innerException)
        {
            this.status = status;
        }
    }
}
