/*
 * Scope contract: remember an instance per request and binding, then retrieve it.
 */
namespace Zero.Core.Kernel {
    public interface IScope {
        object Get(IRequest request, Binding binding);
        void Remember(IRequest request, Binding binding, object instance);
    }
}
