namespace Valrator.Libraries.WebApi.MonitorApi
{
  /// <summary>
  /// Statuses with implicit values: the default 0 is Unknown and Info is 5.
  /// </summary>
  public enum DashboardObjectStatus
  {
    Unknown,
    Disabled,
    Valid,
    Warning,
    Error,
    Info,
  }
}
