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

        Fatal
    }
}
