/*
 * Maps a MAC address string to a vendor name through an OUI lookup.
 */
namespace Valrator.Libraries.Monitoring.Services
{
	public interface IOuiLookupService
	{
		string GetVendor(string mac);
	}
}
