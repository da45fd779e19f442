using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;

namespace Valrator.Libraries.Core.Services
{
    /// <summary>
    /// Base for services that log through Microsoft.Extensions.Logging. Everything registered with
    /// RegisterForDispose is disposed, in registration order, when the service is disposed.
    /// </summary>
    public abstract class ServiceBase : IServiceBase
    {
        private readonly List<IDisposable> _disposables = new List<IDisposable>();

        protected ServiceBase(ILogger logger)
        {
            Logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        protected ILogger Logger { get; }

        public bool IsDisposed { get; private set; }

        protected void RegisterForDispose(params IDisposable[] disposables)
        {
            lock (_disposables)
            {
                if (!IsDisposed)
                {
                    _disposables.AddRange(disposables);
                    return;
                }
            }

            // Registered after the service was disposed: released at once.
            foreach (var disposable in disposables)
            {
                disposable?.Dispose();
            }
        }

        public virtual void Dispose()
        {
            IDisposable[] disposables;
            lock (_disposables)
            {
                if (IsDisposed)
                {
                    return;
                }

                IsDisposed = true;
                disposables = _disposables.ToArray();
                _disposables.Clear();
            }

            foreach (var disposable in disposables)
            {
                disposable?.Dispose();
            }
        }
    }
}
