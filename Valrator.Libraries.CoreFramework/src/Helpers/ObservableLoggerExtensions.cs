using System;
using System.Reactive.Linq;
using Microsoft.Extensions.Logging;

namespace Valrator.Libraries.CoreFramework.Helpers
{
    /// <summary>
    /// Rx operator that logs each element through a Microsoft.Extensions.Logging logger and passes
    /// it on unchanged.
    /// </summary>
    public static class ObservableLoggerExtensions
    {
        /// <summary>
        /// Logs the message template with the element as its argument, e.g. "every {interval}".
        /// </summary>
        public static IObservable<T> Log<T>(this IObservable<T> source, ILogger logger, Microsoft.Extensions.Logging.LogLevel logLevel, string template)
        {
            return source.Do(value => logger.Log(logLevel, template, value));
        }
    }
}
