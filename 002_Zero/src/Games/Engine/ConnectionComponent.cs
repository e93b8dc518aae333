/*
 * Engine component that, on Load, constructs CoreMessages over the kernel's CompactSerializer and
 * then sets up the connection factory, and that disposes the factory on Dispose; frame updates and
 * reloads do nothing.
 */
using System;
using Zero.Bus;
using Zero.Core.Kernel;
using Zero.Core.Serialization;

namespace Zero.Games.Engine {
    class ConnectionComponent : IEngineComponent {
        private readonly IKernel _kernel;
        /// <summary>
        /// Resolved from the kernel on every access rather than held.
        /// </summary>
        private IConnectionFactory Factory { get { return _kernel.Get<IConnectionFactory>(); } }

        public ConnectionComponent(IKernel kernel) {
            _kernel = kernel;
        }

        public void Dispose() {
            Factory.Dispose();
        }

        public void Reload() {
            
        }

        public void Load() {
            Console.WriteLine("ConnectionComponent.Load()");
            var sri = _kernel.Get <CompactSerializer>();
            new CoreMessages(sri);
            Factory.Setup();
        }

        public void DoUpdate(int ms) {
        }
    }
}
