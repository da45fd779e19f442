using System;


namespace Valrator.Libraries.CoreFramework
{
    /// <summary>
    /// Exposes a component's current status and message and raises StatusChanged when they change.
    /// </summary>
    public interface IStatusProvider
    {
        /// <summary>
        /// Gets the current status.
        /// </summary>
        /// <value>The current status.</value>
        StatusLevel Status { get; }

        /// <summary>
        /// Gets the secondary status.
        /// </summary>
        /// <value>The secondary status.</value>
        StatusLevel SecondaryStatus { get; }

        /// <summary>
        /// Gets the status message.
        /// </summary>
        /// <value>The status message.</value>
        string StatusMessage { get; }

        /// <summary>
        /// Fires when the status has changed
        /// </summary>
        event EventHandler<StatusChangeEventArgs> StatusChanged;
    }

    /// <summary>
    /// Status enumeration.
    /// </summary>
    public enum StatusLevel
    {
        /// <summary>
        /// Unknown is the first member, so it is the default value (0) of any uninitialised
        /// StatusLevel.
        /// </summary>
        Unknown,
        Created,

        Initializing,
        Initialized,

        Starting,
        Running,

        Stopping,
        Stopped,

        Reloading,
        Reloaded,

        Disposing,
        Disposed,

        Online,
        Offline,

        Connecting,
        Connected,

        Disconnecting,
        Disconnected,

        LoggingIn,
        LoggedIn,

        LoggingOut,
        LoggedOut,

        Reconnecting,
        PartiallyConnected,

        /// <summary>
        /// Numeric values follow declaration order, so inserting a member renumbers every member
        /// after it.
        /// </summary>
        Error
    }
}
