/*
 * Logs ASP.NET application start, end and unhandled errors. The error handler logs the last server
 * error and then clears it, so ASP.NET does not go on to produce its own error response. A failure
 * inside that handling is only logged, never rethrown.
 */
using System;
using Microsoft.Owin;
using Owin;
using Valrator.Libraries.CoreFramework;
using System.Web;

namespace Valrator.Monitor.MonitorApi
{
    public class Global : HttpApplication
    {
        private readonly Logger _logger;

        public Global()
        {
            _logger = Logger.GetCurrentClassLogger();
        }

        protected void Application_Start(object sender, EventArgs e)
        {
            _logger.Log(LogLevel.Info, "Started MonitorApi.");            
        }

        protected void Application_Error(Object sender, EventArgs e)
        {
            try
            {
                _logger.Log(LogLevel.Error, Server.GetLastError(), "Handling unhandled exception.");
                Server.ClearError();
            }
            catch (Exception e2)
            {
                _logger.Log(LogLevel.Error, e2, "Error while handling unhandled exception.");
            }
        }

        protected void Application_End(object sender, EventArgs e)
        {
            _logger.Log(LogLevel.Info, "Stopped MonitorApi.");
        }
    }
}
