/*
 * Builds the IScope in which a given binding's instances are kept.
 */
namespace Zero.Core.Kernel {
    internal interface IScopeFactory {
        IScope Create(Binding binding);
    }
}
