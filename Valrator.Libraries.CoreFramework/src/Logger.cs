using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using NLog;
using NLog.Config;
using NLog.Layouts;
using NLog.Targets;
using NLog.Targets.Wrappers;

namespace Valrator.Libraries.CoreFramework
{
    /// <summary>
    /// Wraps an NLog logger and offers static helpers that add console, debugger and file targets
    /// to the global configuration.
    /// </summary>
    public class Logger
    {
        private readonly NLog.Logger log;

        private static readonly string DefaultTargetLayout = "${longDate} [${machinename}] " +
                                                      "${pad:padding=-16:fixedLength=true:inner=${processname}} " +
                                                      "[${pad:padding=4:inner=${threadid}}] " +
                                                      "${pad:padding=-5:inner=${level:uppercase=true}} - " +
                                                      "${pad:padding=-32:fixedLength=true:alignmentOnTruncation=right:inner=${logger}} :: " +
                                                      "${message}" +
                                                      "${onexception:inner=${literal:text= - }" +
                                                      "${exception:format=ToString:maxInnerExceptionLevel=5}}";

        /// <summary>
        /// Initializes a new instance of the Logger class.
        /// </summary>
        /// <param name="type">
        /// The type.
        /// </param>
        private Logger(Type type)
        {
            this.log = LogManager.GetLogger(type.FullName);
        }

        /// <summary>
        /// Initializes a new instance of the Logger class.
        /// </summary>
        /// <param name="name">
        /// The name.
        /// </param>
        private Logger(string name)
        {
            this.log = LogManager.GetLogger(name);
        }

        public void Log(LogLevel level, string message, params object[] args)
        {
            this.Log(level, null, null, message, args);
        }

        public void Log(LogLevel level, Exception exception, string message, params object[] args)
        {
            this.Log(level, null, exception, message, args);
        }

        public void Log(LogLevel level, Dictionary<object, object> properties, string message, params object[] args)
        {
            this.Log(level, properties, null, message, args);
        }

        public void Log(LogLevel level, Dictionary<object, object> properties, Exception exception, string message, params object[] args)
        {
            var nlvl = ToNLogLevel(level);
            if (!this.log.IsEnabled(nlvl))
            {
                return;
            }

            // The message and args go to NLog unformatted and are rendered with the invariant
            // culture.
            var logEvent = new LogEventInfo(nlvl, this.log.Name, CultureInfo.InvariantCulture, message, args);

            if (properties != null)
            {
                foreach (var property in properties)
                {
                    logEvent.Properties.Add(property);
                }
            }

            if (exception != null)
            {
                logEvent.Exception = exception;
            }

            // Passing typeof(Logger) as the wrapper type makes NLog report the caller's frame as
            // the call site, not this class.
            this.log.Log(typeof(Logger), logEvent);
        }

        /// <summary>
        /// Uses the <see cref="System.Diagnostics.StackFrame"/> class in "non-invasive"
        /// mode to find the class that is logging. Does not require the class
        /// to explicitly specify its name (or type_of for optimized performance).
        /// </summary>
        /// <returns>A logger instance for the class that is calling GetCurrentClassLogger().</returns>
        public static Logger GetCurrentClassLogger()
        {
            // Frame 0 is this method. Frames whose declaring type comes from mscorlib are skipped,
            // so the logger is named after the first caller outside the framework.
            int skipFrames = 1;
            Type callingType;

            while (true)
            {
                callingType = new StackFrame(skipFrames, false).GetMethod().DeclaringType;
                // A null declaring type also ends the search, and the Logger constructor then
                // throws on FullName.
                if (callingType == null || !callingType.Module.Name.Equals("mscorlib.dll", StringComparison.OrdinalIgnoreCase))
                {
                    break;
                }

                skipFrames++;
            }

            return new Logger(callingType);
        }

        public static Logger GetLogger(Type type)
        {
            return new Logger(type);
        }

        public static Logger GetLogger(string name)
        {
            return new Logger(name);
        }



        public static void Log(Type type, LogLevel level, string message, params object[] args)
        {
            Log(type, level, null, null, message, args);
        }

