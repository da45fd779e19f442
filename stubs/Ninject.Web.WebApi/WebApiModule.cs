// Stand-in for Ninject.Web.WebApi (not served here): WebApiModule, the plugin it registers, the filter type names
// Startup unbinds on reload, and the Web API dependency resolver over the kernel.
using System;
using System.Collections.Generic;
using System.Web.Http.Dependencies;
using Ninject.Modules;
using Ninject.Web.Common;

namespace Ninject.Web.WebApi
{
    /// <summary>Binds Web API's IDependencyResolver to the kernel and registers the Web API plugin component.</summary>
    public class WebApiModule : NinjectModule
    {
        public override void Load()
        {
            Bind<IDependencyResolver>().To<NinjectDependencyResolver>();
            Kernel.Components.Add<INinjectHttpApplicationPlugin, NinjectWebApiHttpApplicationPlugin>();
        }
    }

    /// <summary>The Web API integration as a kernel component.</summary>
    public class NinjectWebApiHttpApplicationPlugin : INinjectHttpApplicationPlugin
    {
    }

    /// <summary>
    /// Resolves Web API's services and controllers from the kernel: GetService gives null for what the kernel cannot
    /// build (Web API then uses its own default), GetServices what is bound. Each request's scope resolves from the same
    /// kernel; Web API disposes the controllers it created at the end of the request.
    /// </summary>
    public class NinjectDependencyResolver : IDependencyResolver
    {
        private readonly IKernel _kernel;

        public NinjectDependencyResolver(IKernel kernel)
        {
            _kernel = kernel ?? throw new ArgumentNullException(nameof(kernel));
        }

        public object GetService(Type serviceType) => _kernel.TryGet(serviceType);

        public IEnumerable<object> GetServices(Type serviceType) => _kernel.GetAll(serviceType);

        public IDependencyScope BeginScope() => new NinjectDependencyResolver(_kernel);

        public void Dispose()
        {
        }
    }
}

namespace Ninject.Web.WebApi.Filter
{
    /// <summary>Named by Startup's reload (Unbind); nothing is bound to it here, so Web API keeps its own filter providers.</summary>
    public class DefaultFilterProviders
    {
    }

    /// <summary>Named by Startup's reload (Unbind); nothing is bound to it here, so Web API keeps its own validator providers.</summary>
    public class DefaultModelValidatorProviders
    {
    }
}
