namespace Valrator.Libraries.CoreFramework
{
    /// <summary>
    /// The log levels that are defined by ValratorInfo.  They should all be compatible across logging
    /// providers.
    /// </summary>
    public enum LogLevel
    {
        Off,

        Trace,

        Debug,

        Info,

        Warn,

        Error,

        Fatal,

        // Names used across the code base, mapped to NLog levels in Logger.ToNLogLevel.

        Debug2,

        DebugOnly,

        Information,

        Informational,

        INFO,

        Notice,

        System,

        Warning,

        Exception,

        Critical
    }
}
