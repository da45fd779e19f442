using System;
using System.IO;
using System.Linq;
using System.Text;

namespace Valrator.Libraries.PeachSMBus {
    public abstract class PeachEFuse {
        private enum RegisterAddresses : byte {
            READ_EIN = 0x86,
            READ_VIN = 0x88,
            MFR_READ_IIN = 0xd1,
            MFR_READ_PIN = 0xd2,
            READ_TEMPERATURE_1 = 0x8d,
            READ_VOUT = 0x8b,
            READ_VAUX = 0xd0,
            READ_AVG_VIN = 0xdc,
            READ_AVG_VOUT = 0xdd,
            READ_AVG_PIN = 0xdf,
            READ_AVG_IIN = 0xde,
            READ_BLOCK = 0xda,
            READ_AVERAGE_BLOCK = 0xe2,
            BLACK_BOX_READ = 0xe0,
            READ_DIAGNOSTIC_WORD = 0xe1,
            CLEAR_FAULTS = 0x03,
            OPERATION = 0x01,
            OT_WARN_LIMIT = 0x51,
            OT_FAULT_LIMIT = 0x4f,
            VOUT_UV_WARN_LIMIT = 0x43,
            VIN_OV_WARN_LIMIT = 0x57,
            VIN_UV_WARN_LIMIT = 0x58,
            IIN_OC_WARN_LIMIT = 0x5d,
            MFR_PIN_OP_WARN_LIMIT = 0xd4,
            ALERT_MASK = 0xd8,
            STATUS_INPUT = 0x7C,
            GATE_MASK = 0xd9,
            SAMPLES_FOR_AVG = 0xdb,
            MFR_MODEL = 0x9a,
            MFR_ID = 0x99,
            MFR_REVISION = 0x9b,
        }

        protected PeachSMBusBridge.ConversionCoefficients CurrentCoefficients;
        protected PeachSMBusBridge.ConversionCoefficients PowerCoefficients;
        protected PeachSMBusBridge.ConversionCoefficients TempCoefficients;
        protected PeachSMBusBridge.ConversionCoefficients VauxCoefficients;
        protected PeachSMBusBridge.ConversionCoefficients VoltageInCoefficients;
        protected PeachSMBusBridge.ConversionCoefficients VoltageOutCoefficients;

        protected double SenseResistance;
        protected byte SMBusAddress;
        protected PeachSMBusBridge peachSMBusBridge;


        protected PeachEFuse(PeachSMBusBridge peachSMBusBridge, byte smbusAddress) {
            this.peachSMBusBridge = peachSMBusBridge;
            this.SMBusAddress = smbusAddress;
        }

        /// <summary> Instantaneous Input Current </summary>
        public double GetInputCurrent() {
            var coefficients = CurrentCoefficients;
            // Multiplying the slope by the sense resistance converts the sense-voltage scale into
            // current. The local copy keeps CurrentCoefficients itself unscaled for later calls.
            coefficients.m = coefficients.m * SenseResistance;
            return readTelementryRegister(RegisterAddresses.MFR_READ_IIN, coefficients);
        }

        /// <summary> Manufacture ID </summary>
        public String GetMfrId() {
            return readString(RegisterAddresses.MFR_ID);
        }

        /// <summary> Manufacturing Model </summary>
        public String GetMfrModel() {
            return readString(RegisterAddresses.MFR_MODEL);
        }

        /// <summary> Manufacturing Revision </summary>
        public String GetMfrRevision() {
            return readString(RegisterAddresses.MFR_REVISION);
        }

        /// <summary> Manufacturing Diagnostic Word </summary>
        public PeachSMBusBridge.MfrStatusFlags GetMfrDiagnosticStatus() {
            byte[] val = new byte[PeachSMBusBridge.HID_SMBUS_MAX_READ_RESPONSE_SIZE];
            peachSMBusBridge.readTelementryRegister(SMBusAddress, (byte)RegisterAddresses.READ_DIAGNOSTIC_WORD, 2, val);
            return new PeachSMBusBridge.MfrStatusFlags(val);
        }

