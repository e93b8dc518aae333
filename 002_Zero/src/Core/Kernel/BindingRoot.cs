using System;

namespace Zero.Core.Kernel {
    /// <summary>
    /// Starts the fluent chains; each Bind makes a builder whose binding goes to AddBinding at once
    /// and is then filled in by the rest of the chain.
    /// </summary>
    public abstract class BindingRoot : IBindingRoot {
        public IContainer Container { get; set; }

        protected IBindingRoot Root {
            get { return this; }
        }

        protected abstract void AddBinding(Binding binding);

        public IBindingAll<T> Bind<T, TImplementation>() where TImplementation : T {
            return Bind<T>().To<TImplementation>();
        }

        public IBindingTo<T> Bind<T>() {
            var builder = new BindingBuilder<T>(Tracker);
            AddBinding(builder.Binding);
            return builder;
        }

        public IBindingTo<object> Bind(Type contract) {
            var builder = new BindingBuilder<object>(Tracker);
            builder.Binding.Contract = contract;
            AddBinding(builder.Binding);
            return builder;
        }

        public void BindConstant<T>(string name, T data) {
            Bind<T>().ToConstant(data).Named(name);
        }

        /// <summary>
        /// Constants are tracked by the kernel the module is configured into.
        /// </summary>
        private IComponentTracker Tracker {
            get { return Container != null ? Container.Get<IKernel>() : NoTracker.Instance; }
        }

        private class NoTracker : IComponentTracker {
            public static readonly NoTracker Instance = new NoTracker();

            public void Track(object component) { }

            public void Dispose() { }
        }
    }
}
