// Stand-in for Ninject's StandardKernel (Ninject is not served by any package registry here), written from the
// project's calls. Resolves a service through its one binding, or binds a concrete class to itself; builds classes
// through the public constructor with the most parameters that can all be satisfied (ConstructorArgument by name, a
// binding or self-bindable class, else the parameter's default value); keeps singletons in the ICache component.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Ninject.Activation;
using Ninject.Activation.Caching;
using Ninject.Components;
using Ninject.Modules;
using Ninject.Parameters;
using Ninject.Planning.Targets;
using Ninject.Syntax;

namespace Ninject
{
    public class StandardKernel : IKernel
    {
        private readonly Dictionary<Type, List<Binding>> _bindings = new Dictionary<Type, List<Binding>>();
        private readonly List<INinjectModule> _modules = new List<INinjectModule>();
        private readonly Cache _cache = new Cache();

        public StandardKernel(params INinjectModule[] modules)
        {
            Components = new ComponentContainer(this, _cache);
            // The kernel injects itself.
            Bind<IKernel>().ToConstant(this);
            Bind<IResolutionRoot>().ToConstant(this);
            Load(modules);
        }

        public IComponentContainer Components { get; }

        // Modules

        public IEnumerable<INinjectModule> GetModules()
        {
            lock (_modules) return _modules.ToList();
        }

        public bool HasModule(string name)
        {
            lock (_modules) return _modules.Any(m => m.Name == name);
        }

        public void Load(params INinjectModule[] modules)
        {
            foreach (var module in modules)
            {
                lock (_modules)
                {
                    if (_modules.Any(m => m.Name == module.Name))
                        throw new NotSupportedException("A module named " + module.Name + " is already loaded.");
                    _modules.Add(module);
                }
                module.OnLoad(this);
            }
        }

        public void Unload(string name)
        {
            INinjectModule module;
            lock (_modules)
            {
                module = _modules.FirstOrDefault(m => m.Name == name)
                    ?? throw new NotSupportedException("No module named " + name + " is loaded.");
                _modules.Remove(module);
            }
            module.OnUnload(this);
        }

        // Bindings

        public IBindingToSyntax<T> Bind<T>() => new BindingBuilder<T>(AddBinding(new[] { typeof(T) }, null));

        public IBindingToSyntax<object> Bind(params Type[] services) => new BindingBuilder<object>(AddBinding(services, null));

        public IBindingToSyntax<T> Rebind<T>()
        {
            Unbind<T>();
            return Bind<T>();
        }

        public void Unbind<T>()
        {
            lock (_bindings) _bindings.Remove(typeof(T));
        }

        internal Binding AddBinding(Type[] services, INinjectModule owner)
        {
            var binding = new Binding { Services = services, Owner = owner };
            lock (_bindings)
            {
                foreach (var service in services)
                {
                    if (!_bindings.TryGetValue(service, out var list))
                        _bindings[service] = list = new List<Binding>();
                    list.Add(binding);
                }
            }
            return binding;
        }

        internal void RemoveBindings(Func<Binding, bool> match)
        {
            lock (_bindings)
                foreach (var list in _bindings.Values)
                    list.RemoveAll(b => match(b));
        }

        /// <summary>The bindings for the service; for a closed generic without its own, those of its open definition.</summary>
        private List<Binding> FindBindings(Type service)
        {
            lock (_bindings)
            {
                if (_bindings.TryGetValue(service, out var list) && list.Count > 0)
                    return list.ToList();
                if (service.IsGenericType && !service.IsGenericTypeDefinition
                    && _bindings.TryGetValue(service.GetGenericTypeDefinition(), out list))
                    return list.ToList();
                return new List<Binding>();
            }
        }

        private static bool IsSelfBindable(Type type) =>
            !type.IsInterface && !type.IsAbstract && !type.IsValueType && !type.IsArray && type != typeof(string) && !type.ContainsGenericParameters;

        // Resolution

        public bool CanResolve(Type service) => FindBindings(service).Count > 0 || IsSelfBindable(service);

        public object Resolve(Type service, params IParameter[] parameters) => Resolve(service, parameters, null, null);

        public IEnumerable<object> ResolveAll(Type service, params IParameter[] parameters)
        {
            var bindings = FindBindings(service);
            if (bindings.Count == 0)
                return IsSelfBindable(service) ? new[] { Resolve(service, parameters) } : new object[0];
            return bindings.Select(b => Activate(new Context(this, service, b, null, parameters, null))).ToList();
        }

        private object Resolve(Type service, IParameter[] parameters, ITarget target, Context parent)
        {
            var bindings = FindBindings(service);
            if (bindings.Count > 1)
                throw new ActivationException("More than one binding is available for " + service.FullName + ".");
            var binding = bindings.FirstOrDefault();
            if (binding == null)
            {
                if (!IsSelfBindable(service))
                    throw new ActivationException("No binding is available for " + service.FullName + ", and it is not a self-bindable class.");
                binding = new Binding { Services = new[] { service }, Implementation = service };
            }
            return Activate(new Context(this, service, binding, target, parameters, parent));
        }

        private object Activate(Context context)
        {
            var binding = context.Binding;
            if (binding.IsConstant)
                return binding.Constant;
            for (var parent = context.Parent; parent != null; parent = parent.Parent)
                if (parent.Service == context.Service)
                    throw new ActivationException("Cyclical dependency while building " + context.Service.FullName + ".");
            if (!binding.Singleton)
                return Create(context);
            // An open generic binding keeps one instance per closed service type.
            var key = binding.Services.Contains(context.Service) ? (object)binding : Tuple.Create(binding, context.Service);
            return _cache.GetOrAdd(key, () => Create(context));
        }

        private object Create(Context context)
        {
            if (context.Binding.Method != null)
                return context.Binding.Method(context);
            var type = context.Binding.Implementation
                ?? throw new ActivationException("The binding for " + context.Service.FullName + " names no target.");

            // The satisfiable public constructor with the most parameters wins; an [Inject]
            // attribute on a constructor is not looked at in this stub, unlike Ninject, where the
            // attributed constructor is chosen.
            var constructor = type.GetConstructors()
                .Select(c => new { Info = c, Parameters = c.GetParameters() })
                .Where(c => c.Parameters.All(p => FindArgument(context, p) != null || CanResolve(p.ParameterType) || p.HasDefaultValue))
                .OrderByDescending(c => c.Parameters.Length)
                .FirstOrDefault()
                ?? throw new ActivationException("No public constructor of " + type.FullName + " can be satisfied.");

            var target = new ParameterTarget(constructor.Info);
            var arguments = constructor.Parameters.Select(p =>
                FindArgument(context, p) is ConstructorArgument argument ? argument.Value
                : !CanResolve(p.ParameterType) ? p.DefaultValue
                : Resolve(p.ParameterType, null, target, context)).ToArray();
            try
            {
                return constructor.Info.Invoke(arguments);
            }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }

        private static ConstructorArgument FindArgument(Context context, ParameterInfo parameter) =>
            context.Parameters.OfType<ConstructorArgument>().FirstOrDefault(a => a.Name == parameter.Name);

        /// <summary>Disposes the cached singletons and forgets every binding and module.</summary>
        public void Dispose()
        {
            _cache.Clear();
            lock (_bindings) _bindings.Clear();
            lock (_modules) _modules.Clear();
        }
    }
}