        /// <summary> Status Input Field</summary>
        public PeachSMBusBridge.InputStatusFlags GetInputStatus() {
            byte[] val = new byte[PeachSMBusBridge.HID_SMBUS_MAX_READ_RESPONSE_SIZE];
            peachSMBusBridge.readTelementryRegister(SMBusAddress, (byte)RegisterAddresses.STATUS_INPUT, 1, val);
            return new PeachSMBusBridge.InputStatusFlags(val);
        }

        /// <summary> GetAlertMask is used to determine which bits in STATUS_WORD can contribute to assertion of the ALERTB output signal. </summary>
        public PeachSMBusBridge.AlertMaskFlags GetAlertMask() {
            byte[] val = new byte[PeachSMBusBridge.HID_SMBUS_MAX_READ_RESPONSE_SIZE];
            peachSMBusBridge.readTelementryRegister(SMBusAddress, (byte)RegisterAddresses.ALERT_MASK, 2, val);
            return new PeachSMBusBridge.AlertMaskFlags(val);
        }

        /// <summary> SetAlertMask is used to determine which bits in STATUS_WORD can contribute to assertion of the ALERTB output signal. </summary>
        public void SetAlertMask(PeachSMBusBridge.AlertMaskFlags value) {
            byte[] data = new byte[PeachSMBusBridge.HID_SMBUS_MAX_WRITE_REQUEST_SIZE];
            data[0] = (byte)RegisterAddresses.ALERT_MASK;
            // The 16-bit mask is sent low byte first, followed by the high byte.
            data[1] = (byte)(value.raw & 0xff);
            data[2] = (byte)((value.raw >> 8) & 0xff);
            peachSMBusBridge.writeData(SMBusAddress, data, 3);
        }

        /// <summary>
        /// GateMask is used to determine which faults shall cause the eFuse to be powered down.
        /// </summary>
        public PeachSMBusBridge.GateMaskFlags GetGateMask() {
            byte[] val = new byte[PeachSMBusBridge.HID_SMBUS_MAX_READ_RESPONSE_SIZE];
            peachSMBusBridge.readTelementryRegister(SMBusAddress, (byte)RegisterAddresses.GATE_MASK, 1, val);
            return new PeachSMBusBridge.GateMaskFlags(val);
        }

        /// <summary>
        /// GateMask is used to determine which faults shall cause the eFuse to be powered down.
        /// </summary>
        public void SetGateMask(PeachSMBusBridge.GateMaskFlags value) {
            byte[] data = new byte[PeachSMBusBridge.HID_SMBUS_MAX_WRITE_REQUEST_SIZE];
            data[0] = (byte)RegisterAddresses.GATE_MASK;
            // Only the low byte of raw is sent, because the gate mask is a single byte.
            data[1] = (byte)(value.raw & 0xff);
            peachSMBusBridge.writeData(SMBusAddress, data, 2);
        }
        /// <summary> Instantaneous voltage measured on the AUXP/N pins. </summary>
        public double GetVaux() {
            return readTelementryRegister(RegisterAddresses.READ_VAUX, VauxCoefficients);
        }

        /// <summary> Instantaneous input power. </summary>
        public double GetInputPower() {
            // Power uses the same sense-resistance scaling as current. The product lives only in
            // this local copy.
            var coefficients = PowerCoefficients;
            coefficients.m = coefficients.m * SenseResistance;
            return readTelementryRegister(RegisterAddresses.MFR_READ_PIN, coefficients);
        }

        /// <summary> The average of the last several samples of input current.The number of samples used
        //for the average can be changed by writing to the SAMPLES_FOR_AVG register</summary>
        public double GetAverageInputCurrent() {
            var coefficients = CurrentCoefficients;
            coefficients.m = coefficients.m * SenseResistance;
            return readTelementryRegister(RegisterAddresses.READ_AVG_IIN, coefficients);
        }

        /// <summary> The average of the last several samples of input power.The number of samples used for
        // the average can be changed by writing to the SAMPLES_FOR_AVG register</summary>
        public double GetAverageInputPower() {
            var coefficients = PowerCoefficients;
            coefficients.m = coefficients.m * SenseResistance;
            return readTelementryRegister(RegisterAddresses.READ_AVG_PIN, coefficients);
        }

