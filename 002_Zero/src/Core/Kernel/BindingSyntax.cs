namespace Zero.Core.Kernel {
    /// <summary>
    /// Every step of the fluent chain after the target is chosen.
    /// </summary>
    public interface IBindingAll<T> : IBindingWhen<T>, IBindingIn<T>, IBindingOn<T>, IBindingNamed<T>, IBindingWith<T>, IBindingSyntax { }

    /// <summary>
    /// The chain once a scope is chosen: no second In step.
    /// </summary>
    public interface IBindingAllButIn<T> : IBindingWhen<T>, IBindingOn<T>, IBindingNamed<T>, IBindingWith<T>, IBindingSyntax { }

    /// <summary>
    /// The chain once a name is given: no second Named step.
    /// </summary>
    public interface IBindingAllButNamed<T> : IBindingWhen<T>, IBindingIn<T>, IBindingOn<T>, IBindingWith<T>, IBindingSyntax { }

    public interface IBindingSyntax : IFluentSyntax { }
}
