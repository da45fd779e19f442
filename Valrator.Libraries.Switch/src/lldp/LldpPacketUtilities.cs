using PacketDotNet;
using PacketDotNet.Utils;
using PacketDotNet.Utils.Converters;
using System;


namespace Valrator.Libraries.Switch.Lldp
{
	/// <summary>
	/// Contains some data about LLDP packets
	/// </summary>
	public partial class LldpPacketEventArgs : EventArgs
	{
		/// <summary>
		/// The packet as captured; handlers parse the TLVs themselves.
		/// </summary>
		public Packet LldpPacket { get; }

		public LldpPacketEventArgs(Packet packet)
		{
			LldpPacket = packet;
		}
	}

	/// <summary>
	/// An event handler called when an LLDP packet is intercepted
	/// </summary>
	/// <param name="sender">
	/// A <see cref="System.Object"/>
	/// </param>
	/// <param name="e">
	/// A <see cref="LldpPacketEventArgs"/>
	/// </param>
	public delegate void LldpPacketEventHandler(object sender, LldpPacketEventArgs e);

	/// <summary>
	/// See 802.1AB 9.5.2.2 for type encoding definitions
	/// </summary>
	public enum LldpChassisIdType : byte
	{
		/// <summary>
		/// Values are the subtype byte at the start of the Chassis ID TLV value.
		/// </summary>
		Reserved = 0x00,
		ChassisComponent = 0x01,
		InterfaceAlias = 0x02,
		PortComponent = 0x03,
		MacAddress = 0x04,
		NetworkAddress = 0x05,
		InterfaceName = 0x06,
		LocallyAssigned = 0x07
	}

	/// <summary>
	/// See 802.1AB 9.5.3.2 for type encoding definitions
	/// </summary>
	public enum LldpPortIdType : byte
	{
		/// <summary>
		/// Port ID subtypes differ from Chassis ID subtypes at the same numbers, e.g. MacAddress is
		/// 3 here but 4 there.
		/// </summary>
		Reserved = 0x00,
		InterfaceAlias = 0x01,
		PortComponent = 0x02,
		MacAddress = 0x03,
		NetworkAddress = 0x04,
		InterfaceName = 0x05,
		AgentCircuitId = 0x06,
		LocallyAssigned = 0x07
	}

	/// <summary>
	/// See 802.1AB 9.5 for type encoding definitions
	/// </summary>
	public enum LldpTlvType : ushort
	{
		/// <summary>
		/// An EndOfPdu TLV ends the LLDPDU; nothing after it is parsed as a TLV.
		/// </summary>
		EndOfPdu = 0x0000,
		ChassisId = 0x0001,
		PortId = 0x0002,
		TTL = 0x0003,
		PortDescription = 0x0004,
		SystemName = 0x0005,
		SystemDescription = 0x0006,
		SystemCapabilities = 0x0007,
		ManagementAddress = 0x0008,
		/// <summary>
		/// Type 127 values carry an OUI and subtype before the data, which is where
		/// ValratorTlvSubtype applies.
		/// </summary>
		OrgSpecific = 0x007F
	}
}
