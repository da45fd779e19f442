/*
 * Contract over an SMBus bridge. It reads telemetry registers into a caller-supplied buffer,
 * writes bytes to a slave address, reads and writes GPIO configuration and latches, and gets eFuse
 * objects for two device types by address.
 */
using Valrator.Libraries.Core.Services;
using Valrator.Libraries.PeachSMBus;

namespace Valrator.Libraries.Monitoring.Services
{
	public interface ISMBusService : IServiceBase
	{
		PeachSMBusBridge SMBusBridge
		{
			get;
		}

		void ReadTelementryRegister(byte slaveAddress, byte register, ushort byteCount, byte[] buffer);
		void WriteData(byte slaveAddress, byte[] buffer, byte numBytesToWrite);
		void ReadGpioConfig(out byte direction, out byte mode, out byte function, out byte clkdiv);
		void WriteGpioConfig(byte direction, byte mode, byte function, byte clkdiv);
		void WriteGpioLatches(byte v, byte latchMask);
		PeachEFuse GetEFuse5066(byte smbusAddress);
		PeachEFuse GetEFuse25066(byte smbusAddress);
	}
}
