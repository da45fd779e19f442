/*
 * Holds integer constants for a JMicron native RAID interface and has no methods: size limits,
 * RAID level and state codes, SATA port types and page states, capability and fault bit masks,
 * error and notification codes, rebuild priorities, string lengths and AES key settings. Some
 * groups are single-bit flags meant to be combined, while others are plain sequential codes that
 * must be compared whole.
 */
namespace Valrator.Libraries.Monitoring.Raid
{
    /// <summary>
    /// JMicron constants that are drived from the native Microsoft "C#" sample project.  
    /// Readibility was improved to be more inline with C# coding standards. 
    /// Reference: 'Micron' samples folder on Azure dropbox of drivers.
    /// Constants left as-is to support future usage.
    /// </summary>
    public class JMicronNativeConstants
    {
        // Define RAID support type flag

        public const int MAX_CONTROLLER_SUPPORT = 4;
        /// <summary>
        /// Per-controller and per-RAID capacity limits, usable as array bounds.
        /// </summary>
        public const int MAX_DISK_IN_RAID = 5;
        public const int MAX_PAGE_IN_DISK = 2;
        public const int MAX_DISK_IN_CONTROLLER = 5;
        public const int MAX_RAID_IN_CONTROLLER = 5;

        /// <summary>
        /// Plain codes, not RAID numbers: 2 stands for JBOD and 4 for clone, so the value matches
        /// the level only for 0, 1, 3 and 5.
        /// </summary>
        public const int RAID_LEVEL_0 = 0;
        public const int RAID_LEVEL_1 = 1;
        public const int RAID_LEVEL_JBOD = 2;
        public const int RAID_LEVEL_3 = 3;
        public const int RAID_LEVEL_CLONE = 4;
        public const int RAID_LEVEL_5 = 5;

        /// <summary>
        /// Broken is 0, so an int field still at its default reads as broken.
        /// </summary>
        public const int RAID_STATE_BROKEN = 0;
        public const int RAID_STATE_DEGRADE = 1;
        public const int RAID_STATE_REBUILDING = 2;
        public const int RAID_STATE_NORMAL = 3;
        public const int RAID_STATE_EXPANSION = 4;
        public const int RAID_STATE_BACKUP = 5;
        public const int RAID_STATE_AES_ERROR = 6;

        /// <summary>
        /// No type is defined for 5; such a value matches none of these names.
        /// </summary>
        public const int SATA_TYPE_BROKEN = 0;
        public const int SATA_TYPE_HDD = 1;
        public const int SATA_TYPE_RAID = 2;
        public const int SATA_TYPE_ODD = 3;
        public const int SATA_TYPE_BAD = 4;
        public const int SATA_TYPE_OFF = 6;
        public const int SATA_TYPE_HOST = 7;

        public const int SATA_PAGE_STATE_NULL = 0;
        public const int SATA_PAGE_STATE_VALID = 1;
        public const int SATA_PAGE_STATE_HOOK_PM = 2;
        public const int SATA_PAGE_STATE_SPARE = 3;
        public const int SATA_PAGE_STATE_BAD = 4;
        public const int SATA_PAGE_STATE_REPAIR = 5;
        public const int SATA_PAGE_STATE_RAID_FULL = 6;
        public const int SATA_PAGE_STATE_PORT_FULL = 7;

        public const int RAID_CREATE = 1;
        public const int RAID_DELETE = 2;

        /// <summary>
        /// Each capability is a distinct bit, combined with OR and tested with AND; for example
        /// SUPPORT_RAID_10 | SUPPORT_CLONE is 0x0A.
        /// </summary>
        public const int SUPPORT_RAID_0_1_JBOD = 0x00000001;
        public const int SUPPORT_RAID_10 = 0x00000002;
        public const int SUPPORT_RAID_3_5 = 0x00000004;
        public const int SUPPORT_CLONE = 0x00000008;
        public const int SUPPORT_EZBACKUP = 0x00000010;
        public const int SUPPORT_READ_VERIFICATION = 0x00000020;
        public const int SUPPORT_MIGRATION_EXPANSION = 0x00000040;
        public const int SUPPORT_MATRIX_RAID = 0x00000080;
        public const int SUPPORT_HIERARCHY_MODE = 0x00000100;
        public const int SUPPORT_LCD_MODULE = 0x00000200;
        public const int SUPPORT_BUZZER_ENABLE = 0x00000400;
        public const int SUPPORT_EXTRA_MODE_ENABLE = 0x00000800;
        public const int SUPPORT_EASY_RAID_MODE_ENABLE = 0x00001000;
        public const int SUPPORT_ONE_BUTTON_BACKUP = 0x00002000;
        public const int SUPPORT_AES_ENABLE = 0x00004000;

        /// <summary>
        /// Fault bits occupy the low three bits of one mask.
        /// </summary>
        public const int SYSTEM_FAULT_VOLTAGE = (1 << 0);
        public const int SYSTEM_FAULT_FAN = (1 << 1);
        public const int SYSTEM_FAULT_TEMPERATURE = (1 << 2);