        public static void Log(Type type, LogLevel level, Exception exception, string message, params object[] args)
        {
            Log(type, level, null, exception, message, args);
        }

        public static void Log(Type type, LogLevel level, Dictionary<object, object> properties, string message, params object[] args)
        {
            Log(type, level, properties, null, message, args);
        }

        public static void Log(Type type, LogLevel level, Dictionary<object, object> properties, Exception exception, string message, params object[] args)
        {
            var logger = LogManager.GetLogger(type.FullName);

            var nlvl = ToNLogLevel(level);
            if (!logger.IsEnabled(nlvl))
            {
                return;
            }

            // Unlike the instance overload, this version formats eagerly with the current culture.
            // A message with braces and no args can throw FormatException.
            var formattedMessage = string.Format(message, args);
            var logEvent = new LogEventInfo(nlvl, logger.Name, formattedMessage);

            if (properties != null)
            {
                foreach (var property in properties)
                {
                    logEvent.Properties.Add(property);
                }
            }

            if (exception != null)
            {
                logEvent.Exception = exception;
            }

            logger.Log(typeof(Logger), logEvent);
        }

        /// <summary>
        /// Adds a console target that uses the DefaultTargetLayout
        /// </summary>
        public static void AddConsoleTarget()
        {
            // Debug is the default minimum level.
            AddConsoleTarget(LogLevel.Debug, DefaultTargetLayout);
        }

        /// <summary>
        /// Adds a console target that uses the DefaultTargetLayout
        /// </summary>
        public static void AddConsoleTarget(LogLevel level)
        {
            AddConsoleTarget(level, DefaultTargetLayout);
        }

        /// <summary>
        /// Adds a console target
        /// </summary>
        /// <param name="level">The log level</param>
        /// <param name="layout">The simple text layout that will be used for your log messages (ex. Default: ${message})</param>
        public static void AddConsoleTarget(LogLevel level, string layout)
        {
            if (LogManager.Configuration == null)
            {
                LogManager.Configuration = new LoggingConfiguration();
            }

            // Only one console target is ever added. A later call with a different level or layout
            // has no effect.
            if (LogManager.Configuration.ConfiguredNamedTargets.Any(t => t is ConsoleTarget))
            {
                return;
            }

            var consoleTarget = new ConsoleTarget("Console") { Layout = layout };
            var loggingRule = new LoggingRule("*", ToNLogLevel(level), consoleTarget);
            LogManager.Configuration.AddTarget(consoleTarget);
            LogManager.Configuration.LoggingRules.Add(loggingRule);
            // Loggers that already exist only pick up the new rule after this call.
            LogManager.ReconfigExistingLoggers();
        }

        /// <summary>
        /// Adds a debug target that uses the DefaultTargetLayout
        /// </summary>
        public static void AddDebuggerTarget()
        {
            AddDebuggerTarget(LogLevel.Debug, DefaultTargetLayout);
        }

        /// <summary>
        /// Adds a debug target that uses the DefaultTargetLayout
        /// </summary>
        public static void AddDebuggerTarget(LogLevel level)
        {
            AddDebuggerTarget(level, DefaultTargetLayout);
        }

        /// <summary>
        /// Adds a debug target
        /// </summary>
        /// <param name="level">The log level</param>
        /// <param name="layout">The simple text layout that will be used for your log messages (ex. Default: ${message})</param>
        public static void AddDebuggerTarget(LogLevel level, string layout)
        {
            if (LogManager.Configuration == null)
            {
                LogManager.Configuration = new LoggingConfiguration();
            }

            // Only one debugger target is ever added. Repeat calls are ignored.
            if (LogManager.Configuration.ConfiguredNamedTargets.Any(
                t => t is DebuggerTarget))
            {
                return;
            }

            var debugTarget = new DebuggerTarget("Debug") { Layout = layout };
            var loggingRule = new LoggingRule("*", ToNLogLevel(level), debugTarget);
            LogManager.Configuration.AddTarget(debugTarget);
            LogManager.Configuration.LoggingRules.Add(loggingRule);
            LogManager.ReconfigExistingLoggers();
        }

