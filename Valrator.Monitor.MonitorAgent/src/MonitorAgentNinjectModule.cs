/*
 * Binds the four agent services as singletons, so each Get in MonitorAgent returns one shared
 * instance until a reload clears the kernel cache. The other services come from the three modules
 * loaded alongside this one.
 */
using Valrator.Libraries.CoreFramework;
using Valrator.Monitor.MonitorAgent.Services;

namespace Valrator.Monitor.MonitorAgent
{
    public class MonitorAgentNinjectModule : NinjectModuleBase
    {
        public override void Load()
        {
            Bind<IStartupService>().To<Services.StartupService>().InSingletonScope();
            Bind<IUpdateService>().To<Services.UpdateService>().InSingletonScope();
            Bind<IRestartService>().To<Services.RestartService>().InSingletonScope();
            Bind<INtpService>().To<Services.NtpService>().InSingletonScope();
        }
    }
}
