/*
 * Sets a fixed sense resistance and fixed conversion coefficients for one device family, whatever
 * the SMBus address, then forces the averaging window to 256 samples as the other family does.
 */
namespace Valrator.Libraries.PeachSMBus {
    public class PeachEFuse5066 : PeachEFuse {
        public PeachEFuse5066(PeachSMBusBridge peachSMBusBridge, byte smbusAddress) :
            base(peachSMBusBridge, smbusAddress) {

            SenseResistance = 3.636;
            TempCoefficients = new PeachSMBusBridge.ConversionCoefficients {
                m = 16000,
                b = 0,
                r = -3
            };
            CurrentCoefficients = new PeachSMBusBridge.ConversionCoefficients {
                m = 15076,
                b = -503.9,
                r = -2
            };
            PowerCoefficients = new PeachSMBusBridge.ConversionCoefficients {
                m = 1701,
                b = -4000,
                r = -3
            };
            VauxCoefficients = new PeachSMBusBridge.ConversionCoefficients {
                m = 13774,
                b = 73,
                r = -1
            };
            // Input voltage with m 4617, b -140 and r -2 reads as (raw*100 + 140)/4617, so a raw
            // word of 2000 gives about 43.35.
            VoltageInCoefficients = new PeachSMBusBridge.ConversionCoefficients {
                m = 4617,
                b = -140,
                r = -2
            };
            VoltageOutCoefficients = new PeachSMBusBridge.ConversionCoefficients {
                m = 4602,
                b = 500,
                r = -2
            };

            // The device stores exponent 8 for 256 samples, and it is written only when the value
            // read back differs.
            if (GetSamplesForAverage() != 256) {
                SetSamplesForAverage(256);
            }
        }
    }
}
