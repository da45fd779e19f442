using System;

namespace Valrator.Libraries.CoreFramework.Exceptions
{
    /// <summary>
    /// A remote service answered that it is unavailable (HTTP 503).
    /// </summary>
    public class ServiceUnavailableException : Exception
    {
        public ServiceUnavailableException(string message)
            : base(message)
        {
        }
    }
}
