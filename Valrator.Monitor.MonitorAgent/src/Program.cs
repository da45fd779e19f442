/*
 * Entry point that hands the MonitorAgent component to ServiceBootstrapper under the
 * ValratorMonitorAgent service name.
 */
using Valrator.Libraries.CoreFramework.Helpers;

namespace Valrator.Monitor.MonitorAgent
{
    static class Program
    {
        [System.MTAThread]
        static void Main(string[] args)
        {
            ServiceBootstrapper.Run<MonitorAgent>("ValratorMonitorAgent", true);
        }
    }
}
