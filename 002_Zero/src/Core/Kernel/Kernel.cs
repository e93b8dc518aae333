/*
 * Declares the resolution side of the container. A request names a contract plus its target and
 * environment, and is itself a filter over bindings; resolver strategies say which requests they
 * handle and produce one or all instances. The kernel combines resolving, component tracking and
 * module setup, where Init takes kernel modules and Configure takes binding modules. ModuleAdding
 * is typed as a Func returning an IModule, unlike ModuleAdded, which only receives the module.
 */
namespace Zero.Core.Kernel {
    using System;
    using System.Collections.Generic;
    using System.Collections;

    public interface IFilter<T> {
        bool Matches(T t);
        int Priority { get; }
    }

    /// <summary>
    /// Because a request is an IFilter&lt;Binding&gt;, the request itself decides which bindings
    /// fit it; ActiveBindings is get-only, so callers push and pop on the existing stack.
    /// </summary>
    public interface IRequest : IFilter<Binding> {
        Type Contract { get; set; }
        ITarget Target { get; set; }
        IEnvironment Environment { get; set; }
        bool IsOptional { get; set; }
        Stack<Binding> ActiveBindings { get; }
    }

    /// <summary>
    /// Matches lets a caller choose a strategy per request; the Resolve overload taking a Binding
    /// resolves against one given binding instead of one the strategy selects.
    /// </summary>
    public interface IRequestResolverStrategy {
        bool Matches(IRequest request);
        IList<object> ResolveAll(IRequest request);
        object Resolve(IRequest request);
        object Resolve(IRequest request, Binding binding);
    }

    /// <summary>
    /// MaybeResolve answers with a bool instead of an instance; New works from a Binding directly,
    /// without a request.
    /// </summary>
    public interface IRequestResolver {
        bool MaybeResolve(IRequest request);
        object Resolve(IRequest request);
        object New(Binding binding);
        IList<object> ResolveAll(IRequest request);
    }

    public interface IComponentTracker : IDisposable {
        void Track(object component);
    }

    /// <summary>
    /// Adds type-based lookups on top of request resolution; New accepts extra dependencies through
    /// params, and the generic New is limited to reference types.
    /// </summary>
    public interface IComponentResolver : IRequestResolver {
        IList<T> GetAll<T>();
        IList<object> GetAll(Type contract);
        object Get(Type contract);
        T Get<T>();
        object New(Type implementation, params object[] dependencies);
        T New<T>(params object[] dependencies) where T : class;
    }

    /// <summary>
    /// Two module kinds: kernel modules receive the whole IKernel, while IModule sees only an
    /// IBinder plus a settable Container.
    /// </summary>
    public interface IKernelModule {
        void Init(IKernel kernel);
    }

    public interface IModule {
        IContainer Container { get; set; }
        void Init(IBinder binder);
    }

    public interface IKernel : IComponentResolver, IRequestResolver, IComponentTracker, IDisposable {
        IContainer Container { get; }
        IKernel Init(params IKernelModule[] modules);
        IKernel Configure(params IModule[] modules);

        IEnvironment Environment { get; }

        event Func<IModule, IModule> ModuleAdding;
        event Action<IModule> ModuleAdded;
    }
}
