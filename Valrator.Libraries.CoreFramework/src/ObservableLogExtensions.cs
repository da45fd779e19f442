using System;
using System.Reactive.Linq;

namespace Valrator.Libraries.CoreFramework
{
    /// <summary>
    /// Rx operator that logs each element passing through a pipeline and passes it on unchanged.
    /// </summary>
    public static class ObservableLogExtensions
    {
        /// <summary>
        /// Logs the template with the element as its argument, e.g. "every {interval}".
        /// </summary>
        public static IObservable<T> Log<T>(this IObservable<T> source, Logger logger, LogLevel logLevel, string template)
        {
            return source.Do(value => logger.Log(logLevel, template, value));
        }

        /// <summary>
        /// Logs the template with the selected value of the element as its argument.
        /// </summary>
        public static IObservable<T> Log<T>(this IObservable<T> source, Logger logger, LogLevel logLevel, string template, Func<T, object> valueSelector)
        {
            return source.Do(value => logger.Log(logLevel, template, valueSelector(value)));
        }
    }
}
