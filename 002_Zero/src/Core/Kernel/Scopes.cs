/*
 * Implements the lifetimes a binding can have. ScopeFactory picks a scope object for each binding.
 * Each scope answers Get with a remembered instance or null and keeps a newly built one through
 * Remember. Transient remembers nothing, Singleton holds one instance, and Request keeps one per
 * root request.
 */
using System;
using System.Runtime.CompilerServices;

namespace Zero.Core.Kernel {
    /// <summary>
    /// Makes each binding's scope: its own IScope or custom scope type first, else by ScopeKind.
    /// </summary>
    internal class ScopeFactory : IScopeFactory {
        public IScope Create(Binding binding) {
            if (binding.CustomScope != null)
                return (IScope) Activator.CreateInstance(binding.CustomScope);
            switch (binding.ScopeKind) {
                case BindingScope.Singleton:
                    return new SingletonScope();
                case BindingScope.Request:
                    return new RequestScope();
                case BindingScope.Custom:
                    throw new ConfigurationException("Custom scope of " + binding.Contract + " names no scope");
                default:
                    // Any other kind, Transient included, gets a TransientScope.
                    return new TransientScope();
            }
        }
    }

    /// <summary>Remembers nothing: every resolve builds anew.</summary>
    internal class TransientScope : IScope {
        public object Get(IRequest request, Binding binding) {
            // Null means no instance is remembered.
            return null;
        }

        public void Remember(IRequest request, Binding binding, object instance) { }
    }

    /// <summary>One instance for the binding; disposed with the kernel.</summary>
    internal class SingletonScope : IScope, IDisposable {
        private object _instance;

        public object Get(IRequest request, Binding binding) {
            return _instance;
        }

        public void Remember(IRequest request, Binding binding, object instance) {
            _instance = instance;
        }

        public void Dispose() {
            var disposable = _instance as IDisposable;
            _instance = null;
            // IKernel instances are skipped, so a kernel held as a singleton is not disposed by
            // this scope.
            if (disposable != null && !(disposable is IKernel))
                disposable.Dispose();
        }
    }

    /// <summary>One instance per top-level request, shared by everything built for it.</summary>
    internal class RequestScope : IScope {
        /// <summary>
        /// The weak table drops an entry once its root request is no longer referenced, so
        /// instances do not outlive their request.
        /// </summary>
        private readonly ConditionalWeakTable<IRequest, object> _instances = new ConditionalWeakTable<IRequest, object>();

        public object Get(IRequest request, Binding binding) {
            object instance;
            return _instances.TryGetValue(Root(request), out instance) ? instance : null;
        }

        public void Remember(IRequest request, Binding binding, object instance) {
            // AddOrUpdate replaces any earlier instance for the same root.
            _instances.AddOrUpdate(Root(request), instance);
        }

        private static IRequest Root(IRequest request) {
            var r = request as Request;
            // Requests that are not Request instances count as their own root.
            return r != null ? r.Root : request;
        }
    }
}
