/*
 * Logical operators with implicit values: And is 0 and Or is 1.
 */
namespace Valrator.Libraries.WebApi.CylanceApi
{
  public enum LogicalOperator
  {
    And,
    Or,
  }
}
