/*
 * Pairs one SSDP property name with its string value for SsdpDevicePropertiesCollection lookups.
 */
namespace Valrator.Libraries.Switch.Ssdp
{
    public class SsdpDeviceProperty
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
