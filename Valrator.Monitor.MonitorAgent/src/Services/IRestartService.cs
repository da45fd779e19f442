using Valrator.Libraries.Core.Services;

namespace Valrator.Monitor.MonitorAgent.Services
{
    /// <summary>
    /// Restarts the agent's service after a long uptime.
    /// </summary>
    public interface IRestartService : IServiceBase
    {
    }
}
