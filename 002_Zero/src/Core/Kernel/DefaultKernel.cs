/*
 * Central dependency container. Configure feeds modules into a Binder backed by a MultiMap.
 * Resolution walks a contract's bindings in priority order and hands the first match to the
 * strategy or to a provider. When nothing matches an IList<T> contract, it builds a List<T> from
 * ResolveAll on T. Track records components that Dispose later releases in reverse order.
 * KernelContainer offers the same get and new calls, and turns each add into a one-binding
 * InlineModule.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Zero.Core.Collections;

namespace Zero.Core.Kernel {
    /// <summary>
    /// The kernel: modules bind into its binder, the resolver strategy builds what they bind, and
    /// it resolves provider targets, injects IList&lt;T&gt; with every binding of T, and tracks what
    /// it must dispose. It is bound to IKernel itself, and its container becomes Container.Instance.
    /// </summary>
    public class DefaultKernel : IKernel {
        /// <summary>
        /// Bindings are stored per contract type, so one contract can hold several.
        /// </summary>
        private readonly IBinder _binder = new Binder(new MultiMap<Type, Binding>());
        private readonly IRequestResolverStrategy _strategy;
        /// <summary>
        /// Guarded by a lock on itself; Track and Dispose both take it.
        /// </summary>
        private readonly List<object> _tracked = new List<object>();
        private bool _disposed;

        public DefaultKernel() {
            // Container is created before the strategy, which receives it.
            Container = new KernelContainer(this);
            Environment = new Environment();
            _strategy = new DirectRequestResolverStrategy(_binder, Container, new ScopeFactory(), this, this);
            // Binding the kernel as a constant lets components ask for IKernel like any other
            // contract.
            _binder.AddBinding(new Binding { Contract = typeof(IKernel), Target = BindingTarget.Constant, Instance = this });
            // A static assignment: the most recently constructed kernel replaces any earlier one
            // as Container.Instance.
            Zero.Container.Instance = Container;
        }

        public IContainer Container { get; private set; }

        public IEnvironment Environment { get; private set; }

        public event Func<IModule, IModule> ModuleAdding;
        public event Action<IModule> ModuleAdded;

        public IKernel Init(params IKernelModule[] modules) {
            // Kernel modules receive the kernel itself, while Configure's modules see only the
            // binder.
            foreach (var module in modules)
                module.Init(this);
            return this;
        }

        public IKernel Configure(params IModule[] modules) {
            foreach (var added in modules) {
                // A ModuleAdding handler may substitute the module; with several handlers, the
                // last one's result is used, as with any multicast delegate.
                var module = ModuleAdding != null ? ModuleAdding(added) : added;
                // Container is set before Init so the module can use it while binding.
                module.Container = Container;
                module.Init(_binder);
                if (ModuleAdded != null)
                    ModuleAdded(module);
            }
            return this;
        }

        public T Get<T>() {
            return (T) Get(typeof(T));
        }

        public object Get(Type contract) {
            return Resolve(NewRequest(contract));
        }

        public IList<T> GetAll<T>() {
            return GetAll(typeof(T)).Cast<T>().ToList();
        }

        public IList<object> GetAll(Type contract) {
            return ResolveAll(NewRequest(contract));
        }

        public T New<T>(params object[] dependencies) where T : class {
            return (T) New(typeof(T), dependencies);
        }

        /// <summary>Builds the type, bound or not, taking the given objects before bindings.</summary>
        public object New(Type implementation, params object[] dependencies) {
            return New(new Binding {
                Contract = implementation,
                Implementation = implementation,
                Target = BindingTarget.Self,
                Dependencies = dependencies
            });
        }

        public object New(Binding binding) {
            // The given binding is used directly, without its Matches check and without being
            // added to the binder.
            return Resolve(NewRequest(binding.Contract), binding);
        }

        public bool MaybeResolve(IRequest request) {
            // Also true for any IList<T> contract, since Resolve can assemble such a list with no
            // binding at all.
            return _strategy.Matches(request) || ListOf(request.Contract) != null;
        }

        public object Resolve(IRequest request) {
            foreach (var binding in Bindings(request)) {
                // Only the first match in priority order is used, so an explicit binding of
                // IList<T> wins over the assembled list.
                if (binding.Matches(request))
                    return Resolve(request, binding);
            }
            var element = ListOf(request.Contract);
            if (element != null) {
                // With two bindings of IPlugin, a request for IList<IPlugin> gets a List<IPlugin>
                // holding both instances; the child request keeps the original target and
                // environment.
                var list = (IList) Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
                foreach (var item in ResolveAll(new Request(request) { Contract = element, Target = request.Target, Environment = request.Environment }))
                    list.Add(item);
                return list;
            }
            // Optional requests get null rather than an error.
            if (request.IsOptional)
                return null;
            throw new ConfigurationException(ExceptionFormatter.NoBinding(request));
        }

        public IList<object> ResolveAll(IRequest request) {
            var result = new List<object>();
            foreach (var binding in Bindings(request)) {
                if (binding.Matches(request)) {
                    var value = Resolve(request, binding);
                    // Null results are left out, so the list can be shorter than the number of
                    // matching bindings.
                    if (value != null)
                        result.Add(value);
                }
            }
            return result;
        }

        public void Track(object component) {
            lock (_tracked) {
                // A component tracked twice is stored once, so it is disposed once.
                if (!_tracked.Contains(component))
                    _tracked.Add(component);
            }
        }

        /// <summary>Disposes what it tracks, the last tracked first.</summary>
        public void Dispose() {
            List<object> tracked;
            lock (_tracked) {
                // A second Dispose returns at once.
                if (_disposed)
                    return;
                _disposed = true;
                tracked = new List<object>(_tracked);
                _tracked.Clear();
            }
            // Disposal works on a snapshot after the lock is released, and skips the kernel itself
            // if it was tracked.
            for (var i = tracked.Count - 1; i >= 0; i--) {
                var disposable = tracked[i] as IDisposable;
                if (disposable != null && disposable != this)
                    disposable.Dispose();
            }
        }

        private object Resolve(IRequest request, Binding binding) {
            if (binding.Target != BindingTarget.Provider)
                return _strategy.Resolve(request, binding);
            if (binding.ProviderCallback != null)
                return binding.ProviderCallback().Get();
            // Otherwise the provider type is built through the kernel, so its own dependencies are
            // injected.
            var provider = New(binding.ProviderType);
            // The provider must implement IProvider of the binding's contract; Get is called by
            // reflection because that contract is known only at run time.
            return typeof(IProvider<>).MakeGenericType(binding.Contract).GetMethod("Get").Invoke(provider, null);
        }

        /// <summary>The contract's bindings, the highest priority first; equal ones keep their order.</summary>
        private IEnumerable<Binding> Bindings(IRequest request) {
            return _binder.GetBindings(request.Contract).OrderBy(b => b);
        }

        private IRequest NewRequest(Type contract) {
            return new Request(null) { Contract = contract, Environment = Environment };
        }

        private static Type ListOf(Type contract) {
            // Only IList<> itself counts: IList<string> yields string, while List<string> or
            // IEnumerable<string> yield null.
            if (contract.IsGenericType && contract.GetGenericTypeDefinition() == typeof(IList<>))
                return contract.GetGenericArguments()[0];
            return null;
        }

        /// <summary>The kernel seen as a plain container.</summary>
        private class KernelContainer : IContainer {
            private readonly DefaultKernel _kernel;

            public KernelContainer(DefaultKernel kernel) {
                _kernel = kernel;
            }

            public void Add<T>(T instance) {
                // Each Add goes through Configure, so ModuleAdding and ModuleAdded fire for it
                // too.
                _kernel.Configure(new InlineModule(b => b.Bind<T>().ToConstant(instance)));
            }

            public void Add<T, TImpl>() where TImpl : T {
                _kernel.Configure(new InlineModule(b => b.Bind<T, TImpl>()));
            }

            public void Add(Type contract, Type implementation) {
                _kernel.Configure(new InlineModule(b => b.Bind(contract).To(implementation)));
            }

            public T Get<T>() {
                return _kernel.Get<T>();
            }

            public object Get(Type contract) {
                return _kernel.Get(contract);
            }

            public IList<T> GetAll<T>() {
                return _kernel.GetAll<T>();
            }

            public T New<T>() {
                return (T) _kernel.New(typeof(T));
            }

            public object New(Type type) {
                return _kernel.New(type);
            }
        }
    }
}
