using System;
using System.IO;
using PeachSMBusDevice;

namespace Valrator.Libraries.PeachSMBus {
    /// <summary>
    /// The USB-to-SMBus bridge chip of the unit. Slave addresses are 8-bit (write form), as the eFuses and the
    /// backplane (0xC0) are addressed. A failed transfer resets the bus, counts the reset and throws IOException.
    /// Each transfer holds the device, so transfers from several threads (the backplane poll, DeviceService, the
    /// eFuses) do not interleave.
    /// </summary>
    public class PeachSMBusBridge : IDisposable {
        public const int HID_SMBUS_MAX_READ_RESPONSE_SIZE = 61;
        public const int HID_SMBUS_MAX_WRITE_REQUEST_SIZE = 61;

        /// <summary> PMBus direct format: Y = (m*X + b) * 10^r </summary>
        public struct ConversionCoefficients {
            public double m;
            public double b;
            public int r;
        }

        public struct TelemetryBlock {
            public MfrStatusFlags statusWord;
            public double temperature;
            public double inputVoltage;
            public double outputVoltage;
            public double inputCurrent;
            public double inputPower;
        }

        /// <summary> Diagnostic word, low byte first. </summary>
        public struct MfrStatusFlags {
            public ushort raw;
            public MfrStatusFlags(byte[] value) {
                raw = (ushort)(value[0] | (value[1] << 8));
            }
        }

        public struct InputStatusFlags {
            public byte raw;
            public InputStatusFlags(byte[] value) {
                raw = value[0];
            }
        }

        /// <summary> Alert mask word, low byte first. </summary>
        public struct AlertMaskFlags {
            public ushort raw;
            public AlertMaskFlags(byte[] value) {
                raw = (ushort)(value[0] | (value[1] << 8));
            }
        }

        public struct GateMaskFlags {
            public byte raw;
            public GateMaskFlags(byte[] value) {
                raw = value[0];
            }
        }

        private readonly HidSmbusDevice device;

        /// <summary> Bus resets after failed transfers since the bridge was opened. </summary>
        public int ResetCount { get; private set; }

        private PeachSMBusBridge(HidSmbusDevice device) {
            this.device = device;
        }

        public static int GetNumDevices() {
            return HidSmbusDevice.GetNumDevices();
        }

        public static PeachSMBusBridge OpenDevice(int deviceNumber) {
            return new PeachSMBusBridge(HidSmbusDevice.Open(deviceNumber));
        }

        public bool IsClosed() {
            return !device.IsOpened;
        }

        public void Dispose() {
            lock (device) {
                device.Close();
            }
        }

        /// <summary> Reads numBytesToRead bytes of a register into the start of buffer. </summary>
        public void readTelementryRegister(byte slaveAddress, byte register, ushort numBytesToRead, byte[] buffer) {
            lock (device) {
                if (!device.AddressRead(slaveAddress, register, numBytesToRead, buffer)) {
                    resetBus($"Read of register 0x{register:X2} at SMBus address 0x{slaveAddress:X2} failed.");
                }
            }
        }

        /// <summary> Sends the first numBytesToWrite bytes of buffer: the register, then its data. </summary>
        public void writeData(byte slaveAddress, byte[] buffer, byte numBytesToWrite) {
            lock (device) {
                if (!device.Write(slaveAddress, buffer, numBytesToWrite)) {
                    resetBus($"Write of register 0x{buffer[0]:X2} at SMBus address 0x{slaveAddress:X2} failed.");
                }
            }
        }

        public void ReadGpioConfig(out byte direction, out byte mode, out byte function, out byte clkdiv) {
            lock (device) {
                device.GetGpioConfig(out direction, out mode, out function, out clkdiv);
            }
        }

        public void WriteGpioConfig(byte direction, byte mode, byte function, byte clkdiv) {
            lock (device) {
                device.SetGpioConfig(direction, mode, function, clkdiv);
            }
        }

        /// <summary> Only the latch bits set in latchMask are changed. </summary>
        public void WriteGpioLatches(byte value, byte latchMask) {
            lock (device) {
                device.WriteLatch(value, latchMask);
            }
        }

        private void resetBus(string message) {
            device.Reset();
            ResetCount++;
            throw new IOException(message);
        }
    }
}
