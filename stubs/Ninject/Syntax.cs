// Stand-in for the Ninject library (not served by any package registry here): the public types the project names,
// written from its calls. Modules, binding syntax, activation contexts, parameters, the cache and component container.
// The resolving itself is in StandardKernel.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Ninject.Activation;
using Ninject.Activation.Caching;
using Ninject.Components;
using Ninject.Modules;
using Ninject.Parameters;
using Ninject.Planning.Targets;
using Ninject.Syntax;

namespace Ninject
{
    /// <summary>The kernel: bindings, modules, components, resolution.</summary>
    public interface IKernel : IBindingRoot, IResolutionRoot, IDisposable
    {
        IComponentContainer Components { get; }
        IEnumerable<INinjectModule> GetModules();
        bool HasModule(string name);
        void Load(params INinjectModule[] modules);
        void Unload(string name);
    }

    /// <summary>Thrown when a service cannot be resolved.</summary>
    public class ActivationException : Exception
    {
        public ActivationException(string message) : base(message) { }
    }

    public static class ResolutionExtensions
    {
        public static T Get<T>(this IResolutionRoot root, params IParameter[] parameters) => (T)root.Resolve(typeof(T), parameters);

        public static object Get(this IResolutionRoot root, Type service, params IParameter[] parameters) => root.Resolve(service, parameters);

        /// <summary>Null when nothing is bound to the service and it is not a self-bindable class.</summary>
        public static object TryGet(this IResolutionRoot root, Type service, params IParameter[] parameters) =>
            root.CanResolve(service) ? root.Resolve(service, parameters) : null;

        public static IEnumerable<object> GetAll(this IResolutionRoot root, Type service, params IParameter[] parameters) =>
            root.ResolveAll(service, parameters);
    }

    public static class ModuleLoadExtensions
    {
        public static void Load<TModule>(this IKernel kernel) where TModule : INinjectModule, new() => kernel.Load(new TModule());
    }

    /// <summary>One registration: the services it answers, and how and in which scope it builds the instance.</summary>
    internal sealed class Binding
    {
        public Type[] Services;
        public Type Implementation;
        public Func<IContext, object> Method;
        public bool IsConstant;
        public object Constant;
        public bool Singleton;
        public INinjectModule Owner;
    }

    internal sealed class BindingBuilder<T> : IBindingToSyntax<T>, IBindingInSyntax<T>
    {
        private readonly Binding _binding;

        public BindingBuilder(Binding binding) { _binding = binding; }

        public IBindingInSyntax<T> To<TImplementation>() where TImplementation : T { _binding.Implementation = typeof(TImplementation); return this; }

        public IBindingInSyntax<T> ToMethod(Func<IContext, T> method) { _binding.Method = context => method(context); return this; }

        public IBindingInSyntax<T> ToConstant(T value) { _binding.IsConstant = true; _binding.Constant = value; return this; }

        public void InSingletonScope() => _binding.Singleton = true;
    }
}

namespace Ninject.Syntax
{
    public interface IBindingRoot
    {
        IBindingToSyntax<T> Bind<T>();
        IBindingToSyntax<object> Bind(params Type[] services);
        IBindingToSyntax<T> Rebind<T>();
        void Unbind<T>();
    }

    public interface IResolutionRoot
    {
        /// <summary>True when a binding answers the service, or it is a class the kernel can bind to itself.</summary>
        bool CanResolve(Type service);
        object Resolve(Type service, params IParameter[] parameters);
        IEnumerable<object> ResolveAll(Type service, params IParameter[] parameters);
    }

    public interface IBindingToSyntax<T>
    {
        IBindingInSyntax<T> To<TImplementation>() where TImplementation : T;
        IBindingInSyntax<T> ToMethod(Func<IContext, T> method);
        /// <summary>The value is handed out as is (null included) and never disposed by the kernel.</summary>
        IBindingInSyntax<T> ToConstant(T value);
    }

    /// <summary>Transient is the default scope.</summary>
    public interface IBindingInSyntax<T>
    {
        void InSingletonScope();
    }
}

namespace Ninject.Modules
{
    public interface INinjectModule
    {
        string Name { get; }
        void OnLoad(IKernel kernel);
        void OnUnload(IKernel kernel);
    }

    /// <summary>A set of bindings loaded into a kernel together; unloading the module removes them again.</summary>
    public abstract class NinjectModule : INinjectModule, IBindingRoot
    {
        public IKernel Kernel { get; private set; }

        public virtual string Name => GetType().FullName;

        public abstract void Load();

        public void OnLoad(IKernel kernel)
        {
            Kernel = kernel;
            Load();
        }

        public void OnUnload(IKernel kernel)
        {
            ((StandardKernel)kernel).RemoveBindings(binding => binding.Owner == this);
            Kernel = null;
        }

        public IBindingToSyntax<T> Bind<T>() => new BindingBuilder<T>(((StandardKernel)Kernel).AddBinding(new[] { typeof(T) }, this));

        public IBindingToSyntax<object> Bind(params Type[] services) => new BindingBuilder<object>(((StandardKernel)Kernel).AddBinding(services, this));

