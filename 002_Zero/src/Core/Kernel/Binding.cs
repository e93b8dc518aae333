/*
 * Describes one binding: its contract, how an instance is produced (implementation type, constant,
 * provider type or provider callback), its scope, lifecycle callbacks and request filters. Matches
 * passes a request only when every filter added through When accepts it, so a binding with no
 * filters matches every request.
 */
using System;
using System.Collections.Generic;

namespace Zero.Core.Kernel {
    public class Binding : MetaData, IFilter<IRequest>, IComparable<Binding> {
        private readonly IList<Func<IRequest, bool>> _requestFilters = new List<Func<IRequest, bool>>();
        private readonly IList<Action<object>> _activations = new List<Action<object>>();
        private readonly IList<Action<object>> _deactivations = new List<Action<object>>();

        /// <summary>
        /// Objects the resolver offers to constructor parameters and injected fields before asking
        /// the kernel; the first non-null one assignable to the target's type is used.
        /// </summary>
        public object[] Dependencies;


        public Binding() {
            // None means no target was chosen; Binder.AddBinding later turns it into a
            // self-binding.
            Target = BindingTarget.None;
        }

        public Type Contract { get; set; }

        public Type Implementation { get; set; }

        public object Instance { get; set; }

        public BindingScope ScopeKind { get; set; }

        public Type CustomScope { get; set; }

        public IScope ScopeInstance { get; set; }

        public BindingTarget Target { get; set; }

        public Type ProviderType { get; set; }

        public System.Func<IProvider<object>> ProviderCallback { get; set; }

        public IList<Action<object>> Activations {
            get { return _activations; }
        }

        public IList<Action<object>> Deactivations {
            get { return _deactivations; }
        }

        public void When(Func<IRequest, bool> requestFilter) {
            _requestFilters.Add(requestFilter);
        }

        public bool Matches(IRequest t) {
            foreach(var filter in _requestFilters) {
                // Stops at the first filter that rejects the request.
                if (!filter(t))
                    return false;
            }
            return true;
        }

        public virtual int Priority { get; set; }

        public int CompareTo(Binding other) {
            // The comparison is reversed, so an ascending sort puts priority 3 before priority 1.
            return other.Priority.CompareTo(Priority);
        }
    }
}
