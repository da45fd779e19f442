using Valrator.Libraries.CoreFramework.Helpers;
using Xunit;

namespace Valrator.Tests {
    /// <summary> WMI reads through WmiUtility, on the WMI stand-in's data file (wmi-data.json). </summary>
    public class WmiTests {
        [Fact]
        public void FilteredPropertyIsReadFromTheUnitsData() {
            // The filter value holds backslashes, which WmiUtility escapes into the WQL string.
            var serial = WmiUtility.GetWmiProperty(null, "Win32_DiskDrive", "SerialNumber", "DeviceID", @"\\.\PHYSICALDRIVE1");

            Assert.Equal("VGH5KZ1G", serial.Value);
            Assert.Equal(@"Win32_DiskDrive.DeviceID=""\\\\.\\PHYSICALDRIVE1""", serial.Path);
        }
    }
}