        /// <summary> Instantaneous temperature from the sense die.</summary>
        public double GetTemperature() {
            return readTelementryRegister(RegisterAddresses.READ_TEMPERATURE_1, TempCoefficients);
        }

        /// <summary> Instantaneous voltage measured on the VIN pin </summary>
        public double GetInputVoltage() {
            return readTelementryRegister(RegisterAddresses.READ_VIN, VoltageInCoefficients);
        }

        /// <summary> Average Direct Voltage on the VIN Pin</summary>
        public double GetAverageInputVoltage() {
            return readTelementryRegister(RegisterAddresses.READ_AVG_VIN, VoltageInCoefficients);
        }

        /// <summary> Average Direct voltage on the VOUT Pin</summary>
        public double GetAverageOutputVoltage() {
            return readTelementryRegister(RegisterAddresses.READ_AVG_VOUT, VoltageOutCoefficients);
        }

        /// <summary> Instantaneous voltage on the VOUTP pin. </summary>
        public double GetOutputVoltage() {
            return readTelementryRegister(RegisterAddresses.READ_VOUT, VoltageOutCoefficients);
        }

        /// <summary> Read Telemetry Block </summary>
        public PeachSMBusBridge.TelemetryBlock GetTelemetry() {
            return readBlock(RegisterAddresses.READ_BLOCK);
        }
        /// <summary> Black Box Register for Telemetry </summary>
        public PeachSMBusBridge.TelemetryBlock GetBlackBoxTelemetry() {
            return readBlock(RegisterAddresses.BLACK_BOX_READ);
        }
        /// <summary> Get Telemetry Averages </summary>
        public PeachSMBusBridge.TelemetryBlock GetAverageTelemetry() {
            return readBlock(RegisterAddresses.READ_AVERAGE_BLOCK);
        }
        /// <summary> Get the number of telemtry samples the EFuse takes for each telemetry measurement </summary>
        public UInt16 GetSamplesForAverage() {
            byte[] val = new byte[PeachSMBusBridge.HID_SMBUS_MAX_READ_RESPONSE_SIZE];
            peachSMBusBridge.readTelementryRegister(SMBusAddress, (byte)RegisterAddresses.SAMPLES_FOR_AVG, 1, val);
            // convert to number of samples
            return (UInt16)(1 << val[0]);
        }
        /// <summary> Set the number of telemtry samples the EFuse takes for each telemetry measurement </summary>
        public void SetSamplesForAverage(UInt16 value) {
            // convet to binary exponent
            byte exponent = 0;
            // This is floor(log2(value)), so values that are not a power of two round down: 300
            // becomes exponent 8, which is 256 samples. Both 0 and 1 give exponent 0, which is 1
            // sample.
            while (value > 1) {
                exponent++;
                value >>= 1;
            }

            byte[] data = new byte[PeachSMBusBridge.HID_SMBUS_MAX_WRITE_REQUEST_SIZE];
            data[0] = (byte)RegisterAddresses.SAMPLES_FOR_AVG;
            data[1] = exponent;
            peachSMBusBridge.writeData(SMBusAddress, data, 2);
        }

        /// <summary> Clear Fault Register and/or Warnings </summary>
        public void ClearFaults() {
            byte[] val = new byte[PeachSMBusBridge.HID_SMBUS_MAX_READ_RESPONSE_SIZE];
            val[0] = (byte)(RegisterAddresses.CLEAR_FAULTS);
            // CLEAR_FAULTS is a command-only write, so just the register byte is sent with no
            // data.
            peachSMBusBridge.writeData(SMBusAddress, val, 1);
        }

        /// <summary> Resets from fault condition </summary>
        public void ResetFromFault() {
            // Writing 0x00 and then 0x80 to OPERATION turns the output off and back on, which is
            // how the fault is cleared. The order matters: on must be written last so the eFuse
            // ends up enabled.
            SetOperation(0x00);
            SetOperation(0x80);
        }
        /// <summary> Get current over temperature warning limit.</summary>
        public double GetOverTemperatureWarnLimit() {
            return readTelementryRegister(RegisterAddresses.OT_WARN_LIMIT, TempCoefficients);
        }

