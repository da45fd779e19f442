namespace Valrator.Libraries.Model
{
    /// <summary>
    /// The agent's start-up stage. Services wait for a stage with <c>appState &gt;= X</c>, so the
    /// order decides when each of them starts.
    /// <para>
    /// MonitorAgent sets Starting, SettingsStarted, ClientsStarting, ClientsStarted,
    /// ServicesStarting and ServicesStarted in that order while it starts, then Running once the
    /// start sequence (services and the web API) is complete, and Stopping when it stops or
    /// reloads. Nobody sets the other names (Initialized, Authenticating, ApiUnitRegistered,
    /// Started, Connected, Configured, XStreamInitialized, WaitingForFailover, UnitSetup,
    /// Shutdown): each sits just before the set stage at which its waiters should start, so its
    /// gate opens when that stage is set. Every gate therefore opens while the program starts.
    /// </para>
    /// </summary>
    public enum AppState : int
    {
        Unknown = 0,
        Starting,
        // Opens with SettingsStarted: the settings file has been read.
        Initialized,
        SettingsStarted,
        // Open with ClientsStarting: the API clients are being built.
        Authenticating,
        ApiUnitRegistered,
        ClientsStarting,
        // Opens with ClientsStarted: settings may now be reloaded from the API.
        Started,
        ClientsStarted,
        ServicesStarting,
        // Open with ServicesStarted: the monitoring services run once all services are built.
        Connected,
        Configured,
        XStreamInitialized,
        WaitingForFailover,
        UnitSetup,
        Shutdown,
        ServicesStarted,
        // Set by MonitorAgent once the start sequence is complete; the web API waits for it.
        Running,
        Stopping,
    }
}
