/*
 * Collects each binding passed to AddBinding during Configure, then forwards the whole list to the
 * binder in Init.
 */
using System.Collections.Generic;

namespace Zero.Core.Kernel
{
    public abstract class AbstractModule : BindingRoot, IModule
    {
        private readonly IList<Binding> _items = new List<Binding>();

        protected abstract void Configure();
        
        public void Init(IBinder binder) {
            // Configure must run first so the list is filled before the forwarding loop.
            Configure();
            foreach(var binding in _items) {
                binder.AddBinding(binding);
            }
        }

        protected override void AddBinding(Binding binding)
        {
            _items.Add(binding);
        }
    }
}
