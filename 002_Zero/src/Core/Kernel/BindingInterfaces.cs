/*
 * Defines the fluent grammar for registering bindings. Bind picks the contract, IBindingTo picks
 * what supplies the instance, and the When, In, On, Named and With stages add conditions, a
 * lifetime scope, activation hooks, a name and metadata. Each stage returns another stage
 * interface, and IBindingBuilder implements all of them over one Binding object, so a single
 * builder can carry a whole chain. IBinder is the store that finished Binding objects are added to
 * and looked up from by contract type.
 */
namespace Zero.Core.Kernel {
    using System;
    using System.Collections.Generic;
    using System.Collections;

    /// <summary>
    /// Kinds of source a binding can resolve to; the names line up with ToSelf, To, ToProvider and
    /// ToConstant below, and None is the first member and so the enum's default value.
    /// </summary>
    public enum BindingTarget {
        None,
        Self,
        Type,
        Provider,
        Method,
        Constant,
    }

    /// <summary>
    /// Lifetimes selectable through IBindingIn; the spelling Transistent is also used by
    /// InTransistentScope, so renaming one means renaming both.
    /// </summary>
    public enum BindingScope {
        Transistent,
        Singleton,
        Request,
        Custom,
    }

    /// <summary>
    /// Entry point of the chain: the two-type overload names both the contract and its
    /// implementation, so it skips the To stage and returns IBindingAll directly. BindConstant
    /// takes a name instead of a contract type.
    /// </summary>
    public interface IBindingRoot {
        IBindingAll<T> Bind<T, TImplementation>() where TImplementation : T;
        IBindingTo<T> Bind<T>();
        IBindingTo<object> Bind(Type contract);
        void BindConstant<T>(string name, T data);
    }

    /// <summary>
    /// Store of finished bindings keyed by contract type; GetBindings returns a list, so one
    /// contract can carry several bindings.
    /// </summary>
    public interface IBinder {
        void AddBinding(Binding binding);
        void Unbind(Type contract);
        IList<Binding> GetBindings(Type contract);
        bool Contains(Type contract);
    }

    /// <summary>
    /// Chooses where instances come from. ToProvider has four overloads: a provider type, a
    /// provider instance, a callback producing a provider, or a callback producing the instance
    /// itself.
    /// </summary>
    public interface IBindingTo<T> {
        IBindingAll<T> ToSelf();
        IBindingAll<T> To<TImplementation>() where TImplementation : T;
        IBindingAll<T> To(Type implementation);
        IBindingAll<T> ToProvider<TProvider>() where TProvider : IProvider<T>;
        IBindingAll<T> ToProvider(IProvider<T> provider);
        IBindingAll<T> ToProvider(Func<IProvider<T>> providerCallback);
        IBindingAll<T> ToProvider(Func<T> instanceCallback);
        IBindingAll<T> ToConstant(T value);
    }

    /// <summary>
    /// Conditions deciding when a binding applies. Begin, End, And and Or return the same chain
    /// type as the conditions, so they can be interleaved with them to group and combine
    /// conditions.
    /// </summary>
    public interface IBindingWhen<T> {
        IBindingAll<T> Begin();
        IBindingAll<T> End();
        IBindingAll<T> And();
        IBindingAll<T> Or();

        IBindingAll<T> WhenClassNamed(string name);
        IBindingAll<T> WhenTargetNamed(string name);
        IBindingAll<T> WhenClassTagged(string tag);
        IBindingAll<T> WhenTargetTagged(string tag);
        IBindingAll<T> WhenInjectedInto<TComponent>();
        IBindingAll<T> WhenInjectedInto(Type componentType);
        IBindingAll<T> WhenClassHas<TAttribute>() where TAttribute : Attribute;
        IBindingAll<T> WhenClassHas(Type atrributeType);
        IBindingAll<T> WhenTargetHas<TAttribute>() where TAttribute : Attribute;
        IBindingAll<T> WhenTargetHas(Type attributeType);
        IBindingAll<T> WhenEnvironmentTagged(string tag);

        /// <summary>
        /// These three compare a named property against a given value on the environment, the class
        /// or the target respectively; the value is typed as object.
        /// </summary>
        IBindingAll<T> WhenEnvironmentHasProperty(string property, object value);
        IBindingAll<T> WhenClassHasProperty(string property, object value);
        IBindingAll<T> WhenTargetHasProperty(string property, object value);
    }

    /// <summary>
    /// Named returns the narrower IBindingAllButNamed chain type instead of IBindingAll.
    /// </summary>
    public interface IBindingNamed<T> {
        IBindingAllButNamed<T> Named(string name);
    }

    /// <summary>
    /// Scope can be chosen by the BindingScope enum, by a custom scope type, or by an IScope
    /// instance that remembers and returns instances; every overload returns IBindingAllButIn.
    /// </summary>
    public interface IBindingIn<T> {
        IBindingAllButIn<T> InSingletonScope();
        IBindingAllButIn<T> InTransistentScope();
        IBindingAllButIn<T> InScope(BindingScope scope);
        IBindingAllButIn<T> InScope(Type customScope);
        IBindingAllButIn<T> InScope(IScope scope);
    }

    /// <summary>
    /// Both callbacks receive the instance typed as T, so no cast is needed in the handler.
    /// </summary>
    public interface IBindingOn<T> {
        IBindingAll<T> OnActivation(Action<T> action);
        IBindingAll<T> OnDeactivation(Action<T> action);
    }

    /// <summary>
    /// With attaches one named property value; WithTag takes any number of tags through params.
    /// </summary>
    public interface IBindingWith<T> {
        IBindingAll<T> With(string property, object value);
        IBindingAll<T> WithTag(params string[] tags);
    }

    /// <summary>
    /// Implements every stage of the chain at once, so each fluent call can return the same
    /// builder; the Binding property exposes the object those calls configure.
    /// </summary>
    public interface IBindingBuilder<T> :
        IBindingAll<T>,
        IBindingWhen<T>,
        IBindingIn<T>,
        IBindingOn<T>,
        IBindingNamed<T>,
        IBindingWith<T>,
        IBindingAllButIn<T>,
        IBindingAllButNamed<T>,
        IBindingTo<T>,
        IBindingSyntax,
        IFluentSyntax
    {
        Binding Binding { get; set; }
    }

    /// <summary>
    /// A Clone returning object, declared inside Zero.Core.Kernel; ITarget extends it.
    /// </summary>
    public interface ICloneable {
        object Clone();
    }
}
