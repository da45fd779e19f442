using System;

namespace Valrator.Libraries.Model
{
    public enum RaidArrayStatus
    {
        /// <summary>
        /// Normal is 0 and acts as the default. Values are implicit, so keep this order.
        /// </summary>
        Normal,
        Broken,
        Degraded,
        Rebuilding,
        Expansion,
        Missing,
        // A controller state that is neither degraded nor broken, such as a degraded Intel
        // volume, and a state the controller does not name (e.g. an array being transformed).
        Error,
        Unknown,
    }

    public enum RaidArrayType
    {
        /// <summary>
        /// The numbers follow the RAID level, and Jbod sits at 99 outside that range.
        /// </summary>
        Raid0 = 0,
        Raid1 = 1,
        Raid1E = 2,
        Raid3 = 3,
        Raid4 = 4,
        Raid5 = 5,
        Raid6 = 6,
        Raid10 = 10,
        Raid50 = 50,
        Jbod = 99,
        // A RAID level the controller reports that none of the above names.
        Unknown = -1
    }

    public enum RecordingServerStatus : int
    {
        Offline = 0,
        Online = 1,
        NotAttached = 2,
        NotConnected = 3,
        StorageError = 4,
        Disconnected = 5,
        Disabled = 6,
        Warning = 7,
        NotMonitored = 8,
        Unknown = 9,
    }

    /// <summary>
    /// SNMP Service Type g860_2017_05_09
    /// </summary>
    public enum SnmpServiceType
    {
        /// <summary>
        /// Each value is a distinct power of two (1 through 64), so layers can be summed into one
        /// number, such as 4 + 8 = 12 for internet plus end_to_end.
        /// </summary>
        physical = 1,                  // There is no protocol in this layer
        datalink = 2,                  // IEEE 802
        internet = 4,                  // IPv4 / IPv6
        end_to_end = 8,                // TCP / UDP
        layer_5 = 16,                   // NOT USED. i.e. Sessions APIs
        layer_6 = 32,                   // NOT USED. i.e. http
        applications = 64               // i.e. DHCP, DNS,FTP,IMAP,POP3,Telnet
    }

    public enum SwitchStatus : int
    {
        /// <summary>
        /// Zero is the enum default, so an unassigned or missing status reads as Online.
        /// </summary>
        Online = 0,         // Normal
        Warning = 1,        // Voltage or temperature = WARNING, possible data loss
        Error = 2,          // Voltage or Temperature  = ERROR, possible data corruption
        Offline = 3
    }

    public enum SwitchType
    {
        None,
        MPro,
        Mango,
        Peach,
        BlackBox,
        Managed,
        Unmanaged
    }

    public enum UnitStatus : int
    {
        /// <summary>
        /// Members are numbered implicitly from 0. Append new ones at the end so stored values keep
        /// their meaning.
        /// </summary>
        Online,         // Normal
        Warning,        // Voltage or temperature = WARNING, possible data loss
        Error,          // Voltage or Temperature  = ERROR, possible data corruption
        Offline,
        Standby,        // Reporting to the cloud is disabled
        SinkApiOutdated, // The SinkApi is unavailable or refuses this client's version
        ReportError     // Reporting settings changed; set until the agent reloads with them
    }

    public enum UnitType : int
    {
        Other,
        MPRO,
        ServerSwitchIQ,
        Core,
        Core2G,
        Dell,
        ServerSwitchIQ2G,
        APS7,
        ATxTowerWorkstation,
        Abraham,
        AgentDefender,
        Air,
        Custom,
        EndpointDefender,
        FlexAppliance3,
        Kiosk,
        Later_2020_Hardened,
        Later_2021_Hardened,
        Later_2023,
        Later_2024_Hardened,
        Later_2025_Hardened,
        Lincoln,
        MediaBlackBox,
        MediaPCAppliance,
        MilestoneAD,
        MilestoneNAS,
        MilestoneRSM,
        MilestoneTower,
        Original_2020_Hardened,
        Peach,
        PoeAdapter,
        SdCore17,
        Server,
        Test,
        camera_dell,
        nvr_dell,
    }

    /// <summary>
    /// Must match ValratorSenor Service Software update enums
    /// </summary>
    public enum UpdateCategory : int
    {
        /// <summary>
        /// Firmware, Switch and Other take the implicit values 2, 3 and 4. Inserting or reordering
        /// a member shifts them, so the values would no longer match the sensor service's update
        /// numbers.
        /// </summary>
        OperatingSystem = 1,
        Firmware,
        Switch,
        Other,
    }

    public enum UserComplianceRegion : int
    {
        Americas = 1,
        International = 2,
    }

    public enum UserEmailTokenType : int
    {
        NewUser = 1,
        ResetPassword,
    }

    public enum UserMultiAuthTokenMode : int
    {
        Authenticate = 1,
        Configure
    }

    public enum UserMultiAuthTokenType : int
    {
        Email = 1,
        SMS
    }

    public enum UserStatus : int
    {
        /// <summary>
        /// Invite email was sent.
        /// </summary>
        Pending = 0,


        /// <summary>
        /// User is enabled.
        /// </summary>
        Enabled = 1,

        /// <summary>
        /// Account disabled (by user or account admin).
        /// </summary>
        Disabled = 2,

        /// <summary>
        /// Account locked due to multiple password entry failures.
        /// </summary>
        Locked = 3,
    }

    public enum UserType : int
    {
        Administrator = 1,
        User,
        Installer
    }

    public enum VmsServiceStatus : int
    {
        Offline = 0,
        Online = 1,
        InvalidCredentials = 2,
        Error = 3,
        Disconnected = 4,
        Warning = 5,
    }

    public enum VmsServiceType : int
    {
        /// <summary>
        /// Unknown is 0, so an unset type defaults to Unknown.
        /// </summary>
        Unknown = 0,
        Milestone = 1,
    }

    public enum VolumeStatus : int
    {
        Normal,
        Warning,
        Error
    }
}
