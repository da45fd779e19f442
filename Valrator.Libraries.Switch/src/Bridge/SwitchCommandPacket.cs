using Valrator.Libraries.Switch.Model;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using PacketDotNet;
using PacketDotNet.Utils;
using PacketDotNet.Utils.Converters;
using Valrator.Libraries.WebApi;


namespace Valrator.Libraries.Switch.Bridge
{
	/// <summary>
	/// Header must be 20 bytes wide. We need to fill the buffer at exactly 20 bytes.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct SwitchCommandPacketHeader
	{
		/// <summary>
		/// Fields are declared in wire order; Marshal.OffsetOf on this layout gives each field's
		/// byte offset, so reordering or resizing a field moves every later one on the wire.
		/// </summary>
		public uint SessionId;                  // 4 bytes
		public uint MessageSequence;            // 4 bytes
		public uint PacketSequence;             // 4 bytes
		public uint TotalMessagePackets;        // 4 bytes
		public ushort PacketLength;             // 2 bytes
		/// <summary>
		/// Backed by a byte enum so the field takes one byte and the header stays 20 bytes wide.
		/// </summary>
		public SwitchCommandType CommandType;   // 1 byte
		public SwitchReturnType ReturnType;     // 1 byte
	}

	/// <summary>
	/// Defines the specific command/action for the switch to perform.
	/// </summary>
	public enum SwitchCommandType : byte
	{
		Cli = 0x00,
		UpgradeFirmware = 0x01,
		GetJson = 0x02,
		SetJson = 0x03,
		SetSerialNumber = 0x04,
		SetModelName = 0x05,
		SetMaximumPoEPower = 0x06,
		ResetToFactoryDefault = 0x07,
		Reboot = 0x08,
		GetLogs = 0x09,
		SetManufacturer = 0x0a,
		DeleteJson = 0x0b,
		SetMacAddress = 0x0c,
		SetLicense = 0x0d,
		Restore = 0x0e,
		SetMaster = 0x0f,
		SetOperatingMode = 0x10,
		ReformatFirmware = 0x11,
		MaxCommand = 0x12,
		Response = 0x7f,
		Encrypted = 0x80
	}

	public enum SwitchReturnType : byte
	{
		Text = 0x00,
		Json = 0x01,
		Binary = 0x02
	}

	public class SwitchCommandPacket : Packet
	{
		/// <summary>
		/// Offsets come from the struct's packed layout, not the managed field order, e.g.
		/// PacketLength sits at 16 and CommandType at 18.
		/// </summary>
		private int GetHeaderFieldOffset(string fieldName)
		{
			return (int)Marshal.OffsetOf(typeof(SwitchCommandPacketHeader), fieldName);
		}

		#region ACCESSORS

		public uint SessionId
		{
			get
			{
				// All multi-byte fields are big-endian regardless of host byte order; the same
				// rule applies to every accessor below.
				return EndianBitConverter.Big.ToUInt32(Header.Bytes, Header.Offset + GetHeaderFieldOffset("SessionId"));
			}
			set
			{
				EndianBitConverter.Big.CopyBytes(value, Header.Bytes, Header.Offset + GetHeaderFieldOffset("SessionId"));
			}
		}

		public uint MessageSequence
		{
			get
			{
				return EndianBitConverter.Big.ToUInt32(Header.Bytes, Header.Offset + GetHeaderFieldOffset("MessageSequence"));
			}
			set
			{
				EndianBitConverter.Big.CopyBytes(value, Header.Bytes, Header.Offset + GetHeaderFieldOffset("MessageSequence"));
			}
		}

		public uint PacketSequence
		{
			get
			{
				return EndianBitConverter.Big.ToUInt32(Header.Bytes, Header.Offset + GetHeaderFieldOffset("PacketSequence"));
			}
			set
			{
				EndianBitConverter.Big.CopyBytes(value, Header.Bytes, Header.Offset + GetHeaderFieldOffset("PacketSequence"));
			}
		}

