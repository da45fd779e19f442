/*
 * Zone update types with implicit values: Production 0, Test 1, Pilot 2.
 */
namespace Valrator.Libraries.WebApi.CylanceApi
{
  public enum ZoneUpdateType
  {
    Production,
    Test,
    Pilot,
  }
}
