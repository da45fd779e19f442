using Valrator.Libraries.Core.Services;

namespace Valrator.Monitor.MonitorAgent.Services
{
    /// <summary>
    /// Checks for a newer agent while updating is enabled.
    /// </summary>
    public interface IUpdateService : IServiceBase
    {
    }
}
