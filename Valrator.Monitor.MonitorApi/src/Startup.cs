using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Microsoft.Owin;
using Microsoft.Owin.Cors;
using Microsoft.Owin.FileSystems;
using Microsoft.Owin.StaticFiles;
using Microsoft.Owin.StaticFiles.ContentTypes;
using Ninject;
using Ninject.Syntax;
using Ninject.Web.WebApi;
using Owin;
using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.Monitoring.Services;
using Valrator.Libraries.WebApi;
using System.Web.Cors;
using System.Web.Http;

namespace Valrator.Monitor.MonitorApi
{
    /// <summary>
    /// Builds the OWIN pipeline that hosts the monitor Web API and its static web front end. A
    /// Ninject kernel already stored in the app properties under "kernel" is reused: its Web API
    /// modules are stripped and reloaded so a repeated configuration does not register them twice.
    /// Otherwise a fresh kernel is created. Ninject, CORS, request logging, the Ninject-backed Web
    /// API and a file server for the "web" folder are then registered in that order. Any exception
    /// during setup is logged and rethrown.
    /// </summary>
    public class Startup
    {
        private readonly Logger _logger;

        public Startup()
        {
            _logger = Logger.GetCurrentClassLogger();
        }

        public void Configuration(IAppBuilder app)
        {
            _logger.Log(LogLevel.Info, "Configuring Owin and WebApi...");

            try
            {
                var kernel = CreateKernel(app);

                // Applies only when the server property holds an HttpListener; under any other
                // host, authentication is left as the host sets it.
                if (app.Properties["System.Net.HttpListener"] is HttpListener listener)
                {
                    // OPTIONS requests pass anonymously, so CORS preflights, which carry no
                    // credentials, are not rejected. Every other method requires integrated
                    // Windows authentication.
                    listener.AuthenticationSchemeSelectorDelegate = request
                        => string.Compare(request.HttpMethod, "OPTIONS", true) == 0
                               ? AuthenticationSchemes.Anonymous
                               : AuthenticationSchemes.IntegratedWindowsAuthentication;
                }

                var config = new HttpConfiguration();
                WebApiConfig.Register(config);

                app.UseNinject(() => kernel);
                // Because credentials are supported, origins are listed explicitly instead of
                // allowing any origin. The last entry uses this machine's own host name on port
                // 18128.
                var cors = new CorsPolicy()
                {
                    AllowAnyHeader = true,
                    AllowAnyMethod = true,
                    SupportsCredentials = true,
                };
                cors.Origins.Add("http://localhost:4200");
                cors.Origins.Add("http://localhost:8080");
                cors.Origins.Add("https://localhost:18128");
                cors.Origins.Add("https://" + Dns.GetHostName() + ":18128");

                // The resolver hands back the same policy object for every request.
                app.UseCors(new CorsOptions
                {
                    PolicyProvider = new CorsPolicyProvider
                    {
                        PolicyResolver = context => System.Threading.Tasks.Task.FromResult(cors)
                    }
                });

                // Order matters: CORS and logging run ahead of Web API, and the file server is
                // added after Web API, so it sees requests only after the earlier components.
                app.Use<OwinLoggingMiddleware>();
                app.UseNinjectWebApi(config);

                var options = new FileServerOptions()
                {
                    FileSystem = new PhysicalFileSystem("web"),
                    DefaultFilesOptions =
                    {
                        DefaultFileNames = new List<string>() { "index.html" }
                    },
                    StaticFileOptions =
                    {
                        OnPrepareResponse = c => {
                            // Browsers may keep files but must revalidate them on each use, so a
                            // redeployed front end is picked up at once.
                            c.OwinContext.Response.Headers.Set("Cache-Control", "max-age=0, must-revalidate");
                        },
                        ContentTypeProvider = new ContentTypeProvider()
                    }
                };
                app.UseFileServer(options);
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Error, ex, "Unable to configure Owin and WebApi.");
                // A bare throw keeps the original stack trace, so the host sees the real
                // configuration failure.
                throw;
            }
        }