        /// <summary>
        /// Gets the filename of the logfile target with the given name,
        /// which may be a FileTarget or a wrapper around one.
        /// 
        /// Note: If there is no configuration or no target with the given name, null is returned
        /// (callers then show no log). If the target is not a FileTarget, an exception is thrown.
        /// </summary>
        /// <param name="targetName">
        /// The name of the FileTarget you would like the filename for.
        /// </param>
        /// <returns>
        /// The filename of the FileTarget
        /// </returns>
        public static string GetLogFileName(string targetName)
        {
            return GetLogFileName(targetName, null);
        }

        public static string GetLogFileName(string targetName, Dictionary<object, object> logProperties)
        {
            var namedTarget = LogManager.Configuration?.FindTargetByName(targetName);
            if (namedTarget == null)
            {
                return null;
            }

            // Only one level of wrapping is unwrapped. A wrapper around another wrapper ends in
            // the exception below.
            var fileTarget = (namedTarget as WrapperTargetBase)?.WrappedTarget as FileTarget ?? namedTarget as FileTarget;

            if (fileTarget == null)
            {
                throw new InvalidOperationException($"Could not get a FileTarget from {namedTarget.GetType()}");
            }

            //now that we have the logfile name we need to see if it contains any layout renderers that need a logevent to render themselves, 
            //so create a dummy logevent (if the logfile name doesn't contain any ${} then it will reutrn just the logfile name)
            var logEvent = new LogEventInfo { TimeStamp = DateTime.Now };
            if (logProperties != null)
            {
                foreach (var p in logProperties)
                {
                    logEvent.Properties[p.Key] = p.Value;
                }
            }

            // The file name may contain layout renderers such as a date or a property. Here it is
            // rendered against an event stamped now and carrying the given properties.
            return fileTarget.FileName.Render(logEvent);
        }

        /// <summary>
        /// Maps each LogLevel to an NLog level. NLog knows only its own level names, so every
        /// other name is mapped here explicitly.
        /// </summary>
        private static NLog.LogLevel ToNLogLevel(LogLevel level)
        {
            switch (level)
            {
                case LogLevel.Off:
                    return NLog.LogLevel.Off;
                case LogLevel.Trace:
                case LogLevel.Debug2:
                    return NLog.LogLevel.Trace;
                case LogLevel.Debug:
                case LogLevel.DebugOnly:
                    return NLog.LogLevel.Debug;
                case LogLevel.Info:
                case LogLevel.Information:
                case LogLevel.Informational:
                case LogLevel.INFO:
                case LogLevel.Notice:
                case LogLevel.System:
                    return NLog.LogLevel.Info;
                case LogLevel.Warn:
                case LogLevel.Warning:
                    return NLog.LogLevel.Warn;
                case LogLevel.Error:
                case LogLevel.Exception:
                    return NLog.LogLevel.Error;
                case LogLevel.Fatal:
                case LogLevel.Critical:
                    return NLog.LogLevel.Fatal;
                default:
                    throw new ArgumentOutOfRangeException(nameof(level), level, "Unknown log level.");
            }
        }

        public static void SetVariable(string variableName, string value)
        {
            // Throws NullReferenceException if no configuration exists yet.
            LogManager.Configuration.Variables[variableName] = value;
        }

        public static void SetMaxArchiveFiles(string targetName, int maxArchiveFiles)
        {
            if (LogManager.Configuration == null || LogManager.Configuration.ConfiguredNamedTargets.Count == 0)
            {
                throw new InvalidOperationException("LogManager contains no Configuration or there are no named targets.");
            }

            var namedTarget = LogManager.Configuration.FindTargetByName(targetName);
            if (namedTarget == null)
            {
                throw new InvalidOperationException($"Could not find target named: {targetName}");
            }

            // The file target is found the same way as in GetLogFileName.
            var fileTarget = (namedTarget as WrapperTargetBase)?.WrappedTarget as FileTarget ?? namedTarget as FileTarget;

            if (fileTarget == null)
            {
                throw new InvalidOperationException($"Could not get a FileTarget from {namedTarget.GetType()}");
            }

            fileTarget.MaxArchiveFiles = maxArchiveFiles;
        }
    }
}
