using System;
using System.Collections.Generic;

namespace Valrator.Libraries.CoreFramework
{
    public static class ExceptionHelper
    {
        /// <summary>
        /// The messages of the exception and of its inner exceptions, outermost first.
        /// </summary>
        public static string GetExceptionMessages(this Exception exception)
        {
            var messages = new List<string>();
            for (var current = exception; current != null; current = current.InnerException)
            {
                messages.Add(current.Message);
            }

            return string.Join(" :: ", messages);
        }
    }
}
