/*
 * Runs the monitor agent's lifecycle. On start it builds one Ninject kernel from four modules,
 * resolves the agent's services in a fixed order while stepping the shared app state through its
 * stages, and then hosts the web API over HTTPS with OWIN. Stop tears down the web host and
 * disposes the kernel. Reload keeps the kernel but stops the web host, empties the kernel's cache
 * so the singletons are built again, and repeats the start sequence. The app state is the signal
 * that the services shown here watch before they begin their work.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using Microsoft.Owin.Hosting;
using Ninject;
using Owin;
using Valrator.Libraries.Core.Services;
using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.CoreFramework.Server;
using Valrator.Libraries.CoreFramework.Helpers;
using Valrator.Libraries.Monitoring;
using Valrator.Libraries.Monitoring.Services;
using Valrator.Monitor.MonitorAgent.Services;
using Valrator.Monitor.MonitorApi;

namespace Valrator.Monitor.MonitorAgent
{
    public class MonitorAgent : ValratorComponent
    {
        /// <summary>
        /// Created in OnStarted and kept across reloads; it is disposed and set to null only in
        /// OnStopped.
        /// </summary>
        private IKernel _kernel;
        /// <summary>
        /// Resolved again on every start or reload, so it points at the instance in the current
        /// cache. It can still be null in OnStopped or OnReloaded if start failed before
        /// resolution, hence the ?. calls.
        /// </summary>
        private IAppStateService _appStateService;
        /// <summary>
        /// Handle of the running web host; null whenever the host is stopped or failed to start.
        /// </summary>
        private IDisposable _owin;

        static MonitorAgent()
        {
            // Mono closes its netlink socket when the last NetworkChange handler is removed, as every reload
            // does, and that socket's finalizer later closes the same descriptor number again: by then the web
            // API's listener or the next netlink socket. A handler kept for the process's lifetime keeps it open.
            if (Type.GetType("Mono.Runtime") != null)
            {
                NetworkChange.NetworkAddressChanged += delegate { };
            }
        }

        public MonitorAgent() : base("MonitorAgent")
        {
        }

        protected override void OnStarted()
        {
            base.OnStarted();
            try
            {
                // Applies process-wide to connections made through ServicePointManager, so it is
                // set before any service or client is resolved.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                _kernel = new StandardKernel(
                    new CoreNinjectModule(),
                    new WebApiNinjectModule(),
                    new MonitoringNinjectModule(),
                    new MonitorAgentNinjectModule());

                // An exception from the core stages lands in the catch below, so Running is never
                // set. Errors while starting the web host are logged inside StartOwin and do not
                // prevent Running.
                StartMonitorAgent();
                StartOwin();
                _appStateService.SetAppState(Valrator.Libraries.Model.AppState.Running);
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Error, ex, "Unable to start MonitorAgent.");
            }
        }

        protected override void OnStopped()
        {
            // A start that failed early may never have resolved this service, hence the
            // null-conditional call.
            _appStateService?.SetAppState(Valrator.Libraries.Model.AppState.Stopping);

            try
            {
                StopOwin();

                // Disposing the kernel also releases the singletons it created; the next OnStarted
                // builds a new kernel.
                _kernel.Dispose();
                _kernel = null;
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Error, ex, "Unable to stop MonitorAgent.");
            }

            base.OnStopped();
        }

        /// <summary>
        /// Unlike OnStopped, this keeps the kernel and its bindings and drops only the cached
        /// instances.
        /// </summary>
        protected override void OnReloaded()
        {
            base.OnReloaded();
            _appStateService?.SetAppState(Valrator.Libraries.Model.AppState.Stopping);

            try
            {
                StopOwin();

                // Clears Ninject's activation cache so the singleton services are released. The
                // Gets in StartMonitorAgent then construct new ones, whose constructors subscribe
                // afresh to the app state.
                _kernel.Components.Get<Ninject.Activation.Caching.ICache>().Clear();

                StartMonitorAgent();
                StartOwin();
                _appStateService.SetAppState(Valrator.Libraries.Model.AppState.Running);
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Error, ex, "Unable to reload MonitorAgent.");
            }
        }

        /// <summary>
        /// Resolving each interface constructs its singleton, so the order of Gets is the order in
        /// which services start. The results are discarded because the kernel cache holds them.
        /// Exceptions before the services group reach the caller's catch.
        /// </summary>
        private void StartMonitorAgent()
        {
            _logger.Log(LogLevel.Trace, nameof(StartMonitorAgent));

            _appStateService = _kernel.Get<IAppStateService>();
            _appStateService.SetAppState(Valrator.Libraries.Model.AppState.Starting);

            _kernel.Get<IStartupService>();
            _kernel.Get<IUnitKeyService>();
            _appStateService.SetAppState(Valrator.Libraries.Model.AppState.SettingsStarted);

            _appStateService.SetAppState(Valrator.Libraries.Model.AppState.ClientsStarting);
            _kernel.Get<ISettingsService>();
            _kernel.Get<ISinkApiClientService>();
            _kernel.Get<ICloudApiClientService>();
            _appStateService.SetAppState(Valrator.Libraries.Model.AppState.ClientsStarted);

            _appStateService.SetAppState(Valrator.Libraries.Model.AppState.ServicesStarting);

            // Each of these four services is resolved in its own try block, so a failure in one
            // does not stop the others. ServicesStarted is still set afterwards.
            try { _kernel.Get<IUpdateService>(); }
            catch (Exception ex) { _logger.Log(LogLevel.Error, ex, "Unable to start IUpdateService."); }

            try { _kernel.Get<IRestartService>(); }
            catch (Exception ex) { _logger.Log(LogLevel.Error, ex, "Unable to start IRestartService."); }

            try { _kernel.Get<INtpService>(); }
            catch (Exception ex) { _logger.Log(LogLevel.Error, ex, "Unable to start INtpService."); }

            try { _kernel.Get<IMonitoringService>(); }
            catch (Exception ex) { _logger.Log(LogLevel.Error, ex, "Unable to start IMonitoringService."); }

            // NtpService and RestartService wait for this state before they open their socket or
            // start their timer.
            _appStateService.SetAppState(Valrator.Libraries.Model.AppState.ServicesStarted);
        }

        private void StartOwin()
        {
            _logger.Log(LogLevel.Trace, nameof(StartOwin));

            try
            {
                _logger.Log(LogLevel.Debug, $"Starting MonitorApi and MonitorWeb...");
                _owin = WebApp.Start("https://+:18128/", builder =>
                {
                    // The kernel and a delegate to this component's Reload reach
                    // MonitorApi.Startup through the builder's property bag under these keys.
                    builder.Properties["kernel"] = _kernel;
                    builder.Properties["reload"] = new Action(Reload);
                    new MonitorApi.Startup().Configuration(builder);
                });
                _logger.Log(LogLevel.Information, $"Started MonitorApi and MonitorWeb.");
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Error, ex, "Unable to start MonitorApi and MonitorWeb.");
            }
        }

        private void StopOwin()
        {
            try
            {
                // The null check makes a second call, or a call after a failed start, do nothing.
                if (_owin != null)
                {
                    _logger.Log(LogLevel.Information, $"Stopping MonitorApi and MonitorWeb...");
                    _owin.Dispose();
                    _owin = null;
                    _logger.Log(LogLevel.Information, $"Stopped MonitorApi and MonitorWeb.");
                }
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Error, ex, "Unable to stop MonitorApi and MonitorWeb.");
            }
        }
    }
}
