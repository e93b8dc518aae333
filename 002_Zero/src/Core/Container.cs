/*
 * Declares the dependency container: register an instance or a contract-to-implementation pair,
 * then look up one or all registered instances, or construct a type directly with New.
 * IFluentSyntax hides GetType from editor completion so fluent chains show only their own methods.
 */
namespace Zero.Core {
    using System;
    using System.ComponentModel;
    using System.Collections.Generic;

    public interface IContainer {
        void Add<T>(T instance);
        void Add<T, TImpl>() where TImpl : T;
        void Add(Type contract, Type implementation);

        T Get<T>();
        object Get(Type contract);

        IList<T> GetAll<T>();

        T New<T>();
        object New(Type type);
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public interface IFluentSyntax {
        [EditorBrowsable(EditorBrowsableState.Never)]
        Type GetType();
    }
}