        /// <summary> Set current over temperature warning limit.
        // This can range from 0 degrees C  to a max of 256 degrees C</summary>
        public void SetOverTemperatureWarnLimit(double value) {
            // Out-of-range values throw here rather than being clamped, unlike the voltage,
            // current and power limit setters.
            if (value < 0 || value > 256) { throw new ArgumentOutOfRangeException("value"); }// See Spec Sheet for Values
            writeWord(RegisterAddresses.OT_WARN_LIMIT, TempCoefficients, value);
        }

        /// <summary> Get current over temperature FAULT Limit</summary>
        public double GetOverTemperatureFaultLimit() {
            return readTelementryRegister(RegisterAddresses.OT_FAULT_LIMIT, TempCoefficients);
        }

        /// <summary> Set current over temperature FAULT Limit</summary>
        public void SetOverTemperatureFaultLimit(double value) {
            // The same 0 to 256 range check as the warning limit is applied, and it throws instead
            // of clamping.
            if (value < 0 || value > 256) {
                throw new ArgumentOutOfRangeException("value");
            }

            writeWord( RegisterAddresses.OT_FAULT_LIMIT, TempCoefficients, value);
        }
        /// <summary> Get the undervoltage warning limit</summary>
        public double GetOutputUndervoltageWarnLimit() {
            return readTelementryRegister(RegisterAddresses.VOUT_UV_WARN_LIMIT, VoltageOutCoefficients);
        }


        /// <summary>  Set the undervoltage warning limit</summary>
        public void SetOutputUndervoltageWarnLimit(double value) {
            // 0x0fff is the largest 12-bit register word. Converting it gives the highest limit in
            // engineering units that the register can represent.
            byte[] maxValueByteArray = new byte[] { 0xff, 0x0f};  
            double maxValue = registerWordToValue(maxValueByteArray, VoltageOutCoefficients);


            // clamp to the range the register can hold
            if (value < 0.0) { value = 0.0; }  
            else if (value > maxValue) { value = maxValue; }
            writeWord(RegisterAddresses.VOUT_UV_WARN_LIMIT, VoltageOutCoefficients, value);
        }

        /// <summary> Get  the undervoltage warning limit</summary>
        public double GetInputUndervoltageWarnLimit() {
            return readTelementryRegister(RegisterAddresses.VIN_UV_WARN_LIMIT, VoltageInCoefficients);
        }

        /// <summary> Set  the undervoltage warning limit</summary>
        public void setInputUndervoltageWarnLimit(double value) {
            byte[] maxValueByteArray = new byte[] { 0xff, 0x0f };
            double maxValue = registerWordToValue(maxValueByteArray, VoltageInCoefficients);

            // clamp to the range the register can hold
            if (value < 0.0) { value = 0.0; } else if (value > maxValue) { value = maxValue; }
            writeWord(RegisterAddresses.VIN_UV_WARN_LIMIT, VoltageInCoefficients, value);
        }
        /// <summary> Get the overcurrent warning limit.</summary>
        public double GetInputCurrentWarnLimit() {
            var coefficients = CurrentCoefficients;
            coefficients.m = coefficients.m * SenseResistance;
            return readTelementryRegister(RegisterAddresses.IIN_OC_WARN_LIMIT, coefficients);
        }

        /// <summary> Set the overcurrent warning limit.</summary>
        public void SetInputCurrentWarnLimit(double value) {
            var coefficients = CurrentCoefficients;
            coefficients.m = coefficients.m * SenseResistance;

            // The maximum is computed with the resistance-scaled coefficients, so the clamp
            // matches the scaling used when the value is written.
            byte[] maxValueByteArray = new byte[] { 0xff, 0x0f };
            double maxValue = registerWordToValue(maxValueByteArray, coefficients);
            // clamp to the range the register can hold
            if (value < 0.0) { value = 0.0; } else if (value > maxValue) { value = maxValue; }
            writeWord(RegisterAddresses.IIN_OC_WARN_LIMIT, coefficients, value);
        }


        /// <summary> Get the over voltage warning limit.</summary>
        public double GetInputOvervoltageWarnLimit() {
            return readTelementryRegister(RegisterAddresses.VIN_OV_WARN_LIMIT, VoltageInCoefficients);
        }

