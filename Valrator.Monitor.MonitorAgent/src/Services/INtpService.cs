using Valrator.Libraries.Core.Services;

namespace Valrator.Monitor.MonitorAgent.Services
{
    /// <summary>
    /// Answers NTP queries from the unit's internal network.
    /// </summary>
    public interface INtpService : IServiceBase
    {
    }
}
