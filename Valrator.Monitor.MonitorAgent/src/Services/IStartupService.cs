using Valrator.Libraries.Core.Services;

namespace Valrator.Monitor.MonitorAgent.Services
{
    /// <summary>
    /// The first service the agent starts, before the unit key and the settings.
    /// </summary>
    public interface IStartupService : IServiceBase
    {
    }
}