        /// <summary> Set the over voltage warning limit.</summary>
        public void SetInputOvervoltageWarnLimit(double value) {
            byte[] maxValueByteArray = new byte[] { 0xff, 0x0f };
            double maxValue = registerWordToValue(maxValueByteArray, VoltageInCoefficients);

            // clamp to the range the register can hold
            if (value < 0.0) { value = 0.0; } else if (value > maxValue) { value = maxValue; }
            writeWord(RegisterAddresses.VIN_OV_WARN_LIMIT, VoltageInCoefficients, value);
        }

        /// <see cref="GetInputCurrentWarnLimit"/>
        public double GetInputPowerWarnLimit() {
            var coefficients = PowerCoefficients;
            coefficients.m = coefficients.m * SenseResistance;
            return readTelementryRegister(RegisterAddresses.MFR_PIN_OP_WARN_LIMIT, coefficients);
        }

        /// <see cref="SetInputCurrentWarnLimit"/>
        public void SetInputPowerWarnLimit(double value) {
            var coefficients = PowerCoefficients;
            coefficients.m = coefficients.m * SenseResistance;

            byte[] maxValueByteArray = new byte[] { 0xff, 0x0f };
            double maxValue = registerWordToValue(maxValueByteArray, coefficients);

            // clamp to the range the register can hold
            if (value < 0.0) { value = 0.0; } else if (value > maxValue) { value = maxValue; }
            writeWord(RegisterAddresses.MFR_PIN_OP_WARN_LIMIT, coefficients, value);
        }

        /// <summary> Get an Operation setting </summary>
        public Byte GetOperation() {
            byte[] val = new byte[PeachSMBusBridge.HID_SMBUS_MAX_READ_RESPONSE_SIZE];
            peachSMBusBridge.readTelementryRegister(SMBusAddress, (byte)RegisterAddresses.OPERATION, 1, val);
            return val[0];
        }

        /// <summary> Set an Operation setting </summary>
        public void SetOperation(Byte value) {
            byte[] data = new byte[PeachSMBusBridge.HID_SMBUS_MAX_WRITE_REQUEST_SIZE];
            data[0] = (byte)RegisterAddresses.OPERATION;
            data[1] = value;
            peachSMBusBridge.writeData(SMBusAddress, data, 2);
        }




        /**///**///**///**///**///**///**///**///**///**/
        /** CONVERSION  FUNCTIONS                     **/
        /**///**///**///**///**///**///**///**///**///**/
        /// <summary> Read a telemetry block of 12 bytes (0x0C) of data.</summary>
        private PeachSMBusBridge.TelemetryBlock readBlock(RegisterAddresses register) {
            byte[] val = new byte[PeachSMBusBridge.HID_SMBUS_MAX_READ_RESPONSE_SIZE];
            peachSMBusBridge.readTelementryRegister(SMBusAddress, (byte)register, 13, val);

            // The first byte is the block length the device reports. Anything other than 12 means
            // the layout parsed below cannot be trusted, so the read is rejected instead of
            // decoding garbage.
            if (val[0] != 12) {
                // smbus client misconfigured
                throw new IOException("Invalid response from device on SMBus");
            }

            // all data is off by one
            PeachSMBusBridge.TelemetryBlock rv;
            // Field offsets are one more than their position in the payload because val[0] is the
            // length byte. Current sits at 3, output voltage at 5, input voltage at 7, power at 9
            // and temperature at 0xb. Each offset is the low byte of a two-byte word.
            rv.statusWord = new PeachSMBusBridge.MfrStatusFlags(val.Skip(1).ToArray());
            // Each Skip creates a new array, and registerWordToValue reads only its first two
            // bytes.
            rv.temperature = registerWordToValue(val.Skip(0xb).ToArray(), TempCoefficients);
            rv.inputVoltage = registerWordToValue(val.Skip(0x7).ToArray(), VoltageInCoefficients);
            rv.outputVoltage = registerWordToValue(val.Skip(0x5).ToArray(), VoltageOutCoefficients);

            var coefficients = CurrentCoefficients;
            // Current and power scale with the sense resistor, so m is multiplied by the
            // resistance in a local copy. The shared coefficient field is left unchanged.
            coefficients.m = coefficients.m * SenseResistance;
            rv.inputCurrent = registerWordToValue(val.Skip(0x3).ToArray(), coefficients);

            coefficients = PowerCoefficients;
            coefficients.m = coefficients.m * SenseResistance;
            rv.inputPower = registerWordToValue(val.Skip(0x9).ToArray(), coefficients);

            return rv;
        }

