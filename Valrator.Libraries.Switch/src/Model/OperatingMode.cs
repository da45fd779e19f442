namespace Valrator.Libraries.Switch.Model
{
    /// <summary>
    /// How a switch runs, as it reports it (JSON "system.operatingMode", the SSDP description's
    /// "operatingMode") and as it is set over the bridge (one byte).
    /// </summary>
    public enum OperatingMode : byte
    {
        Unknown,
        None,
        MACOnly,
        Open,
        StandAlone,
        EndpointDefender
    }
}
