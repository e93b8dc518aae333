/*
 * Lets an object write its own IL instructions into a supplied ILGenerator.
 */
namespace Zero.Core.CodeBuilder {
    #pragma warning disable 0169
    using Zero.Core.Kernel;
    using System.Reflection.Emit;

    #pragma warning restore 0169

    internal interface IEmitter {
        void Emit(ILGenerator generator);
    }
}
