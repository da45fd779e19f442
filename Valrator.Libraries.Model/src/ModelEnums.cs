namespace Valrator.Libraries.Model
{
    // Enums the model and its callers use that no file of the first commit defines. Only the
    // members the code names are listed. These values are stored in JSON files and sent to the
    // cloud as numbers, so append new members at the end and never renumber.

    /// <summary>
    /// Account status as the cloud sends it. No code names a member; the value is only carried
    /// and filtered on.
    /// </summary>
    public enum AccountStatus : int
    {
    }

    public enum AccountSubscriptionStatus : int
    {
        Active = 1,
        Expiring = 2,
    }

    /// <summary>
    /// None is 0, so an unset subscription type is neither valid nor paid.
    /// </summary>
    public enum AccountSubscriptionType : int
    {
        None = 0,
        Monitor = 1,
        Manage = 2,
    }

    public enum AccountType : int
    {
        Unit = 1,
    }

    /// <summary>
    /// How often alert emails go out to a recipient. No code names a member; the value is only
    /// carried.
    /// </summary>
    public enum AlertEmailFrequencyType : int
    {
    }

    /// <summary>
    /// Ordered from least to most severe, so sorting by severity puts the least severe first.
    /// </summary>
    public enum AlertSeverity : int
    {
        Informational = 0,
        Notice = 1,
        Warning = 2,
        Error = 3,
        Serious = 4,
        Critical = 5,
        Emergency = 6,
    }

    /// <summary>
    /// Only Closed is named by the code: every other status (open, acknowledged) counts as open,
    /// so Closed is kept off 0 and a new alert reads as open.
    /// </summary>
    public enum AlertStatus : int
    {
        Closed = 2,
    }

    /// <summary>
    /// Unknown is 0, so a camera whose state has not been read yet reads Unknown.
    /// </summary>
    public enum CameraStatus : int
    {
        Unknown = 0,
        Good = 1,
        Warning = 2,
        NotRecording = 3,
        RecordingError = 4,
        Disabled = 5,
        NotMonitored = 6,
        NotConnected = 7,
    }

    public enum CameraStreamStatus : int
    {
        Good = 0,
        Warning = 1,
        NotRecording = 2,
        Disabled = 3,
        NotMonitored = 4,
    }

    /// <summary>
    /// The Dell platforms the unit can run on, read from the machine's model name.
    /// </summary>
    public enum DellPlatform : int
    {
        EdgeGateway3000,
        EdgeGateway5000,
        EdgeGateway5100,
        Edge_XE3,
        Later_Edge_XE3,
        Edge_XR11,
        Edge_XR12_XR4510c,
        R350_XE,
        R650xs,
        T350,
        T550,
    }

    /// <summary>
    /// OK is 0 and acts as the default, like the other hardware statuses.
    /// </summary>
    public enum DiskStatus : int
    {
        OK = 0,
        Warning = 1,
        Error = 2,
        Failed = 3,
        Missing = 4,
        Offline = 5,
        Rebuilding = 6,
        Unknown = 7,
    }

    public enum DiskType : int
    {
        Unknown = 0,
        Hdd = 1,
        Hard = 2,
        SATA = 3,
        Disk = 4,
    }

    public enum EndpointDefenderStatus : int
    {
        Unknown = 0,
        Attention = 1,
        Untrusted = 2,
    }

    public enum GpuStatus : int
    {
        Ok = 0,
    }

    public enum MalwareDefinitionStatus : int
    {
        Unknown = 0,
        Current = 1,
        NotCurrent = 2,
    }

    public enum MalwareProtectionStatus : int
    {
        Unknown = 0,
        Enabled = 1,
        Disabled = 2,
        Snoozed = 3,
        Expired = 4,
    }

    public enum ManageTaskStatus : int
    {
        Scheduled = 0,
        Executing = 1,
        Succeeded = 2,
        Failed = 3,
        Cancelled = 4,
    }

    /// <summary>
    /// How an alert profile's tags are matched against a unit's tags (see AlertProfile.MatchesAlert).
    /// </summary>
    public enum MatchType : int
    {
        All = 0,
        Any = 1,
        None = 2,
    }

    public enum MemoryStatus : int
    {
        Ok = 0,
    }

    public enum NetworkConfigurationType : int
    {
        DHCP = 0,
        Static = 1,
    }

    public enum NicStatus : int
    {
        Connected = 0,
        Disconnected = 1,
        Unavailable = 2,
    }

    public enum PowerSupplyStatus : int
    {
        Ok = 0,
        Failed = 1,
        Offline = 2,
        PowerLost = 3,
    }

    public enum ProcessorStatus : int
    {
        Ok = 0,
    }
}