		public uint TotalMessagePackets
		{
			get
			{
				return EndianBitConverter.Big.ToUInt32(Header.Bytes, Header.Offset + GetHeaderFieldOffset("TotalMessagePackets"));
			}
			set
			{
				EndianBitConverter.Big.CopyBytes(value, Header.Bytes, Header.Offset + GetHeaderFieldOffset("TotalMessagePackets"));
			}
		}

		public ushort PacketLength
		{
			get
			{
				return EndianBitConverter.Big.ToUInt16(Header.Bytes, Header.Offset + GetHeaderFieldOffset("PacketLength"));
			}
			set
			{
				EndianBitConverter.Big.CopyBytes(value, Header.Bytes, Header.Offset + GetHeaderFieldOffset("PacketLength"));
			}
		}

		public SwitchCommandType CommandType
		{
			get
			{
				// These single-byte reads index from the start of Bytes without adding
				// Header.Offset, unlike the multi-byte accessors.
				return (SwitchCommandType) Header.Bytes[GetHeaderFieldOffset("CommandType")];
			}
			set
			{
				Header.Bytes[GetHeaderFieldOffset("CommandType")] = (byte) value;
			}
		}

		public SwitchReturnType ReturnType
		{
			get
			{
				return (SwitchReturnType) Header.Bytes[GetHeaderFieldOffset("ReturnType")];
			}
			set
			{
				Header.Bytes[GetHeaderFieldOffset("ReturnType")] = (byte) value;
			}
		}
		#endregion

		/// <summary>
		/// Constructor for request packets.
		/// </summary>
		/// <param name="commandType">The function to be run on the switch.</param>
		/// <param name="messageSequence">A unique incremental number used to keep track of command and event responses.</param>
		/// <param name="totalMessagePackets">The total number of messages packets sent as part of a command request.</param>
		/// <param name="sessionId">A unique incremental number used to keep track of active sessions.</param>
		public SwitchCommandPacket(SwitchCommandType commandType, uint messageSequence, uint totalMessagePackets, uint sessionId)
		{
			// Allocate enough memory for the header.
			int len = Marshal.SizeOf(typeof(SwitchCommandPacketHeader));
			// The header owns a fresh buffer starting at offset 0; PacketSequence, PacketLength
			// and ReturnType stay zero until set.
			byte[] bytes = new byte[len];
			Header = new ByteArraySegment(bytes, 0, len);

			// Initialize the fields.
			CommandType = commandType;
			// MessageSequence, TotalMessagePackets and SessionId are written big-endian through
			// their setters.
			MessageSequence = messageSequence;
			TotalMessagePackets = totalMessagePackets;
			SessionId = sessionId;
		}

		/// <summary>
		/// Constructor for response packets.
		/// </summary>
		/// <param name="packetBytes">The bytes received from the switch response.</param>
		public SwitchCommandPacket(byte[] packetBytes)
		{
			// Split the packet into header and payload.
			Header = new ByteArraySegment(packetBytes, 0, Marshal.SizeOf(typeof(SwitchCommandPacketHeader)));
			// Everything after the 20-byte header is the payload and is sliced only when first
			// requested; a buffer shorter than the header fails when accessed.
			PayloadPacketOrData = new LazySlim<PacketOrByteArraySegment>(() => new PacketOrByteArraySegment { ByteArraySegment = new ByteArraySegment(packetBytes, Header.Length, packetBytes.Length - Header.Length) });
		}

		public override string ToString()
		{
			// PacketSequence is zero-based, so the first of three packets shows as (1/3).
			return $"[{SessionId}/{MessageSequence} ({PacketSequence + 1}/{TotalMessagePackets})] {CommandType} - {ReturnType}";
		}

		/// <summary>
		/// Increments the packet sequence number for the packet so that we detect that we are missing a packet in the chain.
		/// </summary>
		internal void IncrementPacketSequence()
		{
			// Reads, increments and writes back in big-endian; a value of uint.MaxValue wraps to
			// zero.
			var packetSequence = EndianBitConverter.Big.ToUInt32(Header.Bytes, Header.Offset + GetHeaderFieldOffset("PacketSequence"));
			packetSequence++;
			EndianBitConverter.Big.CopyBytes(packetSequence, Header.Bytes, Header.Offset + GetHeaderFieldOffset("PacketSequence"));
		}

	}
}
