/*
 * Sort order with implicit values: Ascending is 0 and Descending is 1.
 */
namespace Valrator.Libraries.WebApi.CylanceApi
{
  public enum SortDirection
  {
    Ascending,
    Descending,
  }
}
