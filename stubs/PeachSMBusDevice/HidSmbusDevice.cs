// Stand-in for a device, not a library: the USB-to-SMBus bridge chip of the appliance and the devices on its bus.
// On the hardware, Valrator.Libraries.PeachSMBus's PeachSMBusBridge reaches the chip through the vendor's native HID-to-SMBus library; here it
// calls this class, which offers the chip's operations (count/open/close, addressed read, write, bus reset, GPIO) over
// plain files. The directory named by the environment variable VALRATOR_SMBUS_DEVICE_DIR is the one attached bridge
// (none when unset or missing). In it, one file per slave address (8-bit, as on the bus: "0xC0.json") maps each
// register to the bytes it returns, low byte first: { "0x38": "0E", "0x88": "2E 02" }. A read of a register the map
// lacks, or of an address without a file, is not acknowledged (the transfer fails). A write stores its data bytes under
// the register named by the first byte. "gpio.json" holds the chip's own GPIO configuration and latch.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace PeachSMBusDevice {
    public class HidSmbusDevice {
        public const string DirectoryVariable = "VALRATOR_SMBUS_DEVICE_DIR";

        private class GpioState {
            public byte Direction, Mode, Function, ClockDivider, Latch;
        }

        private readonly string directory;

        private HidSmbusDevice(string directory) {
            this.directory = directory;
            IsOpened = true;
        }

        public bool IsOpened { get; private set; }

        public static int GetNumDevices() {
            return Directory.Exists(Environment.GetEnvironmentVariable(DirectoryVariable) ?? "") ? 1 : 0;
        }

        public static HidSmbusDevice Open(int deviceNumber) {
            if (deviceNumber >= GetNumDevices()) {
                throw new IOException($"SMBus bridge device {deviceNumber} not found.");
            }
            return new HidSmbusDevice(Environment.GetEnvironmentVariable(DirectoryVariable));
        }

        public void Close() {
            IsOpened = false;
        }

        /// <summary> Writes the register address, then reads count bytes from it. False when the slave does not acknowledge. </summary>
        public bool AddressRead(byte slaveAddress, byte register, ushort count, byte[] buffer) {
            var map = ReadMap(slaveAddress);
            if (!IsOpened || map == null || !map.TryGetValue(register, out var value)) {
                return false;
            }
            // Past the register's bytes the bus reads idle-high.
            for (int i = 0; i < count; i++) {
                buffer[i] = i < value.Length ? value[i] : (byte)0xff;
            }
            return true;
        }

        /// <summary> Sends count bytes: the register address, then its data. False when the slave does not acknowledge. </summary>
        public bool Write(byte slaveAddress, byte[] buffer, byte count) {
            var map = ReadMap(slaveAddress);
            if (!IsOpened || map == null || count == 0) {
                return false;
            }
            if (count > 1) {
                map[buffer[0]] = buffer.Skip(1).Take(count - 1).ToArray();
                File.WriteAllText(MapPath(slaveAddress), JsonConvert.SerializeObject(
                    map.ToDictionary(r => $"0x{r.Key:X2}", r => BitConverter.ToString(r.Value).Replace('-', ' ')), Formatting.Indented));
            }
            return true;
        }

        /// <summary> Abandons the transfer in progress and frees the bus. </summary>
        public void Reset() {
        }

        public void GetGpioConfig(out byte direction, out byte mode, out byte function, out byte clockDivider) {
            var gpio = ReadGpio();
            direction = gpio.Direction;
            mode = gpio.Mode;
            function = gpio.Function;
            clockDivider = gpio.ClockDivider;
        }

        public void SetGpioConfig(byte direction, byte mode, byte function, byte clockDivider) {
            var gpio = ReadGpio();
            gpio.Direction = direction;
            gpio.Mode = mode;
            gpio.Function = function;
            gpio.ClockDivider = clockDivider;
            File.WriteAllText(Path.Combine(directory, "gpio.json"), JsonConvert.SerializeObject(gpio));
        }

        /// <summary> Sets the latch bits selected by mask to those of value. </summary>
        public void WriteLatch(byte value, byte mask) {
            var gpio = ReadGpio();
            gpio.Latch = (byte)((gpio.Latch & ~mask) | (value & mask));
            File.WriteAllText(Path.Combine(directory, "gpio.json"), JsonConvert.SerializeObject(gpio));
        }

        private GpioState ReadGpio() {
            var path = Path.Combine(directory, "gpio.json");
            return File.Exists(path) ? JsonConvert.DeserializeObject<GpioState>(File.ReadAllText(path)) : new GpioState();
        }

        private string MapPath(byte slaveAddress) => Path.Combine(directory, $"0x{slaveAddress:X2}.json");

        private Dictionary<byte, byte[]> ReadMap(byte slaveAddress) {
            var path = MapPath(slaveAddress);
            if (!File.Exists(path)) {
                return null;
            }
            return JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)).ToDictionary(
                r => Convert.ToByte(r.Key, 16),
                r => r.Value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(b => Convert.ToByte(b, 16)).ToArray());
        }
    }
}
