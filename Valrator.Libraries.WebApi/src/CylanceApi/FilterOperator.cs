/*
 * Filter comparison operators with implicit values, from IsLessThan at 0 to DoesNotContain at 10.
 */
namespace Valrator.Libraries.WebApi.CylanceApi
{
  public enum FilterOperator
  {
    IsLessThan,
    IsLessThanOrEqualTo,
    IsEqualTo,
    IsNotEqualTo,
    IsGreaterThanOrEqualTo,
    IsGreaterThan,
    StartsWith,
    EndsWith,
    Contains,
    IsContainedIn,
    DoesNotContain,
  }
}
