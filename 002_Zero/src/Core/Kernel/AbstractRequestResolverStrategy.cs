/*
 * Resolves requests against bindings and caches each result in a per-binding scope. Subclasses
 * supply the candidate bindings and the actual construction. Resolve and ResolveAll walk those
 * candidates. The two-argument Resolve handles constants, creates scopes lazily and reads cached
 * values. It also detects cycles through the request's ActiveBindings stack, runs activation
 * callbacks and tracks newly created scopes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Zero.Core.Kernel {
    
    abstract class AbstractRequestResolverStrategy:IRequestResolverStrategy {
        protected readonly IBinder Binder;
        protected readonly IContainer Container;
        readonly IScopeFactory _scopeFactory;
        readonly IComponentTracker _tracker;
        protected AbstractRequestResolverStrategy(IBinder binder, IContainer container, 
            IScopeFactory scopeFactory, IComponentTracker tracker) {            
            Binder = binder;
            _tracker = tracker;
            Container = container;
            _scopeFactory = scopeFactory;
        }
        protected abstract IEnumerable<Binding> GetBindings(IRequest request);
        protected abstract object ResolveInternal(IRequest request, Binding binding);
        /// <summary>
        /// A request matches when the binder holds its contract; subclasses may override this.
        /// </summary>
        public virtual bool Matches(IRequest request) {
            return Binder.Contains(request.Contract);
        }

        /// <summary>
        /// Every binding that matches contributes its instance. Null results are dropped, so an
        /// empty list means nothing resolved.
        /// </summary>
        public virtual IList<object> ResolveAll(IRequest request) {
            var bindings = GetBindings(request);            
            var result = new List<object>();
            foreach(var binding in bindings) {
                if(binding.Matches(request)) {
                    var impl = Resolve(request, binding);
                    if(impl != null)
                        result.Add(impl);
                }
            }
            return result;
        }
        /// <summary>
        /// Returns the result of the first matching binding, even when that result is null; later
        /// bindings are not tried. Returns null when none match.
        /// </summary>
        public  object Resolve(IRequest request) {
            var bindings = GetBindings(request);
            foreach(var binding in bindings) {
                if(binding.Matches(request)) {
                    var impl = Resolve(request, binding);
                    return impl;
                }
            }
            return null;
        }
        
        public object Resolve(IRequest request, Binding binding) {
            if(binding.Target == BindingTarget.Constant)
                return binding.Instance;
            if(binding.Implementation == null) return null;
            
            var scope = binding.ScopeInstance;
            var scopeCreated = false;
            // The null check is repeated under a lock on the binding so two threads cannot both
            // create a scope. Only the thread that created it sets scopeCreated.
            if(scope == null) {
                lock(binding) {
                    if(binding.ScopeInstance == null) {
                        binding.ScopeInstance = _scopeFactory.Create(binding);
                        scopeCreated = true;
                    }
                    scope = binding.ScopeInstance;
                }
            }
            // A value already cached by the scope is returned before cycle detection, so only new
            // constructions are pushed onto ActiveBindings.
            var val = scope.Get(request, binding);
            if(val != null) return val;
            
            // A binding already on the request's active stack means its construction depends on
            // itself.
            if(request.ActiveBindings.Contains(binding)) {
                throw new ConfigurationException(ExceptionFormatter.CircularDependencyDetected(request));
            }
            // Pushed before construction and popped in finally, so the stack stays balanced even
            // when ResolveInternal or an activation throws.
            request.ActiveBindings.Push(binding);
            try {
                val = ResolveInternal(request, binding);
                foreach(var activation in binding.Activations)
                    activation(val);
                scope.Remember(request, binding, val);
                // The new scope is handed to the tracker only after a value has been remembered in
                // it.
                if(scopeCreated)
                    _tracker.Track(scope);
            } finally {
                request.ActiveBindings.Pop();
            }
            return val;
        }
    }
}
