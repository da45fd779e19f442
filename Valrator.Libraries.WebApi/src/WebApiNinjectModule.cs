namespace Valrator.Libraries.CoreFramework.Server
{
    /// <summary>
    /// Ninject module of the Web API library, loaded by the agent beside the core and monitoring
    /// modules. The API clients need no binding: they are concrete classes that the kernel builds
    /// on request, given their options as the constructor argument "options".
    /// </summary>
    public class WebApiNinjectModule : NinjectModuleBase
    {
        public override void Load()
        {
        }
    }
}
