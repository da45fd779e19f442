// Stand-in for Ninject.Web.Common and Ninject.Web.Common.OwinHost (not served here). INinjectHttpApplicationPlugin is
// the kind of kernel component a web integration registers (WebApiModule adds one, Startup removes it on reload).
// UseNinject keeps the kernel factory in the app properties, where UseNinjectWebApi takes the kernel from; it is in
// namespace Owin, beside the other IAppBuilder extensions, because that is where Startup calls it from.
using System;
using Ninject;
using Ninject.Web.Common.OwinHost;

namespace Ninject.Web.Common
{
    /// <summary>A web integration registered as a kernel component.</summary>
    public interface INinjectHttpApplicationPlugin
    {
    }
}

namespace Ninject.Web.Common.OwinHost
{
    public static class OwinKernel
    {
        /// <summary>The app property holding the Func&lt;IKernel&gt; given to UseNinject.</summary>
        public const string KernelFactoryKey = "ninject.KernelFactory";
    }
}

namespace Owin
{
    public static class NinjectAppBuilderExtensions
    {
        /// <summary>Makes the kernel from createKernel the one the later Ninject web parts (UseNinjectWebApi) resolve from.</summary>
        public static IAppBuilder UseNinject(this IAppBuilder app, Func<IKernel> createKernel)
        {
            app.Properties[OwinKernel.KernelFactoryKey] = createKernel ?? throw new ArgumentNullException(nameof(createKernel));
            return app;
        }
    }
}
