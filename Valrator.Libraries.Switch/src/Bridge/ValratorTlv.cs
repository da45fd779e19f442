using System.Runtime.InteropServices;


namespace Valrator.Libraries.Switch.Bridge
{
	/// <summary>
	/// Valrator Custom Organizationally Defined LLDP TLV Information:
	///
	/// 0x0000 is End OF LLDPDU                       [IEEE 802.1AB - 9.5.1]
	/// 0x0001 is Chassis ID                          [IEEE 802.1AB - 9.5.2]
	/// 0x0002 is Port ID                             [IEEE 802.1AB - 9.5.3]
	/// 0x0003 is Time to Live                        [IEEE 802.1AB - 9.5.4]
	/// 0x0004 is Port Description                    [IEEE 802.1AB - 9.5.5]
	/// 0x0005 is System Name                         [IEEE 802.1AB - 9.5.6]
	/// 0x0006 is System Description                  [IEEE 802.1AB - 9.5.7]
	/// 0x0007 is System Capabilities                 [IEEE 802.1AB - 9.5.8]
	/// 0x0008 is Management Address                  [IEEE 802.1AB - 9.5.9]
	/// 0x0009-0x007E is reserved for future standardization
	/// 0x007F is Optional Organizationally Specific  [IEEE 802.1AB - 9.6.1]
	///
	///  TLV type >= 127 then 
	///  - 24 bits - IEEE or equivalent assigned OUI
	///  - 1 byte  - Subtype assigned by the organization with OUI
	///
	///  Key:
	///  0x0000 VALRATOR_TLV_DEVICE_INFO              - OUI 0x24-0x60-0x81 and vendor specific SubType of 0x00
	///  0x0001 VALRATOR_TLV_FIRMWARE_VERSION         - OUI 0x24-0x60-0x81 and vendor specific SubType of 0x01
	///  0x0002 VALRATOR_TLV_RSA_PUBLIC_KEY           - OUI 0x24-0x60-0x81 and vendor specific SubType of 0x02
	/// </summary>
	public enum ValratorTlvSubtype
	{
		/// <summary>
		/// Subtype byte following the 3-byte OUI in an organizationally specific TLV (type 127);
		/// values must match what the switch sends.
		/// </summary>
		DeviceInfo = 0x00,
		FirmwareVersion = 0x01,
		RsaPublicKey = 0x02,
		Time = 0x03,
		LicenseFeatures = 0x04,
		Serial = 0x05,
		Model = 0x06,
		Master = 0x07,
		UplinkSpeed = 0x08,
		UpgradePending = 0x09,
		MediaWatcherEnabled = 0x0A
	}

	/// <summary>
	/// These structures are part of a Valrator HEL Protocol Custom TLV.  
	/// </summary>
	public struct ValratorDeviceInfo
	{
		/// <summary>
		/// Field order matches the TLV payload byte order: operating mode, port count, uplink
		/// count.
		/// </summary>
		public byte OperatingMode;         // 1 byte: Switchmode => 0, or Powerbridge/PowerSaver mode => 1
		public byte PortCount;             // 1 byte: number of switchable Ethernet Ports in the device
		public byte UplinkCount;           // 1 byte: number of uplink Ports in the device
	}
}
