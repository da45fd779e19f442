using System;
using System.Reactive.Disposables;
using Valrator.Libraries.Core.Services;

namespace Valrator.Libraries.CoreFramework.Services
{
    /// <summary>
    /// Base for services that log through the Valrator <see cref="Logger"/>. Everything registered
    /// with RegisterForDispose (subscriptions, sockets, timers) is disposed with the service.
    /// </summary>
    public abstract class FrameworkServiceBase : IServiceBase
    {
        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        protected readonly Logger _logger;

        protected FrameworkServiceBase(Logger logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public bool IsDisposed => _disposables.IsDisposed;

        /// <summary>
        /// Items registered after the service was disposed are disposed at once.
        /// </summary>
        protected void RegisterForDispose(params IDisposable[] disposables)
        {
            foreach (var disposable in disposables)
            {
                _disposables.Add(disposable);
            }
        }

        public virtual void Dispose()
        {
            _disposables.Dispose();
        }
    }
}
