/*
 * Keeps bindings in a multimap keyed by contract type. AddBinding turns an untargeted binding into
 * a self-binding before storing it, and lookup, removal and membership checks go straight to the
 * map.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using Zero.Core.Collections;

namespace Zero.Core.Kernel {
    internal class Binder : IBinder {

        private readonly IMultiMap<Type, Binding> _bindings;

        public Binder(IMultiMap<Type, Binding> bindings) {
            _bindings = bindings;
        }

        public void AddBinding(Binding binding) {
            // A binding with no chosen target resolves to its own contract. For example, contract
            // Foo with Target None gets Implementation Foo and Target Self.
            if(binding.Target == BindingTarget.None) {
                binding.Target = BindingTarget.Self;
                binding.Implementation = binding.Contract;
            }
            _bindings.Add(binding.Contract, binding);
        }

        public void Unbind(Type contract) {
            _bindings.Remove(contract);
        }

        public IList<Binding> GetBindings(Type contract) {
            return _bindings.Get(contract);
        }

        public bool Contains(Type contract) {
            return _bindings.Contains(contract);
        }
    }
}
