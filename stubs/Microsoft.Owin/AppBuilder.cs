// Stand-in for Katana's Microsoft.Owin.Builder.AppBuilder and Owin.AppBuilderUseExtensions (not served here): keeps
// the middleware in the order Use was called and chains them into one AppFunc; a request no middleware answers gets 404.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Owin;
using AppFunc = System.Func<System.Collections.Generic.IDictionary<string, object>, System.Threading.Tasks.Task>;

namespace Microsoft.Owin.Builder
{
    public class AppBuilder : global::Owin.IAppBuilder
    {
        private readonly List<Tuple<object, object[]>> _middleware = new List<Tuple<object, object[]>>();

        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>(StringComparer.Ordinal);

        public global::Owin.IAppBuilder Use(object middleware, params object[] args)
        {
            _middleware.Add(Tuple.Create(middleware ?? throw new ArgumentNullException(nameof(middleware)), args ?? new object[0]));
            return this;
        }

        /// <summary>Returns the AppFunc; returnType must be AppFunc (or object).</summary>
        public object Build(Type returnType)
        {
            if (returnType != typeof(AppFunc) && returnType != typeof(object))
                throw new NotSupportedException("Only an AppFunc can be built, not " + returnType + ".");
            AppFunc app = environment =>
            {
                environment["owin.ResponseStatusCode"] = 404;
                return Task.FromResult(0);
            };
            for (var i = _middleware.Count - 1; i >= 0; i--)
                app = Wrap(_middleware[i].Item1, _middleware[i].Item2, app);
            return app;
        }

        /// <summary>An OwinMiddleware type, built with the next step as its Next followed by args.</summary>
        private static AppFunc Wrap(object middleware, object[] args, AppFunc next)
        {
            if (!(middleware is Type type) || !typeof(OwinMiddleware).IsAssignableFrom(type))
                throw new NotSupportedException("Unsupported middleware: " + middleware + ".");
            var instance = (OwinMiddleware)Activator.CreateInstance(type, new object[] { new AppFuncMiddleware(next) }.Concat(args).ToArray());
            return environment => instance.Invoke(new OwinContext(environment));
        }

        /// <summary>Lets an OwinMiddleware call the rest of the pipeline as its Next.</summary>
        private sealed class AppFuncMiddleware : OwinMiddleware
        {
            private readonly AppFunc _app;

            public AppFuncMiddleware(AppFunc app) : base(null)
            {
                _app = app;
            }

            public override Task Invoke(IOwinContext context) => _app(context.Environment);
        }
    }
}

namespace Owin
{
    public static class AppBuilderUseExtensions
    {
        /// <summary>Adds middleware T, built with the next step followed by args.</summary>
        public static IAppBuilder Use<T>(this IAppBuilder app, params object[] args) => app.Use(typeof(T), args);
    }
}