        private IKernel CreateKernel(IAppBuilder app)
        {
            // A kernel stored here is reused along with its existing bindings, and only its Web
            // API modules are reset.
            var kernel = (IKernel)app.Properties["kernel"];
            if (kernel != null)
            {
                _logger.Log(LogLevel.Debug, "Resetting Ninject kernel.");
                // The reset must come before the load, or the Web API modules would be loaded on
                // top of the earlier registration.
                ResetKernel(kernel);
                LoadKernel(kernel, app);
                return kernel;
            }

            _logger.Log(LogLevel.Debug, "Creating Ninject kernel.");
            kernel = new StandardKernel();
            LoadKernel(kernel, app);
            return kernel;
        }

        private void LoadKernel(IKernel kernel, IAppBuilder app)
        {
            // The cache size and module list are traced before and after loading to show what the
            // reload changed.
            _logger.Log(LogLevel.Trace, string.Format("Loading Ninject WebApi and Owin modules and bindings. :: Cache: {0} - Modules: {1} :: \n{2}", kernel.Components.Get<Ninject.Activation.Caching.ICache>().Count, kernel.GetModules().Count(), string.Join("\n", kernel.GetModules().Select(m => m.Name))));
            // Guarded because Ninject refuses to load a second module with a name that is already
            // loaded.
            if (!kernel.HasModule(typeof(WebApiModule).FullName))
            {
                kernel.Load<WebApiModule>();
            }

            // ISettingsService must already be bound. Its cloud API URI becomes the constant
            // injected wherever a Uri is requested.
            var settingsService = kernel.Get<ISettingsService>();
            kernel.Rebind<Uri>().ToConstant(settingsService.AgentSettings.CloudApiUri);
            // Rebind replaces any binding left from a previous pass. The Action is the callback
            // stored under "reload" in the app properties.
            kernel.Rebind<Action>().ToConstant((Action)app.Properties["reload"]);
            _logger.Log(LogLevel.Trace, string.Format("Loaded Ninject WebApi and Owin modules and bindings. :: Cache: {0} - Modules: {1} :: \n{2}", kernel.Components.Get<Ninject.Activation.Caching.ICache>().Count, kernel.GetModules().Count(), string.Join("\n", kernel.GetModules().Select(m => m.Name))));
        }

        private void ResetKernel(IKernel kernel)
        {
            _logger.Log(LogLevel.Trace, string.Format("Unloading existing Ninject WebApi and Owin modules. :: Cache: {0} - Modules: {1} :: \n{2}", kernel.Components.Get<Ninject.Activation.Caching.ICache>().Count, kernel.GetModules().Count(), string.Join("\n", kernel.GetModules().Select(m => m.Name))));
            // This module is looked up and unloaded by its full name, not by its type.
            string owinWebApiModule = "Ninject.Web.WebApi.OwinSelfHost.OwinWebApiModule";
            if (kernel.HasModule(owinWebApiModule))
            {
                _logger.Log(LogLevel.Trace, "Unloading module: " + owinWebApiModule);
                kernel.Unload(owinWebApiModule);

                // These bindings are removed along with the module, so the next pass starts
                // without them.
                kernel.Unbind<HttpConfiguration>();
                kernel.Unbind<System.Web.Http.Dependencies.IDependencyResolver>();
            }

            if (kernel.HasModule(typeof(WebApiModule).FullName))
            {
                _logger.Log(LogLevel.Trace, "Unloading module: " + typeof(WebApiModule).FullName);
                kernel.Unload(typeof(WebApiModule).FullName);
                kernel.Unbind<System.Web.Http.Dependencies.IDependencyResolver>();
                kernel.Unbind<System.Web.Http.Filters.IFilterProvider>();
                kernel.Unbind<Ninject.Web.WebApi.Filter.DefaultFilterProviders>();
                kernel.Unbind<System.Web.Http.Validation.ModelValidatorProvider>();
                kernel.Unbind<Ninject.Web.WebApi.Filter.DefaultModelValidatorProviders>();
                // The plugin component is removed too, so reloading WebApiModule does not leave
                // two plugins registered.
                kernel.Components.Remove<Ninject.Web.Common.INinjectHttpApplicationPlugin, NinjectWebApiHttpApplicationPlugin>();
            }

            _logger.Log(LogLevel.Trace, string.Format("Unloaded existing Ninject WebApi and Owin modules. :: Cache: {0} - Modules: {1} :: \n{2}", kernel.Components.Get<Ninject.Activation.Caching.ICache>().Count, kernel.GetModules().Count(), string.Join("\n", kernel.GetModules().Select(m => m.Name))));
        }
    }
}
