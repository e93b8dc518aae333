using System;
using System.Collections.Generic;

namespace Zero.Core.Kernel {
    /// <summary>
    /// A request for a contract; a sub-request made for a parameter or field shares its parent's
    /// stack of active bindings, so a cycle is seen across the whole construction.
    /// </summary>
    public class Request : IRequest {
        public Request(IRequest parent) {
            Parent = parent;
            ActiveBindings = parent != null ? parent.ActiveBindings : new Stack<Binding>();
        }

        public IRequest Parent { get; private set; }

        /// <summary>The request that started the construction.</summary>
        public IRequest Root {
            get {
                IRequest root = this;
                while (root is Request r && r.Parent != null)
                    root = r.Parent;
                return root;
            }
        }

        public Type Contract { get; set; }
        public ITarget Target { get; set; }
        public IEnvironment Environment { get; set; }
        public bool IsOptional { get; set; }
        public Stack<Binding> ActiveBindings { get; private set; }

        public bool Matches(Binding binding) {
            return binding.Contract == Contract && binding.Matches(this);
        }

        public int Priority {
            get { return 0; }
        }
    }
}