        public const int VOLTAGE_1_2V_USED = (1 << 0);
        public const int VOLTAGE_3_3V_USED = (1 << 1);
        public const int VOLTAGE_5V_USED = (1 << 2);
        public const int VOLTAGE_12V_USED = (1 << 3);

        /// <summary>
        /// The fault bits reuse the used-voltage bit positions, so a mask only means something
        /// alongside the field it came from.
        /// </summary>
        public const int VOLTAGE_1_2V_FAULT = (1 << 0);
        public const int VOLTAGE_3_3V_FAULT = (1 << 1);
        public const int VOLTAGE_5V_FAULT = (1 << 2);
        public const int VOLTAGE_12V_FAULT = (1 << 3);

        /// <summary>
        /// Sequential codes 1 to 17, compared whole rather than masked.
        /// </summary>
        public const int ERROR_HEADER_ID = 1;
        public const int ERROR_PID = 2;
        public const int ERROR_CHIP_VERSION = 3;
        public const int ERROR_CODE_BASE = 4;
        public const int ERROR_PRODUCT_NAME = 5;
        public const int ERROR_MANUFACTURER_NAME = 6;
        public const int ERROR_CHECKSUM = 7;
        public const int ERROR_INTERFACE = 8;
        public const int ERROR_COMMAND = 9;
        public const int ERROR_FLASH_ERASE = 10;
        public const int ERROR_FLASH_READ = 11;
        public const int ERROR_FLASH_WRITE = 12;
        public const int ERROR_BOND_FLAG = 13;
        public const int ERROR_VERIFY = 14;
        public const int ERROR_FLASH_NUMBER = 15;
        public const int ERROR_FLASH_READ_STATUS = 16;
        public const int ERROR_FLASH_CLEAR_STATUS = 17;

        public const int MEMBER_RAID_DISK = 1;
        public const int MEMBER_SPARE_DISK = 2;

        /// <summary>
        /// Powers of two, so several errors can share one value; 64 | 128 = 192 means disk damage
        /// plus bad sector.
        /// </summary>
        public const int SATA_ERROR_GET_SIGNATURE = 1;
        public const int SATA_ERROR_INIT_RAID_INFO = 2;
        public const int SATA_ERROR_UPDATE_RAID_INFO_READ = 4;
        public const int SATA_ERROR_UPDATE_RAID_INFO_WRITE = 8;
        public const int SATA_ERROR_UPDATE_RAID_LOG_INFO = 16;
        public const int SATA_ERROR_GET_SMART_INFO = 32;
        public const int SATA_ERROR_DISK_DAMAGE = 64;
        public const int SATA_ERROR_BAD_SECTOR = 128;
        public const int SATA_ERROR_PAGE0_NULL_MEMBER = 256;
        public const int SATA_ERROR_PAGE1_NULL_MEMBER = 512;
        public const int SATA_ERROR_PAGE0_AREA_DAMAGE = 1024;
        public const int SATA_ERROR_PAGE1_AREA_DAMAGE = 2048;
        public const int SATA_ERROR_PAGE0_INFO_BAD_SECTOR = 4096;
        public const int SATA_ERROR_PAGE1_INFO_BAD_SECTOR = 8192;

        /// <summary>
        /// Whole codes, not flags: masking would misread them, since 3 equals 1 | 2 and 5 equals 1
        /// | 4.
        /// </summary>
        public const int NOTIFICATION_GROUP_REBUILDING = 0x00000001;
        public const int NOTIFICATION_GROUP_SATA_ERROR = 0x00000002;
        public const int NOTIFICATION_GROUP_ONE_BUTTON_PRESS = 0x00000003;
        public const int NOTIFICATION_GROUP_PORT_CHANGED = 0x00000004;
        public const int NOTIFICATION_GROUP_SATA_ERROR_AND_PORT_CHANGED = 0x00000005;

        /// <summary>
        /// Priority rises with the value, from 1 lowest to 5 highest.
        /// </summary>
        public const int REBUILD_PRIORITY_LOWEST = 1;
        public const int REBUILD_PRIORITY_LOW = 2;
        public const int REBUILD_PRIORITY_MEDIAN = 3;
        public const int REBUILD_PRIORITY_HIGH = 4;
        public const int REBUILD_PRIORITY_HIGHEST = 5;

        /// <summary>
        /// Fixed lengths for the model name, serial number and firmware version strings.
        /// </summary>
        public const int MODELNAME_LENGTH = 41;
        public const int SERIALNUMBER_LENGTH = 21;
        public const int DISK_FIRMWAREVERSION_LENGTH = 9;

        public const int SPARE_DISK_ADD = 1;
        public const int SPARE_DISK_DELETE = 2;

        /// <summary>
        /// Two key type codes and a key length of 32.
        /// </summary>
        public const int AES_KeyType_Parent = 1;
        public const int AES_KeyType_Child = 2;
        public const int AES_LENGTH = 32;

        public const int NUMBER_ATA_SMART_ATTRIBUTES = 30;
    }
}
