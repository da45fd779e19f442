/*
 * Windows service wrapper that runs MonitorAgent under the name ValratorMonitorAgent, the same
 * name the installer and Program use.
 */
using System.ServiceProcess;
using Valrator.Libraries.CoreFramework.Helpers;

namespace Valrator.Monitor.MonitorAgent
{
    public class MonitorAgentHost : ServiceBaseEx<MonitorAgent>
    {
        protected override void InitializeComponent()
        {
            base.InitializeComponent();
            ServiceName = "ValratorMonitorAgent";
        }
    }
}
