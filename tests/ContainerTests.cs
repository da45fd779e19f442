using Microsoft.Extensions.Logging;
using Ninject;
using Ninject.Activation.Caching;
using Valrator.Libraries.Core.Services;
using Valrator.Libraries.CoreFramework;
using Xunit;

namespace Valrator.Tests
{
    public class ContainerTests
    {
        public class LoggedService
        {
            public LoggedService(Logger logger, ILogger<LoggedService> typedLogger, IAppStateService appStateService)
            {
                Logger = logger;
                TypedLogger = typedLogger;
                AppStateService = appStateService;
            }

            public Logger Logger { get; }
            public ILogger<LoggedService> TypedLogger { get; }
            public IAppStateService AppStateService { get; }
        }

        [Fact]
        public void CoreModule_ResolvesConstructorDependencies()
        {
            using (var kernel = new StandardKernel(new CoreNinjectModule()))
            {
                var service = kernel.Get<LoggedService>();

                Assert.NotNull(service.Logger);
                Assert.NotNull(service.TypedLogger);
                Assert.Same(kernel.Get<IAppStateService>(), service.AppStateService);
            }
        }

        [Fact]
        public void CacheClear_DisposesAndRebuildsSingletons()
        {
            using (var kernel = new StandardKernel(new CoreNinjectModule()))
            {
                var first = (AppStateService)kernel.Get<IAppStateService>();

                kernel.Components.Get<ICache>().Clear();

                Assert.True(first.IsDisposed);
                Assert.NotSame(first, kernel.Get<IAppStateService>());
            }
        }
    }
}
