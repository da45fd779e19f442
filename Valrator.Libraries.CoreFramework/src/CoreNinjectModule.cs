namespace Valrator.Libraries.CoreFramework
{
    using Microsoft.Extensions.Logging;
    using NLog.Extensions.Logging;
    using Ninject;
    using Ninject.Modules;
    using Ninject.Syntax;
    using Valrator.Libraries.Core;
    using Valrator.Libraries.Core.Services;

    /// <summary>
    /// Defines the Ninject module for the core framework module.
    /// Sets up dependency injection bindings for common framework services.
    /// </summary>
    public class CoreNinjectModule : NinjectModuleBase
    {
        /// <summary>
        /// Loads the module into the kernel.
        /// </summary>
        public override void Load()
        {
            // Bind the NLog logger factory
            this.Bind<ILoggerFactory>().ToMethod(_ => new NLogLoggerFactory(new NLogLoggerProvider())).InSingletonScope();

            // Bind the NLog logger using the concrete logger 'type' as the category (equivalent to its namespace and class name)
            this.Bind(typeof(ILogger)).ToMethod(context =>
                context.Kernel.Get<ILoggerFactory>().CreateLogger(context.Request.Target.Member.DeclaringType));

            // Bind a static generic logger of type 'ILogger'
            this.Bind(typeof(ILogger<>)).ToMethod(context =>
            {
                // ILogger<T> is open generic, so the CreateLogger<T> extension is closed over the
                // requested type argument by reflection at resolve time; for ILogger<Foo> it calls
                // CreateLogger<Foo>(factory).
                var method = typeof(LoggerFactoryExtensions).GetMethod(nameof(LoggerFactoryExtensions.CreateLogger), new[] { typeof(ILoggerFactory) }).MakeGenericMethod(context.GenericArguments);
                // The factory comes from the kernel, so every typed logger shares the singleton
                // factory bound above.
                var parameters = new object[] { context.Kernel.Get<ILoggerFactory>() };
                // The extension method is static, hence the null target.
                return method.Invoke(null, parameters);
            });

            // Bind the Valrator logger to expedite migration.
            this.Bind<Logger>().ToMethod((context) => Logger.GetLogger(context.Request.Target.Member.DeclaringType));

            // App State
            this.Bind<IAppStateService>().To<AppStateService>().InSingletonScope();
        }
    }
}
