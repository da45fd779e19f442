/*
 * Configures the eFuse base class for one device family by choosing a sense resistance and six
 * sets of conversion coefficients from the SMBus address. The base read and write helpers later
 * use these to turn 12-bit register words into physical values and back. The three known addresses
 * share identical coefficients and differ only in sense resistance, which the base class
 * multiplies into the current and power slopes. After configuration the constructor talks to the
 * device and forces its averaging window to 256 samples.
 */
namespace Valrator.Libraries.PeachSMBus {
    public class PeachEFuse25066 : PeachEFuse {
        public PeachEFuse25066(PeachSMBusBridge peachSMBusBridge, byte smbusAddress) :
            base(peachSMBusBridge, smbusAddress) {

            // Any address other than 0x2A, 0x2C or 0x2E falls to the default branch, which assigns
            // nothing, so the resistance and coefficient fields keep the values they held before.
            switch (smbusAddress) {
                case 0x2A:
                    // Sense resistance affects only current and power. Here the current slope
                    // 13661 becomes 27322, so a raw word of 1000 reads as (1000*100 + 5200)/27322
                    // ≈ 3.85.
                    SenseResistance = 2;
                    // With m 16000, b 0 and r -3, temperature is raw*1000/16000, so a raw word of
                    // 400 reads as 25.
                    TempCoefficients = new PeachSMBusBridge.ConversionCoefficients {
                        m = 16000,
                        b = 0,
                        r = -3
                    };
                    CurrentCoefficients = new PeachSMBusBridge.ConversionCoefficients {
                        m = 13661,
                        b = -5200,
                        r = -2
                    };
                    PowerCoefficients = new PeachSMBusBridge.ConversionCoefficients {
                        m = 736,
                        b = -3300,
                        r = -2
                    };
                    VauxCoefficients = new PeachSMBusBridge.ConversionCoefficients {
                        m = 3546,
                        b = -3,
                        r = 0
                    };
                    VoltageInCoefficients = new PeachSMBusBridge.ConversionCoefficients {
                        m = 22070,
                        b = -1800,
                        r = -2
                    };
                    VoltageOutCoefficients = new PeachSMBusBridge.ConversionCoefficients {
                        m = 22070,
                        b = -1800,
                        r = -2
                    };
                    break;
                case 0x2C:
                    // Only the sense resistance differs from the 0x2A branch, so the same current
                    // register reading gives a value about 2/0.972 ≈ 2.06 times larger here.
                    SenseResistance = 0.972;
                    TempCoefficients = new PeachSMBusBridge.ConversionCoefficients {
                        m = 16000,
                        b = 0,
                        r = -3
                    };
                    CurrentCoefficients = new PeachSMBusBridge.ConversionCoefficients {
                        m = 13661,
                        b = -5200,
                        r = -2
                    };
                    PowerCoefficients = new PeachSMBusBridge.ConversionCoefficients {
                        m = 736,
                        b = -3300,
                        r = -2
                    };
                    VauxCoefficients = new PeachSMBusBridge.ConversionCoefficients {
                        m = 3546,
                        b = -3,
                        r = 0
                    };
                    VoltageInCoefficients = new PeachSMBusBridge.ConversionCoefficients {
                        m = 22070,
                        b = -1800,
                        r = -2
                    };
                    VoltageOutCoefficients = new PeachSMBusBridge.ConversionCoefficients {
                        m = 22070,
                        b = -1800,
                        r = -2
                    };
                    break;
                case 0x2E:
                    SenseResistance = 1.213;
                    TempCoefficients = new PeachSMBusBridge.ConversionCoefficients {
                        m = 16000,
                        b = 0,
                        r = -3
                    };
                    CurrentCoefficients = new PeachSMBusBridge.ConversionCoefficients {
                        m = 13661,
                        b = -5200,
                        r = -2
                    };
                    PowerCoefficients = new PeachSMBusBridge.ConversionCoefficients {
                        m = 736,
                        b = -3300,
                        r = -2
                    };
                    VauxCoefficients = new PeachSMBusBridge.ConversionCoefficients {
                        m = 3546,
                        b = -3,
                        r = 0
                    };
                    VoltageInCoefficients = new PeachSMBusBridge.ConversionCoefficients {
                        m = 22070,
                        b = -1800,
                        r = -2
                    };
                    VoltageOutCoefficients = new PeachSMBusBridge.ConversionCoefficients {
                        m = 22070,
                        b = -1800,
                        r = -2
                    };
                    break;
                default:
                break;
            }

            // This runs after the base constructor has stored the bridge and address, so the
            // device can be reached here. The register holds a power-of-two exponent:
            // SetSamplesForAverage(256) halves 256 eight times and writes exponent 8, and reading
            // first skips the write when the exponent is already 8.
            if (GetSamplesForAverage() != 256) {
                SetSamplesForAverage(256);
            }
        }
    }
}
