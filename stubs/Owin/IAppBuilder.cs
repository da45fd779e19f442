// Stand-in for Owin.IAppBuilder (package Owin, not served here): the application builder that Startup configures.
// Written from the project's calls (Properties, Use through extensions); the implementation is Microsoft.Owin's AppBuilder.
using System.Collections.Generic;

namespace Owin
{
    public interface IAppBuilder
    {
        /// <summary>Shared between the host and the startup code (the host puts "System.Net.HttpListener" here).</summary>
        IDictionary<string, object> Properties { get; }

        /// <summary>Adds a middleware: an OwinMiddleware type built with the next step as its first constructor argument followed by args.</summary>
        IAppBuilder Use(object middleware, params object[] args);

        /// <summary>Builds the pipeline into an AppFunc (Func&lt;IDictionary&lt;string, object&gt;, Task&gt;).</summary>
        object Build(System.Type returnType);
    }
}
