/*
 * Installer found by installutil through RunInstaller(true). It registers ValratorMonitorAgent to
 * start automatically, in delayed mode so it starts after the other automatic services, and to run
 * as LocalSystem, which needs no credentials. The service name must match the one used by
 * MonitorAgentHost and Program, or the installed entry would not correspond to the running host.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace Valrator.Monitor.MonitorAgent
{
    [RunInstaller(true)]
    public class MonitorAgentInstaller : Installer
    {
        private ServiceInstaller serviceInstaller;
        private ServiceProcessInstaller serviceProcessInstaller;

        public MonitorAgentInstaller()
        {
            serviceInstaller = new ServiceInstaller
            {
                ServiceName = "ValratorMonitorAgent"
                ,DisplayName = "Valrator Monitor Agent"
                ,Description = "Monitors the Valrator unit. Collects unit data and sends alerts."
                ,StartType = ServiceStartMode.Automatic
                ,DelayedAutoStart = true
            };

            serviceProcessInstaller = new ServiceProcessInstaller
            {
                Account = ServiceAccount.LocalSystem
                ,Password = null
                ,Username = null
            };

            Installers.AddRange(new Installer[] {
                serviceInstaller,
                serviceProcessInstaller
            });
        }
    }
}
