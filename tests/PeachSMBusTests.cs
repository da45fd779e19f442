using System;
using System.IO;
using Valrator.Libraries.PeachSMBus;
using Xunit;

namespace Valrator.Tests {
    /// <summary> eFuse readings and backplane registers through the bridge, on the register-map device stand-in. </summary>
    public class PeachSMBusTests : IDisposable {
        /// <summary>
        /// Each test instance gets its own directory, so the register files of different tests
        /// never mix.
        /// </summary>
        private readonly string deviceDirectory = Path.Combine(Path.GetTempPath(), "smbus-" + Guid.NewGuid().ToString("N"));

        public PeachSMBusTests() {
            Directory.CreateDirectory(deviceDirectory);
            // The bridge finds its device files through this variable, so it must be set before
            // OpenDevice.
            Environment.SetEnvironmentVariable("VALRATOR_SMBUS_DEVICE_DIR", deviceDirectory);
        }

        public void Dispose() {
            Environment.SetEnvironmentVariable("VALRATOR_SMBUS_DEVICE_DIR", null);
            Directory.Delete(deviceDirectory, true);
        }

        private PeachSMBusBridge Open(byte address, string registers) {
            // The file name is the address as two hex digits, for example 0xa0 gives "0xA0.json".
            File.WriteAllText(Path.Combine(deviceDirectory, $"0x{address:X2}.json"), registers);
            return PeachSMBusBridge.OpenDevice(0);
        }

        [Fact]
        public void EFuse5066ConvertsItsRegisters() {
            // The temperature word carries noise in its top nibble, which is not part of the 12-bit reading.
            var bridge = Open(0xa0, @"{ ""0xDB"": ""08"", ""0xD0"": ""DC 05"", ""0xDE"": ""00 04"", ""0xDD"": ""A6 08"", ""0xDF"": ""00 01"", ""0x8D"": ""90 F1"" }");
            PeachEFuse efuse = new PeachEFuse5066(bridge, 0xa0);

            Assert.Equal(1.0837, efuse.GetVaux(), 4);
            Assert.Equal(1.8772, efuse.GetAverageInputCurrent(), 4);
            Assert.Equal(48.0009, efuse.GetAverageOutputVoltage(), 4);
            Assert.Equal(42.0383, efuse.GetAverageInputPower(), 4);
            Assert.Equal(25.0, efuse.GetTemperature(), 4);
        }

        [Fact]
        public void EFuse25066ScalesByTheSenseResistanceOfItsAddress() {
            var bridge = Open(0x2c, @"{ ""0xDB"": ""08"", ""0xD0"": ""D7 0D"", ""0xDE"": ""00 02"", ""0xDD"": ""50 0A"", ""0xDF"": ""00 03"", ""0x8D"": ""F0 01"" }");
            PeachEFuse efuse = new PeachEFuse25066(bridge, 0x2c);

            Assert.Equal(1.0, efuse.GetVaux(), 4);
            Assert.Equal(4.2475, efuse.GetAverageInputCurrent(), 4);
            Assert.Equal(12.0435, efuse.GetAverageOutputVoltage(), 4);
            Assert.Equal(111.9666, efuse.GetAverageInputPower(), 4);
            Assert.Equal(31.0, efuse.GetTemperature(), 4);
        }

        [Fact]
        public void NegativeLimitWordIsWrittenAsTwelveBitTwosComplement() {
            var bridge = Open(0xa0, @"{ ""0xDB"": ""08"" }");
            // 0 A with b = -503.9 gives the word -5 (0xFFFB), of which the low 12 bits go to the register.
            new PeachEFuse5066(bridge, 0xa0).SetInputCurrentWarnLimit(0.0);

            var word = new byte[2];
            // The low 12 bits of 0xFFFB are 0x0FFB, stored low byte first as FB 0F.
            bridge.readTelementryRegister(0xa0, 0x5d, 2, word);
            Assert.Equal(new byte[] { 0xfb, 0x0f }, word);
        }

        [Fact]
        public void BackplaneRegistersReadAndWrite() {
            var bridge = Open(0xc0, @"{ ""0x38"": ""0A"", ""0x42"": ""03"", ""0x44"": ""00"", ""0x46"": ""00"" }");
            var presence = new byte[1];
            var alarms = new byte[1];
            bridge.readTelementryRegister(0xc0, 0x38, 1, presence);
            bridge.readTelementryRegister(0xc0, 0x42, 1, alarms);
            Assert.Equal(0x0a, presence[0]);
            Assert.Equal(0x03, alarms[0]);

            // The first byte is the register and the second is its value.
            bridge.writeData(0xc0, new byte[] { 0x42, 0x02 }, 2);
            bridge.writeData(0xc0, new byte[] { 0x44, 0x05 }, 2);
            bridge.writeData(0xc0, new byte[] { 0x46, 0x01 }, 2);
            foreach (var (register, value) in new[] { (0x42, 0x02), (0x44, 0x05), (0x46, 0x01) }) {
                var buffer = new byte[1];
                bridge.readTelementryRegister(0xc0, (byte)register, 1, buffer);
                Assert.Equal(value, buffer[0]);
            }
        }

        [Fact]
        public void UnansweredReadCountsABusResetAndThrows() {
            var bridge = Open(0xc0, @"{ ""0x38"": ""0F"" }");
            // Address 0x2e has no file, so the read goes unanswered: one bus reset is counted, and
            // then the read throws.
            Assert.Throws<IOException>(() => bridge.readTelementryRegister(0x2e, 0xd0, 2, new byte[2]));
            Assert.Equal(1, bridge.ResetCount);
        }
    }
}
