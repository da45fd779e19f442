/*
 * Response outcomes are numbered 1 to 5, so the default 0 matches no member.
 */
namespace Valrator.Libraries.WebApi.MonitorApi
{
  public enum AgentSettingsConfigureResponseType
  {
    UriConnectionError = 1,
    UnitNotRegistered = 2,
    Error = 3,
    Confirm = 4,
    ConnectionSaved = 5,
  }
}