        public IBindingToSyntax<T> Rebind<T>()
        {
            Unbind<T>();
            return Bind<T>();
        }

        public void Unbind<T>() => Kernel.Unbind<T>();
    }
}

namespace Ninject.Activation
{
    /// <summary>What a ToMethod binding sees: the kernel, the request, and the type arguments of a generic service.</summary>
    public interface IContext
    {
        IKernel Kernel { get; }
        IRequest Request { get; }
        Type[] GenericArguments { get; }
    }

    public interface IRequest
    {
        /// <summary>The constructor parameter being injected; null for a direct Get.</summary>
        ITarget Target { get; }
    }

    internal sealed class Context : IContext, IRequest
    {
        public Context(IKernel kernel, Type service, Binding binding, ITarget target, IParameter[] parameters, Context parent)
        {
            Kernel = kernel;
            Service = service;
            Binding = binding;
            Target = target;
            Parameters = parameters ?? new IParameter[0];
            Parent = parent;
        }

        public IKernel Kernel { get; }
        public IRequest Request => this;
        public Type[] GenericArguments => Service.IsGenericType ? Service.GetGenericArguments() : Type.EmptyTypes;
        public ITarget Target { get; }
        public Type Service { get; }
        public Binding Binding { get; }
        public IParameter[] Parameters { get; }
        public Context Parent { get; }
    }
}

namespace Ninject.Planning.Targets
{
    public interface ITarget
    {
        /// <summary>The constructor that takes the parameter; its DeclaringType is the class being built.</summary>
        MemberInfo Member { get; }
    }

    internal sealed class ParameterTarget : ITarget
    {
        public ParameterTarget(ConstructorInfo constructor) { Member = constructor; }

        public MemberInfo Member { get; }
    }
}

namespace Ninject.Parameters
{
    public interface IParameter
    {
        string Name { get; }
    }

    /// <summary>Gives the constructor parameter of this name this value, for the requested object only (not its dependencies).</summary>
    public class ConstructorArgument : IParameter
    {
        public ConstructorArgument(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public object Value { get; }
    }
}

namespace Ninject.Activation.Caching
{
    /// <summary>The singletons a kernel has built. Clear disposes them (newest first) and forgets them.</summary>
    public interface ICache
    {
        int Count { get; }
        void Clear();
    }

    internal sealed class Cache : ICache
    {
        private readonly Dictionary<object, object> _instances = new Dictionary<object, object>();
        private readonly List<object> _order = new List<object>();

        /// <summary>Held while a singleton is looked up or built, so each is built once across threads.</summary>
        public object Sync { get; } = new object();

        public int Count { get { lock (Sync) return _order.Count; } }

        public object GetOrAdd(object key, Func<object> create)
        {
            lock (Sync)
            {
                if (_instances.TryGetValue(key, out var instance))
                    return instance;
                instance = create();
                _instances.Add(key, instance);
                _order.Add(instance);
                return instance;
            }
        }

        public void Clear()
        {
            List<object> instances;
            lock (Sync)
            {
                instances = _order.ToList();
                _order.Clear();
                _instances.Clear();
            }
            for (var i = instances.Count - 1; i >= 0; i--)
                (instances[i] as IDisposable)?.Dispose();
        }
    }
}

namespace Ninject.Components
{
    public interface IComponentContainer
    {
        T Get<T>() where T : class;
        void Add<TComponent, TImplementation>() where TComponent : class where TImplementation : TComponent;
        void Remove<TComponent, TImplementation>() where TComponent : class where TImplementation : TComponent;
    }

    /// <summary>Kernel extensions by type; an added component is built (by the kernel) on its first Get.</summary>
    internal sealed class ComponentContainer : IComponentContainer
    {
        private sealed class Entry
        {
            public Type Component;
            public Type Implementation;
            public object Instance;
        }

        private readonly IKernel _kernel;
        private readonly List<Entry> _entries = new List<Entry>();

        public ComponentContainer(IKernel kernel, ICache cache)
        {
            _kernel = kernel;
            _entries.Add(new Entry { Component = typeof(ICache), Implementation = cache.GetType(), Instance = cache });
        }

        public T Get<T>() where T : class
        {
            lock (_entries)
            {
                var entry = _entries.FirstOrDefault(e => e.Component == typeof(T))
                    ?? throw new InvalidOperationException("No component of type " + typeof(T).FullName + " has been added.");
                return (T)(entry.Instance ?? (entry.Instance = _kernel.Resolve(entry.Implementation)));
            }
        }

        public void Add<TComponent, TImplementation>() where TComponent : class where TImplementation : TComponent
        {
            lock (_entries)
                _entries.Add(new Entry { Component = typeof(TComponent), Implementation = typeof(TImplementation) });
        }

        public void Remove<TComponent, TImplementation>() where TComponent : class where TImplementation : TComponent
        {
            List<Entry> removed;
            lock (_entries)
            {
                removed = _entries.Where(e => e.Component == typeof(TComponent) && e.Implementation == typeof(TImplementation)).ToList();
                _entries.RemoveAll(removed.Contains);
            }
            foreach (var entry in removed)
                (entry.Instance as IDisposable)?.Dispose();
        }
    }
}
