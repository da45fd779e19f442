/*
 * Priority levels with implicit values: Low 0, Medium 1, High 2.
 */
namespace Valrator.Libraries.WebApi.CylanceApi
{
  public enum ThreatPriority
  {
    Low,
    Medium,
    High,
  }
}