        /// <summary> Read a  string from SMBus and scrub it</summary>
        private String readString(RegisterAddresses address) {
            byte[] val = new byte[PeachSMBusBridge.HID_SMBUS_MAX_READ_RESPONSE_SIZE];
            // The full buffer size is requested because the string length is not known until
            // val[0] is read.
            peachSMBusBridge.readTelementryRegister(SMBusAddress, (byte)address, (UInt16)PeachSMBusBridge.HID_SMBUS_MAX_READ_RESPONSE_SIZE, val);

            // For string values, the first value is the size of the string. None are over 255 in size, so a single byte is fine.
            byte stringLength = val[0]; 
            StringBuilder sb = new StringBuilder(stringLength);
            for (int i = 0; i < stringLength; i++) {
                // Zero bytes are skipped, so NUL padding inside the reported length does not
                // appear in the result.
                if (val[i + 1] > 0) {
                    // Each byte maps straight to a char, which suits single-byte ASCII text only.
                    sb.Append((char)val[i + 1]);
                }
            }
            return sb.ToString();
        }


        /// <summary> Read a  telementry value and convert it to the proper units </summary>
        private double readTelementryRegister(RegisterAddresses register, PeachSMBusBridge.ConversionCoefficients coefficients) {
            byte[] val = new byte[PeachSMBusBridge.HID_SMBUS_MAX_READ_RESPONSE_SIZE];
            peachSMBusBridge.readTelementryRegister(SMBusAddress, (byte)register, 2, val);
            return registerWordToValue(val, coefficients);
        }

        /// <summary> Convert 2 byte double based number to double </summary>
        private double registerWordToValue(byte[] registerWord, PeachSMBusBridge.ConversionCoefficients coefficients) {
            // Only the low 12 bits of the word are used: the low nibble of byte 1 is the high part
            // and byte 0 the low part. For bytes { 0xff, 0x0f } that gives 0xfff, which is 4095.
            int shiftedWord = (((registerWord[1] & 0xf) << 8) + registerWord[0]);
            // This solves Y = (m*X + b) * 10^r for X, so it gives X = (Y * 10^-r - b) / m. If m is
            // zero the result is infinite or NaN, not an exception.
            return ((1 / coefficients.m) * (shiftedWord * Math.Pow(10, -coefficients.r) - coefficients.b));
        }

        /// <summary> convert actual value to register units </summary>
        private Int16 registerValueToWord(double val, PeachSMBusBridge.ConversionCoefficients coefficients) {
            // This is the inverse of registerWordToValue. The cast to Int16 truncates toward zero,
            // so a write followed by a read can come back slightly lower than the value set. A
            // product above 32767 does not fit in an Int16.
            return (Int16)((coefficients.m * val + coefficients.b) * Math.Pow(10, coefficients.r));
        }

        /// <summary> Write a 2 byte value to a specied register</summary>
        private void writeWord(RegisterAddresses registerAddress, PeachSMBusBridge.ConversionCoefficients coefficients, double val) {
            byte[] vals = new byte[PeachSMBusBridge.HID_SMBUS_MAX_WRITE_REQUEST_SIZE];
            vals[0] = (byte)registerAddress;
            Int16 word = registerValueToWord(val, coefficients);

            vals[1] = (byte)(word & 0xff);
            // Only 4 bits of the high byte are sent, which keeps the word in the 12-bit field. Any
            // bits above 0xfff, and the sign bits of a negative word, are dropped without error.
            vals[2] = (byte)((word >> 8) & 0xf);
            peachSMBusBridge.writeData(SMBusAddress, vals, 3);
        }


    }
}
