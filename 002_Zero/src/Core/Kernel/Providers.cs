using System;

namespace Zero.Core.Kernel {
    /// <summary>
    /// Stores a typed provider callback as IProvider&lt;object&gt;; the callback is asked on every Get.
    /// </summary>
    public class GenericWrapperOfProvider<T> : IProvider<object> {
        private readonly Func<IProvider<T>> _providerCallback;

        public GenericWrapperOfProvider(Func<IProvider<T>> providerCallback) {
            _providerCallback = providerCallback;
        }

        public object Get() {
            return _providerCallback().Get();
        }
    }

    public class ProviderFuncWrapper<T> : IProvider<T> {
        private readonly Func<T> _instanceCallback;

        public ProviderFuncWrapper(Func<T> instanceCallback) {
            _instanceCallback = instanceCallback;
        }

        public T Get() {
            return _instanceCallback();
        }
    }
}
