/*
 * Request kinds start at 1, so the default value 0 matches no member.
 */
namespace Valrator.Libraries.WebApi.MonitorApi
{
  public enum AgentSettingsConfigureRequestType
  {
    Validate = 1,
    Save = 2,
  }
}
