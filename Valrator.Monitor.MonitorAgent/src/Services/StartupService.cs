using System;
using Microsoft.Extensions.Logging;
using Valrator.Libraries.Core.Services;

namespace Valrator.Monitor.MonitorAgent.Services
{
    /// <summary>
    /// Logs the start of the agent: its version, the machine and the folder it runs from (where it
    /// keeps its settings and logs).
    /// </summary>
    public class StartupService : ServiceBase, IStartupService
    {
        public StartupService(ILogger<StartupService> logger) : base(logger)
        {
            Logger.LogInformation("Starting MonitorAgent {version} on {machine} in {folder}.",
                GetType().Assembly.GetName().Version, Environment.MachineName, AppDomain.CurrentDomain.BaseDirectory);
        }
    }
}
